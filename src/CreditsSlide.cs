/*
 * Holds a heading text whose font and text are set together and whose font size passes straight
 * through.
 */
using UnityEngine;
using TMPro;

public class CreditsSlide : Prop {
    [SerializeField] private TextMeshPro textHeading;
    
    public float FontSize {
        get => textHeading.fontSize;
        set => textHeading.fontSize = value;
    }

    public void SetHeading(string headingText, TMP_FontAsset headingFont) {
        textHeading.font = headingFont;
        textHeading.text = headingText;
    }
}
