/*
 * Drives an underwater mask effect from two MaskHalf objects. Each LateUpdate copies the halves'
 * positions onto the outer and inner props. It raises the inner pieces when the mask is fully open
 * and lowers them otherwise. It also crossfades two ambience channels by how far the left inner
 * piece has travelled. ResolutionUpdate, registered with the camera manager's update events,
 * rebuilds a screen-sized render texture and rescales the background, alpha mask and spell. Setup
 * must run before LateUpdate does anything. BreakSpell halts the crossfade and animates two
 * gradients outward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MaskUnderwater : Prop {

    /// <summary>
    /// Alpha reads and writes the spell prop's alpha instead of this object's own alpha.
    /// </summary>
    public override float Alpha {
        get {
            return this.spell.Alpha;
        }
        set {
            this.spell.Alpha = value;
        }
    }

    public Prop Spell {
        get {
            return this.spell;
        }
    }

    public Prop Camera {
        get {
            return this.maskCameraProp;
        }
    }

    [SerializeField]
    private Prop leftOuter = default(Prop);

    [SerializeField]
    private Prop rightOuter = default(Prop);

    [SerializeField]
    private Prop leftInner = default(Prop);

    [SerializeField]
    private Prop rightInner = default(Prop);

    [SerializeField]
    private Prop topLine = default(Prop);

    [SerializeField]
    private Prop bottomLine = default(Prop);

    [SerializeField]
    private Prop leftLine = default(Prop);

    [SerializeField]
    private Prop rightLine = default(Prop);

    [SerializeField]
    private BurlyObject maskUnderwaterBG = default(BurlyObject);

    [SerializeField]
    private UnityEngine.Camera maskCamera = default(UnityEngine.Camera);

    [SerializeField]
    private Prop maskCameraProp = default(Prop);

    [SerializeField]
    private BurlyObject alphaMask = default(BurlyObject);

    [SerializeField]
    private RenderTexture maskTexture = default(RenderTexture);

    [SerializeField]
    private Prop spell = default(Prop);

    [SerializeField]
    private Prop spellBreakGradientLeft = default(Prop);

    [SerializeField]
    private Prop spellBreakGradientRight = default(Prop);

    [SerializeField]
    private BurlyObject spellBreakFill = default(BurlyObject);

    [SerializeField]
    private AudioClip sfxSpellAmbience;

    [SerializeField]
    private AudioClip sfxExpandedSpellAmbience;

    private AudioSource spellAmbienceChannel;
    private AudioSource expandedSpellAmbienceChannel;

    /// <summary>
    /// Guard flags, so each inner piece records its starting Y only once after its mask begins
    /// shrinking.
    /// </summary>
    private bool hasSetLeftInnerStartY;
    private bool hasSetRightInnerStartY;
    /// <summary>
    /// Set by BreakSpell and never cleared in this class, so from then on LateUpdate stops changing
    /// the ambience volumes.
    /// </summary>
    private bool spellBreaking = false;
    private BurlyCamera camera;
    private BurlyMask burlyMask;
    private float leftInnerStartY;
    private float rightInnerStartY;
    private float leftMaskTravelPct;
    private float maskUnderwaterBGWidth;
    private float spellWidth;
    private float defaultAmbienceVolume = 0.75f;
    private MaskHalf leftMask;
    private MaskHalf rightMask;
    /// <summary>
    /// Targets for the inner pieces: LateUpdate uses the Y values as raise targets and
    /// leftInnerMax.x as the full-travel X for the volume crossfade.
    /// </summary>
    private Vector2 leftInnerMax = new Vector2(-550.5f, -700.0f);
    private Vector2 leftOuterMax = new Vector2(-550.5f, 0.0f);
    private Vector2 rightInnerMax = new Vector2(550.5f, 700.0f);
    private Vector2 rightOuterMax = new Vector2(550.5f, 0.0f);
    private UICamera uiCamera;
    
    protected override void Start() {
        base.Start();
        this.burlyMask = BurlyMask.Manager;
        this.camera = BurlyCamera.Manager;
        this.uiCamera = UICamera.Manager;

        this.maskUnderwaterBGWidth = this.maskUnderwaterBG.Width;
        this.spellWidth = this.spell.Width;

        BurlyCamera.Manager.UpdateEvents.Add(new BurlyCamera.UpdateEvent(this.ResolutionUpdate));
        this.ResolutionUpdate();
    }

    /// <summary>
    /// Runs after the halves have moved this frame; it does nothing until Setup assigns leftMask,
    /// and it assumes rightMask was assigned alongside it.
    /// </summary>
    private void LateUpdate() {
        if (this.leftMask != null) {
            this.leftOuter.Position2D = this.leftMask.Position2D;
            this.rightOuter.Position2D = this.rightMask.Position2D;

            this.leftInner.X = this.leftOuter.X;
            this.rightInner.X = this.rightOuter.X;

            // The inner pieces rise only when the left half is fully open and the right half
            // nearly so; each moves at the camera's MoveSpeed per second.
            if (this.leftMask.AtMax && this.rightMask.NearMax) {
                this.leftInner.Y = Mathf.MoveTowards(this.leftInner.Y, this.leftInnerMax.y, this.camera.MoveSpeed * this.DeltaTime);
                this.rightInner.Y = Mathf.MoveTowards(this.rightInner.Y, this.rightInnerMax.y, this.camera.MoveSpeed * this.DeltaTime);
            } else {
                if (!Mathf.Approximately(this.leftInner.Y, 0.0f)) {
                    // A mask back at X 0 snaps its inner piece to 0 and clears the recorded start.
                    if (Mathf.Approximately(this.leftMask.X, 0.0f)) {
                        this.hasSetLeftInnerStartY = false;
                        this.leftInner.Y = 0.0f;
                    } else if (this.leftMask.IsShrinking) {
                        if (!this.hasSetLeftInnerStartY) {
                            this.leftInnerStartY = this.leftInner.Y;
                            this.hasSetLeftInnerStartY = true;
                        }
                        // While shrinking, the inner piece drops in proportion to the mask's
                        // progress: with a start Y of -700, max X of -500 and current X of -250, t
                        // is 0.5 and Y becomes -350.
                        this.leftInner.Y = Mathf.Lerp(this.leftInnerStartY, 0.0f, 1.0f - this.leftMask.X / this.leftMask.MaxPosition.x);
                    } else {
                        this.hasSetLeftInnerStartY = false;
                        this.leftInner.Y = Mathf.MoveTowards(this.leftInner.Y, 0.0f, this.camera.MoveSpeed * this.DeltaTime);
                    }
                } else {
                    this.hasSetLeftInnerStartY = false;
                }

                if (!Mathf.Approximately(this.rightInner.Y, 0.0f)) {
                    if (Mathf.Approximately(this.rightMask.X, 0.0f)) {
                        this.hasSetRightInnerStartY = false;
                        this.rightInner.Y = 0.0f;
                    } else if (this.rightMask.IsShrinking) {
                        if (!this.hasSetRightInnerStartY) {
                            this.rightInnerStartY = this.rightInner.Y;
                            this.hasSetRightInnerStartY = true;
                        }
                        this.rightInner.Y = Mathf.Lerp(this.rightInnerStartY, 0.0f, 1.0f - this.rightMask.X / this.rightMask.MaxPosition.x);
                    } else {
                        this.hasSetRightInnerStartY = false;
                        this.rightInner.Y = Mathf.MoveTowards(this.rightInner.Y, 0.0f, this.camera.MoveSpeed * this.DeltaTime);
                    }
                } else {
                    this.hasSetRightInnerStartY = false;
                }
            }

            if (!this.spellBreaking) {
                // Travel is the left inner piece's X divided by -550.5: at X -275.25 the fraction
                // is 0.5, so both channels play at 0.375. Lerp clamps the fraction, so values past
                // either end keep the end volume.
                this.leftMaskTravelPct = this.leftInner.X / this.leftInnerMax.x;

                this.spellAmbienceChannel.volume = Mathf.Lerp(this.defaultAmbienceVolume, 0.0f, this.leftMaskTravelPct);
                this.expandedSpellAmbienceChannel.volume = Mathf.Lerp(0.0f, this.defaultAmbienceVolume, this.leftMaskTravelPct);
            }
        }
    }

    /// <summary>
    /// Runs from Start and again through the camera manager's update events.
    /// </summary>
    private void ResolutionUpdate() {
        float width = this.uiCamera.Height * this.uiCamera.Camera.aspect;

        // Unity does not allow resizing a RenderTexture that is already created, so it is released
        // before width and height change and created again afterwards.
        if (this.maskTexture.IsCreated()) {
            this.maskTexture.DiscardContents();
            this.maskTexture.Release();
        }

        this.maskTexture.height = Screen.height;
        // The width follows the UI camera aspect: a 1080-pixel-tall screen at 16:9 gives 1920.
        this.maskTexture.width = Mathf.RoundToInt(this.maskTexture.height * this.uiCamera.Camera.aspect);

        if (QualitySettings.antiAliasing != 0.0f) {
            this.maskTexture.antiAliasing = QualitySettings.antiAliasing;
        } else {
            this.maskTexture.antiAliasing = 1;
        }

        // Background and spell scales are relative to the widths captured in Start, while
        // alphaMask is scaled directly in world units.
        this.maskUnderwaterBG.LocalXScale = width / this.maskUnderwaterBGWidth;
        this.maskUnderwaterBG.LocalYScale = this.uiCamera.Height / this.maskUnderwaterBGWidth;

        this.maskTexture.Create();
        this.alphaMask.LocalXScale = width;
        this.alphaMask.LocalYScale = this.uiCamera.Height;

        this.spell.LocalXScale = width / this.spellWidth;
        this.spell.LocalYScale = this.uiCamera.Height / this.spellWidth;

        // The mask camera takes the UI camera's orthographic size and renders once into the new
        // texture.
        this.maskCamera.targetTexture = this.maskTexture;
        this.maskCamera.orthographicSize = this.uiCamera.OrthographicSize;
        this.maskCamera.Render();
    }

    /// <summary>
    /// Removal builds a new delegate; delegates with the same target and method compare equal,
    /// which lets it match the one added in Start.
    /// </summary>
    private void OnDestroy() {
        BurlyCamera.Manager.UpdateEvents.Remove(new BurlyCamera.UpdateEvent(this.ResolutionUpdate));
    }

    /// <summary>
    /// Fetches both mask halves from BurlyMask and an audio channel for each ambience clip;
    /// LateUpdate stays idle until this has been called.
    /// </summary>
    public void Setup() {
        this.leftMask = this.burlyMask.MaskLeft;
        this.rightMask = this.burlyMask.MaskRight;

        this.spellAmbienceChannel = MXMan.Manager.GetChannel(this.sfxSpellAmbience);
        this.expandedSpellAmbienceChannel = MXMan.Manager.GetChannel(this.sfxExpandedSpellAmbience);
    }

    /// <summary>
    /// Stops the ambience crossfade, then grows both gradients to an X scale of 1 while moving them
    /// out to the UI camera's left and right bounds over breakTime.
    /// </summary>
    public IEnumerator BreakSpell(float breakTime, AnimationCurve animCurve) {
        this.spellBreaking = true;

        Vector2 leftGradientDestination = new Vector2(this.uiCamera.LeftBound, 1.0f);
        Vector2 rightGradientDestination = new Vector2(this.uiCamera.RightBound, 1.0f);

        // Example: with a right bound of 512 and a breakTime of 2, scaleTime is 512 / 1024 × 2 = 1
        // second.
        float scaleTime = (512.0f / (rightGradientDestination.x + 512.0f)) * breakTime;

        StartCoroutine(this.spellBreakGradientLeft.ScaleTo(new Vector3(1.0f, this.spellBreakGradientLeft.LocalYScale, 1.0f), scaleTime));
        StartCoroutine(this.spellBreakGradientRight.ScaleTo(new Vector3(1.0f, this.spellBreakGradientRight.LocalYScale, 1.0f), scaleTime));

        StartCoroutine(this.spellBreakGradientLeft.MoveTo(leftGradientDestination, breakTime, false));
        StartCoroutine(this.spellBreakGradientRight.MoveTo(rightGradientDestination, breakTime, false));

        // The fill is stretched each frame to the gap between the gradients divided by 100, until
        // the left gradient stops moving.
        while (this.spellBreakGradientLeft.IsMoving) {
            this.spellBreakFill.LocalXScale = (this.spellBreakGradientRight.X - this.spellBreakGradientLeft.X) / 100.0f;
            yield return null;
        }
    }
}
