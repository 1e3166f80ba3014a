using UnityEngine;

/// <summary> Expand horizontally to fill a gap, such as covering whether an offscreen object there or not </summary>
public class ExpandToFillGap : BurlyObject {
    [SerializeField] private BurlyObject leftHalf;
    [SerializeField] private BurlyObject rightHalf;

    private BurlyMask burlyMask;

    protected override void Start() {
        base.Start();
        burlyMask = BurlyMask.Manager;
    }

    private void LateUpdate() {
        // The gap between the halves, divided by the mask's x scale and this object's original
        // width, gives the scale to fill it. A 200 gap with mask scale 2 and width 50 gives 2.
        // Runs in LateUpdate so both halves have already moved this frame.
        LocalXScale = (rightHalf.LeftBound.x - leftHalf.RightBound.x) / (burlyMask.LocalXScale * originalWidth);
        Alpha = leftHalf.Alpha;
    }
}
