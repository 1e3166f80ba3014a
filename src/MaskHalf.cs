/*
 * Controls one half of a two-part mask that slides horizontally between the start position
 * captured in Awake and a max position computed from the UI camera bounds. It moves in three ways:
 * direct placement, timed grow/shrink coroutines that write the inherited newPosition and isMoving
 * fields, and per-call dragging. Each of these calls CancelMove first, which stops the tracked
 * grow/shrink coroutine and clears every movement flag. The left half opens toward lower X and the
 * right half toward higher X, so clamping and edge checks branch on isLeftHalf. An optional inner
 * mask receives the same colour changes.
 */
using UnityEngine;
using System.Collections;

public class MaskHalf : Prop {

    /// <summary>
    /// Fraction of maxPosition.x that NearMax compares against.
    /// </summary>
    private const float nearMaxTolerance = 0.9f;
    
    public bool AtStart {
        get {
            if (Mathf.Approximately(this.X, this.minPosition.x)) {
                return true;
            }
            return false;
        }
    }

    public bool AtMax {
        get {
            if (Mathf.Approximately(this.X, this.maxPosition.x)) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Example: a right half with max X 500 counts as near once X &gt; 450; a left half with max X
    /// -500 counts as near once X &lt; -450.
    /// </summary>
    public bool NearMax {
        get {
            if (isLeftHalf && this.X < nearMaxTolerance * this.maxPosition.x) {
                return true;
            }

            if (!isLeftHalf && this.X > nearMaxTolerance * this.maxPosition.x) {
                return true;
            }
            return false;
        }
    }

    public bool IsBeingDragged {
        get {
            return this.isBeingDragged;
        }
    }

    public bool IsGrowing {
        get {
            return this.isGrowing;
        }
    }

    public bool IsShrinking {
        get {
            return this.isShrinking;
        }
    }

    public Prop InnerMask {
        get {
            return this.innerMask;
        }
    }

    /// <summary>
    /// These three properties convert a point from UI camera world space, through screen space,
    /// into main camera world space.
    /// </summary>
    public Vector3 CenterPoint {
        get {
            return BurlyCamera.Manager.MainCamera.ScreenToWorldPoint(this.uiCamera.Camera.WorldToScreenPoint(this.transform.position));
        }
    }

    public Vector3 LeftBound {
        get {
            return BurlyCamera.Manager.MainCamera.ScreenToWorldPoint(this.uiCamera.Camera.WorldToScreenPoint(this.Bounds.min));
        }
    }

    public Vector3 RightBound {
        get {
            return BurlyCamera.Manager.MainCamera.ScreenToWorldPoint(this.uiCamera.Camera.WorldToScreenPoint(this.Bounds.max));
        }
    }

    public Vector3 MaxPosition {
        get {
            return this.maxPosition;
        }
    }

    public Vector3 MinPosition {
        get {
            return this.minPosition;
        }
    }

    public Vector3 ZoomedMaxPosition {
        get {
            return this.maxPosition * this.camera.ZoomScaleFactor;
        }
    }

    [SerializeField]
    private bool isLeftHalf = default(bool);

    [SerializeField]
    private Prop innerMask = default(Prop);

    /// <summary>
    /// Set in Awake when innerMask is assigned, so SetColor can skip an absent inner mask.
    /// </summary>
    private bool hasInnerMask;
    private bool isBeingDragged = false;
    private bool isGrowing = false;
    private bool isShrinking = false;
    private BurlyCamera camera;
    private Collider2D[] colliders;
    /// <summary>
    /// Handle of the running grow/shrink coroutine, kept so CancelMove can stop it.
    /// </summary>
    private IEnumerator ieGrowShrinkMask = null;
    private MeshFilter meshFilter;
    private UICamera uiCamera;
    private Vector3 minLocalPosition;
    private Vector3 maxLocalPosition;
    private Vector3 minPosition;
    private Vector3 maxPosition;

    public bool canDragLeft = true;
    public bool canDragRight = true;
    private Vector2 innerMaskMin = Vector2.zero;
    private Vector2 innerMaskMax = new Vector2(60.0f, 0.0f);

    protected override void Awake() {
        base.Awake();
        this.colliders = this.GetComponents<Collider2D>();
        this.camera = BurlyCamera.Manager;
        this.uiCamera = UICamera.Manager;

        // The start position is captured once from the world position; AtStart, SetToMin and
        // clamping all compare against it.
        this.minPosition = this.transform.position;

        if (this.innerMask != null) {
            this.hasInnerMask = true;
            if (this.isLeftHalf) {
                this.innerMaskMax.x *= -1.0f;
            }
        }
    }

    protected override void Start() {
        this.ResolutionUpdate();
    }

    /// <summary>
    /// Recomputes maxPosition from the UI camera edges: the left half sits extentsX inside the left
    /// bound, and the right half sits extentsX inside the right bound. extentsX is divided by the
    /// lossy X scale, so a scale of 0.5 turns 815 into 1630.
    /// </summary>
    public void ResolutionUpdate() {
        float extentsX = 815.0f;
        if (!Mathf.Approximately(this.LossyScale.x, 1.0f)) {
            extentsX /= this.LossyScale.x;
        }

        if (this.isLeftHalf) {
            this.maxPosition = new Vector3(this.uiCamera.LeftBound + extentsX, this.LocalY, this.LocalZ);
        } else {
            this.maxPosition = new Vector3(this.uiCamera.RightBound - extentsX, this.LocalY, this.LocalZ);
        }
    }

    /// <summary>
    /// Changes only X; the next ResolutionUpdate overwrites it.
    /// </summary>
    public void UpdateMaxPosition(float newMaxX) {
        this.maxPosition.x = newMaxX;
    }

    public override void SetColor(Color newColor, bool preserveAlpha = false) {
        base.SetColor(newColor, preserveAlpha);

        if (this.hasInnerMask) {
            this.innerMask.SetColor(newColor, preserveAlpha);
        }
    }

    public override void CancelMove() {
        base.CancelMove();

        if (this.ieGrowShrinkMask != null) {
            StopCoroutine(this.ieGrowShrinkMask);
            this.ieGrowShrinkMask = null;
        }

        this.isMoving = false;
        this.isBeingDragged = false;
        this.isGrowing = false;
        this.isShrinking = false;
    }

    public void SetPosition(float newX) {
        this.CancelMove();

        // X is clamped to the min/max range, and Y stays unchanged.
        this.Position2D = new Vector2(this.BoundsCheckXValue(newX), this.Y);
    }

    /// <summary>
    /// Publishes a clamped target through newPosition with isMoving true for exactly one frame,
    /// then clears isMoving.
    /// </summary>
    public IEnumerator CoSetPosition(float newX) {
        this.CancelMove();

        this.isMoving = true;
        this.newPosition = new Vector2(this.BoundsCheckXValue(newX), this.Y);

        yield return null;

        this.isMoving = false;
    }

    public void SetToMax() {
        this.CancelMove();

        this.LocalPosition = this.maxPosition;
    }

    public void SetToMin() {
        this.CancelMove();

        this.Position = this.minPosition;
    }

    /// <summary>
    /// The duration is distance divided by speed: 300 units at 150 per second gives a 2-second
    /// grow.
    /// </summary>
    public IEnumerator Grow(float moveSpeed) {
        Vector2 destPosition = new Vector2(this.maxPosition.x, this.Y);

        yield return StartCoroutine(this.GrowTo(destPosition, Vector2.Distance(this.Position, destPosition) / moveSpeed));
    }

    public IEnumerator GrowOverTime(float moveTime) {
        yield return StartCoroutine(this.GrowTo(new Vector2(this.maxPosition.x, this.Y), moveTime));
    }

    public IEnumerator GrowTo(Vector2 destPosition, float moveTime) {
        if (this.isMoving) {
            this.CancelMove();
        }
        
        // Stored before starting so CancelMove can stop this run; isGrowing stays true until the
        // inner coroutine returns.
        this.ieGrowShrinkMask = this.GrowShrinkMask(destPosition, moveTime);
        this.isGrowing = true;
        yield return StartCoroutine(this.ieGrowShrinkMask);
        this.isGrowing = false;
    }

    public IEnumerator Shrink(float moveSpeed) {
        // The shrink target X is 0, not minPosition.x.
        Vector2 destPosition = new Vector2(0.0f, this.Y);

        yield return StartCoroutine(this.ShrinkTo(destPosition, Vector2.Distance(this.Position, destPosition) / moveSpeed));
    }

    public IEnumerator ShrinkOverTime(float moveTime) {
        yield return StartCoroutine(this.ShrinkTo(new Vector2(0.0f, this.Y), moveTime));
    }

    public IEnumerator ShrinkTo(Vector2 destPosition, float moveTime) {
        if (this.isMoving) {
            this.CancelMove();
        }
        
        this.ieGrowShrinkMask = this.GrowShrinkMask(destPosition, moveTime);
        this.isShrinking = true;
        yield return StartCoroutine(this.ieGrowShrinkMask);
        this.isShrinking = false;
    }

    /// <summary>
    /// Interpolates from the current world position toward the target, writes newPosition each
    /// frame and counts remainingTime down after each frame. Lerp clamps a pctMove past 1, so the
    /// final write is the destination. A zero numSecs makes pctMove infinite on the first positive
    /// DeltaTime, so the move finishes in one step.
    /// </summary>
    private IEnumerator GrowShrinkMask(Vector2 destPosition, float numSecs) {
        this.moveTime = numSecs;
        Vector2 startPosition = this.transform.position;
        float elapsedTime = 0.0f;
        this.remainingTime = this.moveTime;
        float pctMove = 0.0f;
        this.isMoving = true;

        while (pctMove < 1.0f) {
            elapsedTime += this.DeltaTime;
            pctMove = elapsedTime / this.moveTime;
            this.newPosition = Vector2.Lerp(startPosition, destPosition, pctMove);

            yield return null;

            this.remainingTime = this.moveTime - elapsedTime;
        }

        this.isMoving = false;
    }

    /// <summary>
    /// Applies a drag only when it heads toward a bound not yet reached and that direction is
    /// allowed. For the left half, a negative distance heads toward max and a positive one toward
    /// start; the right half is mirrored. A zero distance or a blocked direction clears
    /// isBeingDragged without moving.
    /// </summary>
    public void Drag(float dragDistance) {
        if (this.isLeftHalf && ((dragDistance < 0.0f && this.canDragLeft && !this.AtMax) || (dragDistance > 0.0f && this.canDragRight && !this.AtStart)) ||
            !this.isLeftHalf && ((dragDistance < 0.0f && this.canDragLeft && !this.AtStart) || (dragDistance > 0.0f && this.canDragRight && !this.AtMax))) {
            this.CancelMove();

            this.isBeingDragged = true;
           
            this.Position2D = new Vector2(this.BoundsCheckXValue(this.X + dragDistance), this.Y);
        } else {
            this.isBeingDragged = false;
        }
    }

    /// <summary>
    /// Mathf.Clamp takes min before max, so the left half, whose max lies at a lower X than its
    /// start, passes maxPosition.x first.
    /// </summary>
    private float BoundsCheckXValue(float newX) {
        if (this.isLeftHalf) {
            return Mathf.Clamp(newX, this.maxPosition.x, this.minPosition.x);
        }
        return Mathf.Clamp(newX, this.minPosition.x, this.maxPosition.x);
    }

    /// <summary>
    /// Returns true if any attached 2D collider overlaps the point, and false when there are no
    /// colliders.
    /// </summary>
    public bool ContainsPoint(Vector2 worldPoint) {
        for (int i = 0; i < this.colliders.Length; i++) {
            if (this.colliders[i].OverlapPoint(worldPoint)) {
                return true;
            }
        }
        return false;
    }
}
