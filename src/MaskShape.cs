/*
 * Holds the left and right MaskHalf references set in the inspector and exposes them read-only,
 * with no behaviour.
 */
using UnityEngine;

public class MaskShape : BurlyObject {

    public MaskHalf MaskLeft {
        get {
            return this.maskLeft;
        }
    }

    public MaskHalf MaskRight {
        get {
            return this.maskRight;
        }
    }

    [SerializeField]
    private MaskHalf maskLeft = default(MaskHalf);

    [SerializeField]
    private MaskHalf maskRight = default(MaskHalf);
}
