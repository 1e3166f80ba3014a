using System.Collections;
using UnityEngine;

/// <summary> Inherits Prop with Swimming Cod functionalities </summary>
public class Cod : Prop {
    // context variables
    [SerializeField] private float defaultBobDistance = 15f;
    /// <summary>
    /// Negative means strokes go toward -x. Start and Flip keep this sign matched to the way the
    /// cod faces.
    /// </summary>
    [SerializeField] private float strokeDistance = -300f;
    [SerializeField] private bool scurryWhenTouched;  // whether cod will scurry away when touched

    // animations
    [SerializeField] private string idleAnim;
    [SerializeField] private string swimOne;
    [SerializeField] private string swimTwo;

    // curves
    [SerializeField] private AnimationCurve curveEaseInOut;

    // cod audio
    [SerializeField] private AudioClip[] sfxCodWindUp;
    [SerializeField] private AudioClip[] sfxCodPush;

    // state variables
    private bool isBobbing;
    private bool isScurrying;

    // temporary speed knobs for when cod's scurrying
    private float moveSpeed = 400f;
    private float defaultMoveSpeed;

    // native Coroutines for easier handling
    private IEnumerator ieBob;
    private IEnumerator ieInitializeBob;
    private IEnumerator ieScurry;
    private IEnumerator ieStroke;
    private IEnumerator ieSwim;
    private IEnumerator ieSwimRandomly;
    private IEnumerator ieSwimTo;

    // read-only accessors
    public bool IsBobbing {
        get { return isBobbing; }
    }
    public bool IsSwimming {
        get { return isMoving && !isBobbing; }
    }
    public float StrokeDistance {
        get { return strokeDistance; }
    }

    protected override void Start() {
        base.Start();

        // initialize local var "moveSpeed" as it simultaneously serves as the cod's default moveSpeed
        moveSpeed *= Mathf.Abs(LossyScale.x);
        defaultMoveSpeed = moveSpeed;

        // stroke distance depends on which way the cod is facing
        if (transform.localScale.x < 0f && strokeDistance < 0f) {
            strokeDistance = -strokeDistance;
        }

        // cod scurries away when touched
        if (scurryWhenTouched) {
            GetComponent<TouchListener>().OnTouch = OnTouch;
        }

        // initialize while bobbing in place
        StartCoroutine(InitializeBob());
    }

    /// <summary> Scurries away when touched </summary>
    private void OnTouch(TouchInfo touch) {
        // Taps during a scurry are ignored, so repeated taps never restart the flight.
        if (!isScurrying) {
            Scurry();
        }
    }

    /// <summary> Swap to a new destination when colliding with boundaries </summary>
    private void OnTriggerEnter2D(Collider2D collision) {
        if (collision.gameObject.tag == "Boundary_Cod") {

            // Flip also reverses strokeDistance, so the next swim heads away from the boundary.
            Flip();

            // temporarily stop the cod to swap destinations and then bob again
            Bob();
        }
    }

    /// <summary> Overriden CancelMove function to also cancel cod-specific moves </summary>
    public override void CancelMove() {
        base.CancelMove();

        // cancel cod-specific moves
        if (ieBob != null) {
            StopCoroutine(ieBob);
            ieBob = null;
        }
        isBobbing = false;

        if (ieInitializeBob != null) {
            StopCoroutine(ieInitializeBob);
            ieInitializeBob = null;
        }

        if (ieScurry != null) {
            StopCoroutine(ieScurry);
            ieScurry = null;
        }
        isScurrying = false;
        // Scurries triple moveSpeed. Resetting here keeps a cancelled scurry from leaving the cod
        // fast, or from compounding to 9x on the next scurry.
        moveSpeed = defaultMoveSpeed;  // reset back to default speed

        if (ieStroke != null) {
            StopCoroutine(ieStroke);
            ieStroke = null;
        }

        if (ieSwim != null) {
            StopCoroutine(ieSwim);
            ieSwim = null;
        }

        if (ieSwimRandomly != null) {
            StopCoroutine(ieSwimRandomly);
            ieSwimRandomly = null;
        }

        if (ieSwimTo != null) {
            StopCoroutine(ieSwimTo);
            ieSwimTo = null;
        }
    }

    /// <summary> Overriden Flip function to also set strokeDistance accordingly </summary>
    public override void Flip() {
        base.Flip();

        // this code ensures that the cod swims in the correct direction
        // no matter which way it's facing (on Flip)
        strokeDistance = -strokeDistance;
    }

    ///<summary> Play a random cod wind-up sound </summary>
    public void PlayRandomWindUpSound() {
        PlayRandomSound(sfxCodWindUp);
    }

    /// <summary> Play a random cod push sound </summary>
    public void PlayRandomPushSound() {
        PlayRandomSound(sfxCodPush);
    }

    /// <summary>
    /// Slightly randomize the initial start time to initialize bobbing to create
    /// a randomized cod animation start time for when there are multiple cods in the scene
    /// </summary>
    public IEnumerator InitializeBob() {
        CancelMove();
        ieInitializeBob = CoInitializeBob();
        yield return StartCoroutine(ieInitializeBob);
    }

    /// <summary>
    /// Slightly randomize the initial start time to initialize bobbing to create
    /// a randomized cod animation start time for when there are multiple cods in the scene
    /// </summary>
    private IEnumerator CoInitializeBob() {
        // slightly delay Bob() coroutine and then start bobbing
        yield return new WaitForSeconds(Random.Range(0f, 0.75f));
        
        // 50% to start at positive, 50% to start at negative
        if (Random.Range(-1, 1) == -1) {
            // The int overload of Random.Range excludes the max, so this returns -1 or 0 and the
            // first bob direction is a coin flip.
            defaultBobDistance = -defaultBobDistance;
        }
        
        Bob();
    }

    /// <summary> Start bobbing in place </summary>
    public void Bob() {
        CancelMove();
        Idle();
        ieBob = CoBob(defaultBobDistance);
        StartCoroutine(ieBob);
    }

    /// <summary> Set to idle animation </summary>
    public void Idle() {
        PlayAnimation(idleAnim);
    }

    /// <summary> Bob in place </summary>
    private IEnumerator CoBob(float bobDistance) {
        // Each half of the bob lasts one second. bobDistance flips sign after every half, so the
        // cod goes up and back down by the same amount.
        moveTime = 1f;
        isMoving = true;
        isBobbing = true;
        
        // while we're bobbing, run constant coroutine
        while (isBobbing) {
            float startY = Y;
            float newY = startY + bobDistance;

            float elapsedTime = 0f;
            remainingTime = moveTime;
            float pctMove = 0f;
            // The loop only ends once the curve gives 1 or more, so curveEaseInOut must reach 1 by
            // the end of its range or the half never finishes.
            while (pctMove < 1f) {
                elapsedTime += DeltaTime;

                // ease in curve
                pctMove = curveEaseInOut.Evaluate(elapsedTime / moveTime);

                newPosition = new Vector2(X, Mathf.Lerp(startY, newY, pctMove));
                yield return null;

                remainingTime = moveTime - elapsedTime;
            }

            bobDistance = -bobDistance;
        }
        
        isMoving = false;
        isBobbing = false;
    }
    
    /// <summary> Scurry away from player when touched </summary>
    private void Scurry() {
        CancelMove();
        ieScurry = CoScurry();
        StartCoroutine(ieScurry);
    }

    /// <summary> Scurry towards specified destination </summary>
    public IEnumerator ScurryTo(Vector2 destPosition) {
        CancelMove();
        ieScurry = CoScurryTo(destPosition);
        yield return StartCoroutine(ieScurry);
    }

    /// <summary> Scurry awy from player </summary>
    private IEnumerator CoScurry() {
        // notify that we're currently scurrying
        isScurrying = true;
        // moveSpeed is 3 times faster when fleeing
        moveSpeed *= 3f;
        
        // No wind-up for a scurry, and Stroke then skips its quarter-second pause, so the cod
        // darts off at once for 3 strokes.
        ieSwim = CoSwim(3, false);
        yield return StartCoroutine(ieSwim);
        ieSwim = null;
        
        // reset back to default moveSpeed
        moveSpeed = defaultMoveSpeed;
        // CoSwim skips its own Bob() while isScurrying is set, so bobbing restarts here, after the
        // speed is back to default.
        isScurrying = false;
        
        Bob();
    }
        
    /// <summary> Scurry to specified destination position </summary>
    private IEnumerator CoScurryTo(Vector2 destPosition) {
        // notify that we're currently scurrying
        isScurrying = true;
        // moveSpeed is 3 times faster when fleeing
        moveSpeed *= 3f;
        
        // make cod swim to specified position
        ieSwimTo = CoSwimTo(destPosition, windUp:false);
        yield return StartCoroutine(ieSwimTo);
        ieSwimTo = null;
        
        // reset back to default moveSpeed
        moveSpeed = defaultMoveSpeed;
        isScurrying = false;
        
        Bob();
    }

    /// <summary> Swim randomly around </summary>
    public void Swim() {
        CancelMove();
        ieSwimRandomly = SwimRandomly();
        StartCoroutine(ieSwimRandomly);
    }

    /// <summary> Swim randomly around </summary>
    private IEnumerator SwimRandomly() {
        // The int overload excludes 4, so each burst is 2 or 3 strokes.
        ieSwim = CoSwim(Random.Range(2, 4));
        yield return StartCoroutine(ieSwim);
        ieSwim = null;

        // short break in case SwimTo() is called
        yield return new WaitForSeconds(Random.Range(1f, 5f));

        Swim();
    }

    /// <summary> Swim randomly while played wind-up anim only first time </summary>
    private IEnumerator CoSwim(int numStrokes, bool windUp = true) {
        // wind-up time for first stroke
        if (windUp) {
            yield return StartCoroutine(CoPlayAnimation(swimOne));
        }
        isMoving = true;
        for (int i = 0; i < numStrokes; i++) {
            // Each stroke moves only along x, by strokeDistance from the current spot, so the
            // direction follows the facing.
            ieStroke = Stroke(new Vector2(X + strokeDistance, Y), moveSpeed, windUp);
            yield return StartCoroutine(ieStroke);
        }
        isMoving = false;
        ieStroke = null;
        yield return StartCoroutine(WaitForAnimationToFinish());

        if (!isScurrying) {
            // A random swim bobs through its break: Bob's CancelMove stops neither it nor this
            // burst, and its next burst stops the bob.
            IEnumerator swimRandomly = ieSwimRandomly;
            ieSwimRandomly = ieSwim = null;
            Bob();
            ieSwimRandomly = swimRandomly;
        }
    }
    
    /// <summary> Swim to specified destination position, make sure to CancelMove() before </summary>
    public IEnumerator SwimTo(Vector2 destPosition, bool windUp = true) {
        CancelMove();
        ieSwimTo = CoSwimTo(destPosition, windUp);
        yield return StartCoroutine(ieSwimTo);
    }
    
    /// <summary> Swim to specified destination position </summary>
    private IEnumerator CoSwimTo(Vector2 destPosition, bool windUp = true) {
        isMoving = true;
        // The int cast truncates: 750 units away with a 300-unit stroke gives 2 strokes, covering
        // 600.
        int numStrokes = (int)(Vector2.Distance(Position, destPosition) / Mathf.Abs(strokeDistance));
        
        // wind-up time for first stroke
        if (windUp) {
            yield return StartCoroutine(CoPlayAnimation(swimOne));
        }
        for (int i = 0; i < numStrokes; i++) {
            ieStroke = Stroke(Vector2.MoveTowards(Position, destPosition, Mathf.Abs(strokeDistance)), moveSpeed, windUp);
            yield return StartCoroutine(ieStroke);
        }
        
        isMoving = false;
        ieStroke = null;
        ieSwimTo = null;
        if (!isScurrying) {
            Bob();
        }
    }

    /// <summary> One cod stroke in cod's swimming mechanism </summary>
    private IEnumerator Stroke(Vector2 destPosition, float strokeSpeed, bool waitForAnimation = true) {
        Vector2 startPosition = Position;
        newPosition = startPosition;
        // With the defaults this is 300 / 400 = 0.75 seconds per stroke, before any size scaling.
        moveTime = Vector2.Distance(Position, destPosition) / strokeSpeed;
        bool playingSwimOne = false;
        
        // let the cod swim for a quarter of a second before the expected spray of water
        float elapsedTime = 0f;
        remainingTime = moveTime;
        float pctMove = 0f;
        // swimTwo plays first, and swimOne is swapped in near the end of the stroke.
        PlayAnimation(swimTwo);
        if (waitForAnimation) {
            yield return new WaitForSeconds(0.25f);
        }

        while (pctMove < 1f) {
            elapsedTime += DeltaTime;

            // ease in curve
            pctMove = curveEaseInOut.Evaluate(elapsedTime / moveTime);
            
            newPosition = Vector2.Lerp(startPosition, destPosition, pctMove);

            // just starting swim animation by this time
            if (!playingSwimOne && remainingTime <= GetAnimClipLength(swimOne)) {
                playingSwimOne = true;
                PlayAnimation(swimOne);
            }
            
            yield return null;
            
            remainingTime = moveTime - elapsedTime;
        }
        
        yield return StartCoroutine(WaitForAnimationToFinish());
    }
}
