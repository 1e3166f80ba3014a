/*
 * Drives a Prop through a UI SVG image: the color and alpha setters update a cached color and push
 * it to the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIProp : Prop {
    [SerializeField] RectTransform rectTransform = default;
    [SerializeField] Selectable selectable = default;
    [SerializeField] SVGImporter.SVGImage svgImageComponent = default;

    public override Color RendererColor {
        get => svgImageComponent.color;
        set {
            rendererColor = value;
            svgImageComponent.color = rendererColor;
        }
    }

    public override float Alpha {
        get => rendererColor.a;
        set {
            rendererColor.a = value;
            svgImageComponent.color = rendererColor;
            // Alpha approximately zero marks the prop invisible; any other alpha marks it visible.
            if (Mathf.Approximately(value, 0f)) {
                isVisible = false;
            } else {
                isVisible = true;
            }
        }
    }

    public Selectable Selectable => selectable;

    protected override void Awake() {
        // Seeds the cached color from the image so that later Alpha changes keep its RGB.
        rendererColor = svgImageComponent.color;
        base.Awake();
    }
}
