using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Any prop like background, character, item, etc.
/// </summary>
public class Prop : BurlyObject
{
    public enum RotationDirection : byte
    {
        Left,
        Right,
    }

    /// <summary>
    /// new hides the built-in Component properties of the same name.
    /// </summary>
    protected new Animation animation; /// Reference to Animation component attached to this gameObject
    protected new AudioSource audio; /// Reference to AudioSource component attached to this gameObject
    [SerializeField]
    private   bool ignoreTimeScale = false; /// If set to true, will ignore any time scaling in the game.
           
    [SerializeField]
    protected float defaultFadeTime = 1.0f;
    [SerializeField]
    protected float defaultFadeInOpacity = 1.0f;
    [SerializeField]
    protected float defaultRotationSpeed = 1.0f;

    protected AnimationState animState;
    protected bool isFading = false;
    protected bool isMoving = false;
    protected bool isRotating = false;
    protected bool isScaling = false;
    protected bool reverseAnim = false;

    protected float newAlpha = 1.0f;
    protected float newRotation = 0;
    protected float moveTime; /// Total length of time we are moving this prop
    /// <summary>
    /// For straight moves this is distance left over speed; for curved moves it is moveTime minus
    /// the time elapsed on the curve. It is set to 0 when a move finishes.
    /// </summary>
    protected float remainingTime; /// Time remaining for current moveTo
    protected float tempMoveSpeed;

    // cached coroutines
    protected IEnumerator OnCancel;
    /// <summary>
    /// Cached so the running instance can be stopped: StopCoroutine needs the same IEnumerator that
    /// was started.
    /// </summary>
    protected IEnumerator ieMoveTo;

    protected Vector2 newPosition = new Vector2();
    protected Vector3 newScale;

    private bool isFadingIn = false;
    private bool isFadingOut = false;
    private bool isPaused = false;
    private bool isShaking = false;
    private bool isTransitioningColor = false;
    private bool movingToLocal = false;
    /// <summary>
    /// True while the current shake leg is a return leg.
    /// </summary>
    private bool shakeBackToStart = false;
    private bool shakeHasUpdated = false;
    private bool stopShaking = false;

    private float defaultVolume;
    private float rotationSpeed;

    // cached coroutines
    private IEnumerator ieFade;
    private IEnumerator ieFadeSound;
    private IEnumerator ieMoveOnPath;
    private IEnumerator ieRotate;
    private IEnumerator ieScale;
    private IEnumerator ieTransitionToColor;

    /// <summary>
    /// Offset of the current shake leg. tempShakeAmount is the part of it not yet applied, and
    /// shakeModifier is the step Update applies next frame.
    /// </summary>
    private Vector2 shakeAmount = Vector2.zero;
    private Vector2 shakeModifier;
    private Vector2 tempShakeAmount;

    #region Reference Properties
    public AudioClip CurrAudioClip { get { return audio.clip; } } /// Current audio clip being played
    public AudioSource AudioSource { get { return audio; } }
    #endregion

    #region State Properties
    public bool IsAnimating { get { return animation.isPlaying; } } /// Returns true if animation is playing
    public bool IsFading { get { return isFading; } } /// Returns true if die is fading
    public bool IsFadingIn { get { return isFadingIn; } } /// Returns true if die is fading in
    public bool IsFadingOut { get { return isFadingOut; } } /// Returns true if die is fading out
    public virtual bool IsMoving { get { return isMoving; } } /// Returns true if die is moving
    public bool IsPaused { get { return isPaused; } } /// Returns true if anim is paused
    public bool IsPlayingAudio { get { return audio.isPlaying; } } /// Returns true if audio is playing
    public bool IsRotating { get { return isRotating; } } /// Returns true if die is rotating
    public bool IsScaling { get { return isScaling; } } /// Returns true if die is scaling
    public bool IsShaking { get { return isShaking; } } /// Returns true if die is shaking
    public bool IsTransitioningColor { get { return isTransitioningColor; } }
    public bool Mute { get { return audio.mute; } set { audio.mute = value; } }
    #endregion

    #region Data Properties
    public float AnimLength { get { if (animation.isPlaying) return animState.length; return 0.0f; } } /// Returns length in seconds of currently playing animation
    public float AnimTime { get { return animState.time; } } /// Returns time of currently playing animation
    public float DefaultVolume { get { return defaultVolume; } } /// Returns the default volume of this object
    /// <summary>
    /// With ignoreTimeScale, every tween here keeps running when Time.timeScale is 0; otherwise
    /// DeltaTime is 0 and they hold still. Coroutines yielding null resume each frame either way.
    /// </summary>
    public float DeltaTime { get { if (!ignoreTimeScale) return Time.deltaTime;  else return Time.unscaledDeltaTime;} } /// Returns delta time, or unscaled delta time when ignoring time scale (for things like narration)
    public float MoveTime { get { return moveTime; } } /// Returns the total time it is taking this die to move
    /// <summary>
    /// A value set here is written by the next Update only while a move runs. The next step
    /// recomputes it, from the transform on straight moves and from the start position on curved
    /// ones.
    /// </summary>
    public float NewPositionY { get { return newPosition.y; } set { newPosition.y = value; } } /// Use to accessthe new position store of this prop as you move it
    public float RemainingTime { get { return remainingTime; } } /// Returns time remaining for moveTo
    public float RotationSpeed { get { return rotationSpeed; } set { rotationSpeed = value; } } /// Used by game to access the rotation speed of this prop.
    public float Volume { get { return audio.volume; } set { audio.volume = value; } } /// Returns or sets the audio volume
    /// <summary>
    /// Prefers the cached state's name, which PlayAnimation keeps current.
    /// </summary>
    public string CurrAnim { get { if (animation.isPlaying) { if (animState != null) return animState.name; return animation.clip.name; } return string.Empty; } } /// Returns a string for the current animation being played
    #endregion

    #region Setup Methods
    protected override void Awake()
    {
        base.Awake();
        animation = GetComponent<Animation>();
        audio = GetComponent<AudioSource>();
        // The volume set on the component at load; ResetVolume and the default fade-in return to
        // it.
        if (audio != null)
            defaultVolume = audio.volume;

        // animState starts as the default clip's state. Without a clip it stays null, and members
        // that read it throw until PlayAnimation sets it.
        if (animation != null && animation.clip != null)
            animState = animation[animation.clip.name];
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        // register our audio channel if we have one
        if (audio != null)
            SFXMan.Manager.RegisterChannel(audio);
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        // Coroutines only compute newPosition, newAlpha, newRotation and newScale. Update writes
        // each one while its flag is set, so clearing a flag stops the writes and leaves the last
        // applied value. Coroutines resume after Update, so each computed value is applied on the
        // following frame.
        if (isMoving)
        {
            if (movingToLocal)
                LocalPosition2D = newPosition;
            else
                Position2D = newPosition;
        }
        if (isFading)
            Alpha = newAlpha;

        if (isRotating)
            LocalRotation2D = newRotation;

        if (isScaling)
            LocalScale = newScale;

        // Shake steps are added after the move, fade, rotation and scale values are written.
        // During a world-space move, the offset lands on top of that frame's move position.
        if (isShaking)
        {
            Position2D += shakeModifier;
            shakeHasUpdated = true;
        }
        else if (stopShaking)
        {
            stopShaking = false;
            // The shake coroutine subtracts each step from tempShakeAmount before Update has added
            // it to the position. A step that was computed but not yet applied must be added here,
            // or the correction below is off by one step.
            if(!shakeHasUpdated)// stop any update we have done too
                Position2D += shakeModifier;
            // On a return leg, tempShakeAmount is the part still left to travel back, so adding it
            // finishes the return. On an outward leg, shakeAmount - tempShakeAmount is what has
            // been applied so far, so subtracting it undoes it. Example: an outward 0.3 with 0.1
            // left gives a correction of -0.2, and the prop ends where the shake began.
            if (shakeBackToStart)
                Position2D += tempShakeAmount;
            else
                Position2D -= (shakeAmount - tempShakeAmount);
        }
    }

    // removes our audio channle on destroy
    private void OnDestroy()
    {
        if (audio != null)
            SFXMan.Manager.RemoveChannel(audio);
    }
    #endregion

    #region Position
    /// <summary>
    /// Returns true if we are at specified xPosition.
    /// </summary>
    /// <param name='xPosition'>
    /// X position.
    /// </param>
    public bool AtXPosition(float xPosition)
    {
        // Mathf.Approximately allows only a tiny tolerance. A finished move still matches its
        // destination exactly, because Lerp clamps at 1.
        if (Mathf.Approximately(X, xPosition))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true if we are at specified position.
    /// </summary>
    /// <param name='position'>
    /// Position.
    /// </param>
    public virtual bool AtPosition(Vector2 position)
    {
        if (Mathf.Approximately(X, position.x) && Mathf.Approximately(Y, position.y))
        {
            return true;
        }

        return false;
    }
    #endregion



    #region Transition Methods
    /// <summary>
    /// Moves us out of view.
    /// </summary>
    public IEnumerator CoHide()
    {
        // Yields once, so a caller waiting on this resumes on the next frame.
        Hide();
        yield return null;
    }

    /// <summary>
    /// Moves are on screen. Override this to play animation on start.
    /// </summary>
    public IEnumerator CoShow()
    {
        Show();
        yield return null;
    }

    /// <summary>
    /// Rests the character, used when you want to reset the character's expression back to Normal
    /// </summary>
    public virtual void Rest()
    {
    }
    #endregion

    #region Public Movement Methods
    /// <summary>
    /// Cancels any form of move that is currently happening.
    /// </summary>
    public virtual void CancelMove()
    {
        // Does nothing when no move is running, so OnCancel fires only for a live move.
        if (isMoving)
        {
            if (ieMoveTo != null)
            {
                // Stopping CoMoveTo skips MoveComplete, so OnComplete and Rest do not run for a
                // cancelled move; OnCancel runs instead.
                StopCoroutine(ieMoveTo);
                ieMoveTo = null;
            }
            if (ieMoveOnPath != null)
            {
                StopCoroutine(ieMoveOnPath);
                ieMoveOnPath = null;
            }

            if (OnCancel != null)
            {
                StartCoroutine(OnCancel);
                OnCancel = null;
            }

            // Clearing isMoving stops Update writing newPosition, so the prop stays where the last
            // applied step left it.
            isMoving = false;
            if (movingToLocal)
                movingToLocal = false;
        }
    }

    /// <summary>
    /// Cancels any scale movement currently going on
    /// </summary>
    public void CancelScale()
    {
        // Cleared first so Update stops writing newScale.
        isScaling = false;
        if (ieScale != null)
        {
            StopCoroutine(ieScale);
            ieScale = null;
        }
    }

    /// <summary>
    /// Performs cleanup after move has been completed
    /// </summary>
    protected void MoveComplete(IEnumerator OnComplete, bool callRest = false)
    {
        // make sure we don't call OnCancel after we've completed the move
        if (OnCancel != null)
            OnCancel = null;

        if (callRest)
            Rest();

        // get the next action to take
        if (OnComplete != null)
            StartCoroutine(OnComplete);
    }

    /// <summary>
    /// Moves along a number of points before finishing
    /// </summary>
    /// <param name="pathPoints"></param>
    /// <param name="numSecs"></param>
    /// <returns></returns>
    public IEnumerator MoveOnPath(Vector2[] pathPoints, float numSecs)
    {
        // Stops a running move, firing its OnCancel, before the path starts.
        CancelMove();

        ieMoveOnPath = CoMoveOnPath(pathPoints, numSecs);
        yield return StartCoroutine(ieMoveOnPath);
        ieMoveOnPath = null;
    }

    private IEnumerator CoMoveOnPath(Vector2[] pathPoints, float numSecs)
    {
        // totalDistance is the straight line from the current position to the last point, not the
        // length of the path. Each leg's time is its own length over totalDistance, times numSecs.
        // Example: from (0,0) through (3,4) to (6,0), totalDistance is 6 and each leg of 5 takes
        // 5/6 of numSecs, so the path takes 10/6 of numSecs. pathPoints must hold at least one
        // point, and the last point must differ from the start position, because totalDistance is
        // the divisor.
        float totalDistance = Vector2.Distance(Position2D, pathPoints[pathPoints.Length - 1]);
        for (int i = 0; i < pathPoints.Length; i++)
        {
            // Points are world positions. Each leg goes through a public MoveTo and so runs
            // CancelMove first; between legs isMoving is false, so that call does nothing.
            yield return StartCoroutine(MoveTo(pathPoints[i], (Vector2.Distance(Position2D, pathPoints[i]) / totalDistance) * numSecs, false));
        }
    }

    #region MoveTo
    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo(Vector2 destPosition, float numSecs, bool callRest = false)
    {
        // Overloads without a start position start from transform.position, or
        // transform.localPosition for MoveToLocal, with currTime 0.
        yield return StartCoroutine(MoveTo(transform.position, destPosition, numSecs, 0.0f, null, null, null, callRest, false));
    }

    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo(Vector2 destPosition, float numSecs, IEnumerator OnComplete, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.position, destPosition, numSecs, 0.0f, OnComplete, null, null, callRest, false));
    }

    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="NewOnCancel">
    /// Coroutine to play if move is cancelled
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo(Vector2 destPosition, float numSecs, IEnumerator OnComplete, IEnumerator NewOnCancel, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.position, destPosition, numSecs, 0.0f, OnComplete, NewOnCancel, null, callRest, false));
    }

    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo (Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, null, null, null, callRest, false));
    }

    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo (Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, IEnumerator OnComplete, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, OnComplete, null, null, callRest, false));
    }

    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="NewOnCancel">
    /// Coroutine to play if move is cancelled
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo (Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, IEnumerator OnComplete, IEnumerator NewOnCancel, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, OnComplete, NewOnCancel, null, callRest, false));
    }

    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo(Vector2 destPosition, float numSecs, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.position, destPosition, numSecs, 0.0f, null, null, animCurve, callRest, false));
    }


    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo(Vector2 destPosition, float numSecs, IEnumerator OnComplete, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.position, destPosition, numSecs, 0.0f, OnComplete, null, animCurve, callRest, false));
    }

    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="NewOnCancel">
    /// Coroutine to play if move is cancelled
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo(Vector2 destPosition, float numSecs, IEnumerator OnComplete, IEnumerator NewOnCancel, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.position, destPosition, numSecs, 0.0f, OnComplete, NewOnCancel, animCurve, callRest, false));
    }

    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, null, null, animCurve, callRest, false));
    }




    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, IEnumerator OnComplete, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, OnComplete, null, animCurve, callRest, false));
    }

    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="NewOnCancel">
    /// Coroutine to play if move is cancelled
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveTo(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, IEnumerator OnComplete, IEnumerator NewOnCancel, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, OnComplete, NewOnCancel, animCurve, callRest, false));
    }

    #endregion MoveTo

    #region MoveToLocal
    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 destPosition, float numSecs, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.localPosition, destPosition, numSecs, 0.0f, null, null, null, callRest, true));
    }

    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 destPosition, float numSecs, IEnumerator OnComplete, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.localPosition, destPosition, numSecs, 0.0f, OnComplete, null, null, callRest, true));
    }

    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="NewOnCancel">
    /// Coroutine to play if move is cancelled
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 destPosition, float numSecs, IEnumerator OnComplete, IEnumerator NewOnCancel, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.localPosition, destPosition, numSecs, 0.0f, OnComplete, NewOnCancel, null, callRest, true));
    }

    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, null, null, null, callRest, true));
    }

    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, IEnumerator OnComplete, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, OnComplete, null, null, callRest, true));
    }

    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="NewOnCancel">
    /// Coroutine to play if move is cancelled
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, IEnumerator OnComplete, IEnumerator NewOnCancel, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, OnComplete, NewOnCancel, null, callRest, true));
    }

    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 destPosition, float numSecs, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.localPosition, destPosition, numSecs, 0.0f, null, null, animCurve, callRest, true));
    }


    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 destPosition, float numSecs, IEnumerator OnComplete, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.localPosition, destPosition, numSecs, 0.0f, OnComplete, null, animCurve, callRest, true));
    }

    /// <summary>
    /// Moves Prop from our current position to a new position in a number of seconds
    /// </summary>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="NewOnCancel">
    /// Coroutine to play if move is cancelled
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 destPosition, float numSecs, IEnumerator OnComplete, IEnumerator NewOnCancel, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(transform.localPosition, destPosition, numSecs, 0.0f, OnComplete, NewOnCancel, animCurve, callRest, true));
    }

    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, null, null, animCurve, callRest, true));
    }




    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, IEnumerator OnComplete, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, OnComplete, null, animCurve, callRest, true));
    }

    /// <summary>
    /// Moves Prop from our specified position to a new position in a number of seconds
    /// </summary>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    /// <param name="OnComplete">
    /// Coroutine to play on move completion
    /// </param>
    /// <param name="NewOnCancel">
    /// Coroutine to play if move is cancelled
    /// </param>
    /// <param name='animCurve'>
    /// the animation curve
    /// </param>
    /// <param name="callRest">
    /// True if we want to reset Expression back to Normal
    /// </param>
    public virtual IEnumerator MoveToLocal(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, IEnumerator OnComplete, IEnumerator NewOnCancel, AnimationCurve animCurve, bool callRest = false)
    {
        yield return StartCoroutine(MoveTo(startPosition, destPosition, numSecs, currTime, OnComplete, NewOnCancel, animCurve, callRest, true));
    }
    #endregion MoveToLocal

    public IEnumerator MoveTo(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, IEnumerator OnComplete, IEnumerator NewOnCancel, AnimationCurve animCurve, bool callRest, bool localMove)
    {
        // Any running move is cancelled, firing its OnCancel, before this one takes over ieMoveTo
        // and isMoving.
        CancelMove();

        ieMoveTo = CoMoveTo(startPosition, destPosition, numSecs, currTime, OnComplete, NewOnCancel, animCurve, callRest, localMove);
        yield return StartCoroutine(ieMoveTo);
        ieMoveTo = null;
    }

    /// <summary>
    /// Moves the actual prop.
    /// </summary>
    /// <returns>
    /// The move to.
    /// </returns>
    /// <param name='startPosition'>
    /// Start position.
    /// </param>
    /// <param name='destPosition'>
    /// Destination position.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    private IEnumerator CoMoveTo(Vector2 startPosition, Vector2 destPosition, float numSecs, float currTime, IEnumerator OnComplete, IEnumerator NewOnCancel, AnimationCurve animCurve, bool callRest, bool localMove)
    {
        float totalDistance = Vector2.Distance(startPosition, destPosition);

        // A zero duration or zero distance moves nothing. The prop is not snapped to destPosition
        // and isMoving is never set, but OnComplete and Rest still run through MoveComplete.
        if (numSecs > 0 && totalDistance > 0)
        {
            // set our start marker for animated moves, if we are using an animation curve to move, we want to store the original
            // start position so that we can apply the animation curve over the total move time.
            if (NewOnCancel != null)
                OnCancel = NewOnCancel;

            moveTime = numSecs;
            // currTime lets a move start part way through its time; with a curve, the first
            // position is the curve value at currTime / moveTime.
            remainingTime = moveTime - currTime;
            float pctMove = 0.0f;
            Vector2 currPosition;
            if (animCurve != null)
            {
                currPosition = Vector2.Lerp(startPosition, destPosition, animCurve.Evaluate(currTime / moveTime));//starting position, when we start or restart moving
            }

            else
            {
                currPosition = Vector2.Lerp(startPosition, destPosition, currTime / moveTime);
            }

            float distanceRemaining = Vector2.Distance(currPosition, destPosition);
            // Straight moves keep a constant speed from here over the time left. Example: 10 units
            // in 2 seconds gives 5 units per second.
            tempMoveSpeed = distanceRemaining / remainingTime;
            isMoving = true;
            movingToLocal = localMove;

            while (pctMove < 1.0f)
            {
                if (animCurve != null)
                {
                    currTime += DeltaTime;
                    // Curved moves are timed from startPosition. The loop ends only when the curve
                    // value reaches 1, so the curve must end at 1 or more or the move never
                    // finishes, and a curve that reaches 1 early ends the move early.
                    pctMove = animCurve.Evaluate(currTime / moveTime); 
                    newPosition = Vector2.Lerp(startPosition, destPosition, pctMove);
                }
                else// normal speed move
                {
                    // The step is speed * DeltaTime as a fraction of the distance left, measured
                    // from where the prop actually is. Example: speed 5, a 0.1 s frame and 10
                    // units left give 0.05, a 0.5 unit step. When the step covers what is left,
                    // the fraction is 1 or more, Lerp stops at destPosition and the loop ends.
                    pctMove = (tempMoveSpeed * DeltaTime) / distanceRemaining;
                    newPosition = Vector2.Lerp(currPosition, destPosition, pctMove);
                }
                // Yielding before reading the position lets Update apply newPosition first, so the
                // read below sees this step. It also means the final step is applied before
                // isMoving is cleared.
                yield return null;

                if (movingToLocal)
                {
                    // Read back from the transform, so anything else that moved the prop, such as
                    // a shake step, carries into the next straight step.
                    currPosition = LocalPosition2D;
                }
                else
                {
                    currPosition = Position2D;
                }

                distanceRemaining = Vector2.Distance(currPosition, destPosition);
                if (animCurve != null)// recalculate an animated move since we don't know exactly how long it will take
                {
                    // Counted on the curve's clock, since a curved move's distance does not track
                    // time evenly.
                    remainingTime = moveTime - currTime;
                }
                else// normal speed move
                {
                    // Example: 2.5 units left at 5 units per second gives 0.5 s.
                    remainingTime = distanceRemaining / tempMoveSpeed;
                }
            }

            isMoving = false;
            if (movingToLocal)
                movingToLocal = false;

            remainingTime = 0.0f;
        }

        // call our onComplete methods and rest our expression if set
        MoveComplete(OnComplete, callRest);
    }

    /// <summary>
    /// Waits for a moveTo to finish before continuing - used for blocking style moves
    /// </summary>
    public IEnumerator WaitForMoveToFinish()
    {
        while (isMoving)
            yield return null;
    }
    #endregion

    #region Shaking methods
    /// <summary>
    /// Shake with the possibilty of extending the shake along the Y axis
    /// its shaken about our current X/Y position
    /// </summary>
    /// <returns></returns>
    public IEnumerator Shake(float shakeExtent, float shakeSpeed, bool shakeYAxis = false)
    {
        // A zero extent never sets isShaking, so StopShaking does nothing for it.
        if (!Mathf.Approximately(shakeExtent, 0.0f))// ignore 0 shakes
        {
            isShaking = true;
            shakeBackToStart = true;
            // An earlier shake's offset is cleared, so a shake without the Y axis stays horizontal.
            shakeAmount = Vector2.zero;
            // Runs until StopShaking, so a caller yielding on Shake is blocked until then. Each
            // pass of this loop is one leg. Outward legs pick a new random offset and return legs
            // negate the last one, so each pair of legs nets to zero.
            while (isShaking)
            {
                // shakeBackToStart starts true and is flipped before use, so the first leg is
                // always outward.
                shakeBackToStart = !shakeBackToStart;
                if (shakeBackToStart)
                    shakeAmount *= -1.0f;
                else
                {
                    shakeAmount.x = UnityEngine.Random.Range(-shakeExtent, shakeExtent);
                    if (shakeYAxis)
                        shakeAmount.y = UnityEngine.Random.Range(-shakeExtent, shakeExtent);
                }
                tempShakeAmount = shakeAmount;
                shakeModifier = Vector2.zero;
                while (isShaking && tempShakeAmount != Vector2.zero)
                {
                    // Moves at most shakeSpeed * DeltaTime per frame toward zero, and the
                    // difference is the step Update adds next frame. Example: a 0.3 offset at
                    // speed 2 with 0.05 s frames takes three 0.1 steps. A speed of zero never
                    // finishes a leg.
                    shakeModifier = tempShakeAmount - Vector2.MoveTowards(tempShakeAmount, Vector2.zero, shakeSpeed * DeltaTime);
                    tempShakeAmount -= shakeModifier;
                    // Cleared after each new step so Update can mark it applied. The stop branch
                    // in Update reads this flag to know whether the last step reached the
                    // position.
                    shakeHasUpdated = false;
                    yield return null;
                }
            }
        }
        else
            yield return null;// we need to return control to our test methods so they don't freeze up
    }

    /// <summary>
    /// Stops the prop shaking.
    /// </summary>
    public void StopShaking()
    {
        if (isShaking)
        {
            isShaking = false;
            stopShaking = true;
        }
    }
    #endregion Shaking methods

    #region Tint methods

    #region MoveToColor
    /// <summary>
    /// Transitions color to new color over transition time
    /// </summary>
    /// <param name='newColor'>
    /// New color.
    /// </param>
    /// <param name='transitionTime'>
    /// Transition time.
    /// </param>
    public IEnumerator TransitionToColor(Color newColor, float transitionTime)
    {
        yield return StartCoroutine(TransitionToColor(newColor, transitionTime, null));
    }

    /// <summary>
    /// Transitions color to new color over transition time with optional anim curve
    /// </summary>
    /// <param name='newColor'>
    /// New color.
    /// </param>
    /// <param name='transitionTime'>
    /// Transition time.
    /// </param>
    public IEnumerator TransitionToColor(Color newColor, float transitionTime, AnimationCurve animCurve)
    {
        StopColorTransition();

        ieTransitionToColor = CoTransitionToColor(newColor, transitionTime, animCurve);
        yield return StartCoroutine(ieTransitionToColor);
        ieTransitionToColor = null;
    }

    /// <summary>
    /// coroutine for TransitionToColor
    /// </summary>
    private IEnumerator CoTransitionToColor(Color newColor, float transitionTime, AnimationCurve animCurve)
    {
        float elapsedTime = 0.0f;
        float pctTransition = 0.0f;
        Color startColor = RendererColor;
        isTransitioningColor = true;
        while (pctTransition < 1.0f)
        {
            elapsedTime += DeltaTime;
            // A transitionTime of 0 finishes on the first frame.
            pctTransition = elapsedTime / transitionTime;
            if (animCurve != null)
                pctTransition = animCurve.Evaluate(pctTransition);
            // Unlike the other tweens, this writes the colour directly instead of through Update.
            SetColor(Color.Lerp(startColor, newColor, pctTransition), false);

            yield return null;
        }
        isTransitioningColor = false;
    }

    /// Cancels any color transition that is currently going on
    public void StopColorTransition()
    {
        if (ieTransitionToColor != null)
        {
            StopCoroutine(ieTransitionToColor);
            ieTransitionToColor = null;
        }
        isTransitioningColor = false;
    }
    #endregion MoveToColor
    #endregion Tint methods

    #region Alpha methods

    // Use when fading in a card
    #region FadeIn
    /// <summary>
    /// Fades us in over our default fade time.
    /// </summary>
    public virtual IEnumerator FadeIn()
    {
        yield return StartCoroutine(FadeTo(defaultFadeInOpacity, defaultFadeTime, null));
    }

    /// <summary>
    /// Fades us in over a custom fade time.
    /// </summary>
    public virtual IEnumerator FadeIn(float fadeTime)
    {
        yield return StartCoroutine(FadeTo(defaultFadeInOpacity, fadeTime, null));
    }

    /// <summary>
    /// Fades us in over a custom fade time with an animation curve
    /// </summary>
    public virtual IEnumerator FadeIn(float fadeTime, AnimationCurve animCurve)
    {
        
        yield return StartCoroutine(FadeTo(defaultFadeInOpacity, fadeTime, animCurve));
    }

    /// <summary>
    /// Fades to a specified opacity over a custom fade time.
    /// </summary>
    public IEnumerator FadeIn(float targetOpacity, float fadeTime)
    {
        yield return StartCoroutine(FadeTo(targetOpacity, fadeTime, null));
    }

    /// <summary>
    /// Fades us in to a new targetOpacity with a custom fade time and animation curve.
    /// </summary>
    /// <returns>
    /// The in.
    /// </returns>
    /// <param name='targetOpacity'>
    /// Target opacity.
    /// </param>
    /// <param name='fadeTime'>
    /// Fade time.
    /// </param>
    public IEnumerator FadeIn(float targetOpacity, float fadeTime, AnimationCurve animCurve)
    {

        yield return StartCoroutine(FadeTo(targetOpacity, fadeTime, animCurve));
    }
    #endregion FadeIn



    // use when fading out a card
    #region FadeOut
    /// <summary>
    /// Fades us out over our default fade time.
    /// </summary>
    public virtual IEnumerator FadeOut()
    {
        yield return StartCoroutine(FadeTo(0.0f, defaultFadeTime, null));
    }

    /// <summary>
    /// Fades us out over a custom fade time.
    /// </summary>
    public virtual IEnumerator FadeOut(float fadeTime)
    {
        yield return StartCoroutine(FadeTo(0.0f, fadeTime, null));
    }

    /// <summary>
    /// Fades us out over a custom fade time with an animation curve.
    /// </summary>
    public virtual IEnumerator FadeOut(float fadeTime, AnimationCurve animCurve)
    {

        yield return StartCoroutine(FadeTo(0.0f, fadeTime, animCurve));
    }
    #endregion FadeOut

    #region FadeTo
    /// <summary>
    /// Fades to a new targetOpacity over our default fade time.
    /// </summary>
    /// <returns>
    /// The to.
    /// </returns>
    /// <param name='targetOpacity'>
    /// Target opacity.
    /// </param>
    public IEnumerator FadeTo(float targetOpacity)
    {
        yield return StartCoroutine(FadeTo(targetOpacity, defaultFadeTime, null));
    }

    /// <summary>
    /// Fades us to a new targetOpacity over a custom fade time.
    /// </summary>
    /// <returns>
    /// The to.
    /// </returns>
    /// <param name='targetOpacity'>
    /// Target opacity.
    /// </param>
    /// <param name='fadeTime'>
    /// Fade time.
    /// </param>
    public IEnumerator FadeTo(float targetOpacity, float fadeTime)
    {
        yield return StartCoroutine(FadeTo(targetOpacity, fadeTime, null));
    }

    /// <summary>
    /// Fades us to a new targetOpacity over a custom fade time with animation curve.
    /// </summary>
    public IEnumerator FadeTo(float targetOpacity, float fadeTime, AnimationCurve animCurve)
    {
        // The stopped fade leaves alpha at its last applied value, and the new fade starts from
        // there.
        StopFading();

        ieFade = CoFade(targetOpacity, fadeTime, animCurve);
        yield return StartCoroutine(ieFade);
        ieFade = null;
    }

    /// <summary>
    /// The implmentation for the fade to methods. We pass our parameters
    /// sorta like a helper struct.
    /// </summary>
    /// <returns>
    /// The fade.
    /// </returns>
    /// <param name='targetOpacity'>
    /// Target opacity.
    /// </param>
    /// <param name='fadeTime'>
    /// Fade time.
    /// </param>
    private IEnumerator CoFade(float targetOpacity, float fadeTime, AnimationCurve animCurve)
    {
        float startOpacity = Alpha;
        float elapsedTime = 0.0f;
        float pctTransition = 0.0f;

        // Marks the prop visible even when fading out.
        isVisible = true;
        isFading = true;
        // An equal target counts as fading out.
        if (targetOpacity > startOpacity)
            isFadingIn = true;
        else
            isFadingOut = true;

        while (pctTransition < 1.0f)
        {
            elapsedTime += DeltaTime;
            // A fadeTime of 0 gives an infinite fraction, so the fade completes on the first
            // frame. A negative fadeTime never reaches 1.
            pctTransition = elapsedTime / fadeTime;

            if (animCurve != null)
            {
                pctTransition = animCurve.Evaluate(pctTransition);
            }
            // Lerp clamps, so a fraction past 1 lands exactly on targetOpacity.
            newAlpha = Mathf.Lerp(startOpacity, targetOpacity, pctTransition);

            // Update applies this last value before isFading is cleared, because the coroutine
            // resumes after Update.
            yield return null;
        }
        isFading = false;
        isFadingIn = false;
        isFadingOut = false;
    }

    /// <summary>
    /// Waits for fadeTo to be finished - used for blocking style fades.
    /// </summary>
    public IEnumerator WaitForFadeToFinish()
    {
        while (isFading)
            yield return null;
    }
    #endregion FadeTo

    #region StopFading
    /// Cancels any fade or fadeTo that is currently going on
    public void StopFading()
    {
        if (ieFade != null)
        {
            StopCoroutine(ieFade);
            ieFade = null;
        }
        isFading = false;
        isFadingIn = false;
        isFadingOut = false;
    }
    #endregion StopFading

    #endregion Alpha methods

    #region Rotation methods

    #region StopRotating
    /// Cancels any Rotate or RotateTo that is currently going on
    public void StopRotating()
    {
        if (ieRotate != null)
        {
            StopCoroutine(ieRotate);
            ieRotate = null;
        }

        isRotating = false;
    }
    #endregion StopRotating

    #region Rotate
    /// <summary>
    /// Change our rotation the specified amount.
    /// </summary>
    /// <param name='rotationAmount'>
    /// Amount.
    /// </param>
    public void RotateAmount(float rotationAmount)
    {
        StopRotating();

        // Stopping rotation first keeps Update from writing newRotation over this turn. Rotating
        // about Vector3.back makes a positive amount turn clockwise as seen from a camera looking
        // along +z.
        transform.Rotate(Vector3.back * rotationAmount);
    }

    /// <summary>
    /// Rotate the prop Left or Right at a speed which is multiplied by our game speed
    /// </summary>
    public IEnumerator Rotate(Vector2 rotationDirection, float speed)
    {
        StopRotating();

        ieRotate = CoRotate(rotationDirection, speed);
        yield return StartCoroutine(ieRotate);
    }

    /// <summary>
    /// The coroutine that keeps rotating until rotation is stopped
    /// </summary>
    private IEnumerator CoRotate(Vector2 rotationDirection, float speed)
    {
        // Negated so a positive x lowers the angle. Only x is used, and its size scales the speed.
        rotationDirection *= -1.0f;
        isRotating = true;
        // rotationSpeed is read every frame, so RotationSpeed can change the speed while spinning.
        rotationSpeed = speed;

        // Runs until StopRotating, so a caller yielding on Rotate is blocked until then.
        while (isRotating)
        {
            // Accumulates on newRotation, the last angle written by a rotation coroutine, not on
            // the transform's angle.
            newRotation += rotationDirection.x * rotationSpeed * DeltaTime;
            // Keeps the angle between 0 and 360.
            if (newRotation > 360)
                newRotation -= 360;

            else if (newRotation < 0)
                newRotation += 360;

            yield return null;
        }
    }
    #endregion Rotate

    #region RotateBy
    /// <summary>
    /// Rotates props by a specified amount in a specified amount of time
    /// </summary>
    /// <returns>
    /// The rotate.
    /// </returns>
    /// <param name='rotationAmount'>
    /// Rotation amount.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    public IEnumerator RotateBy(float rotationAmount, float numSecs)
    {
        // The target is not wrapped; 300 + 90 gives 390, which the Lerp follows as is.
        yield return StartCoroutine(RotateTo(LocalRotation2D + rotationAmount, numSecs, null));
    }

    /// <summary>
    /// Rotates props by a specified amount in a specified amount of time with an animation curve
    /// </summary>
    public IEnumerator RotateBy(float rotationAmount, float numSecs, AnimationCurve animCurve)
    {
        yield return StartCoroutine(RotateTo(LocalRotation2D + rotationAmount, numSecs, animCurve));
    }
    #endregion RotateBy

    #region RotateTo
    /// <summary>
    /// Rotates props to a specified rotation in the specified amount of time
    /// </summary>
    /// <returns>
    /// The rotate.
    /// </returns>
    /// <param name='destRotation'>
    /// Dest rotation.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    public virtual IEnumerator RotateTo(float destRotation, float numSecs)
    {
        yield return StartCoroutine(RotateTo(destRotation, numSecs, null));
    }

    public virtual IEnumerator RotateTo(float destRotation, float numSecs, AnimationCurve animCurve)
    {
        if (isRotating)
            StopRotating();

        ieRotate = CoRotateTo(destRotation, numSecs, animCurve);
        yield return StartCoroutine(ieRotate);
        ieRotate = null;
    }

    /// <summary>
    /// The coroutine that rotates to a destination rotation over the specified amount of time
    /// </summary>
    /// <returns>
    /// The rotate.
    /// </returns>
    /// <param name='destRotation'>
    /// Dest rotation.
    /// </param>
    /// <param name='numSecs'>
    /// Number seconds.
    /// </param>
    public IEnumerator CoRotateTo(float destRotation, float numSecs, AnimationCurve animCurve)
    {
        float startRotation = LocalRotation2D;
        float elapsedTime = 0.0f;
        float pctTransition = 0.0f;
        isRotating = true;

        while (pctTransition < 1.0f)
        {
            elapsedTime += DeltaTime;
            pctTransition = elapsedTime / numSecs;

            if (animCurve != null)
                pctTransition = animCurve.Evaluate(pctTransition);

            // Plain Lerp with no wrap: 350 to 10 turns 340 degrees back instead of 20 forward.
            newRotation = Mathf.Lerp(startRotation, destRotation, pctTransition);
            
            yield return null;
        }

        isRotating = false;
    }
    #endregion RotateTo

    #endregion Rotation methods

    #region Scale methods

    #region ScaleTo
    /// <summary>
    /// Scales up from our current scale to a new scale in the specified amount of time
    /// </summary>
    /// <returns>
    /// The to.
    /// </returns>
    /// <param name='destScale'>
    /// Dest scale.
    /// </param>
    /// <param name='scaleTime'>
    /// Scale time.
    /// </param>
    public IEnumerator ScaleTo(Vector3 destScale, float scaleTime)
    {
        yield return StartCoroutine(ScaleTo(transform.localScale, destScale, scaleTime, 0, null));
    }

    /// <summary>
    /// Scales up from our specified scale to a new scale in the specified amount of time
    /// </summary>
    /// <returns>
    /// The to.
    /// </returns>
    /// <param name='startScale'>
    /// Start scale.
    /// </param>
    /// <param name='destScale'>
    /// Dest scale.
    /// </param>
    /// <param name='scaleTime'>
    /// Scale time.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    public IEnumerator ScaleTo(Vector3 startScale, Vector3 destScale, float scaleTime, float currTime)
    {
        yield return StartCoroutine(ScaleTo(startScale, destScale, scaleTime, currTime, null));
    }


    /// <summary>
    /// Scales up from our current scale to a new scale in the specified amount of time, with an animation curve
    /// </summary>
    public IEnumerator ScaleTo(Vector3 destScale, float scaleTime, AnimationCurve animCurve)
    {
        yield return StartCoroutine(ScaleTo(transform.localScale, destScale, scaleTime, 0, animCurve));
    }

    /// <summary>
    /// Cancels any current scale and scales from our specified scale to a new scale, with an optional animation curve
    /// </summary>
    public IEnumerator ScaleTo(Vector3 startScale, Vector3 destScale, float scaleTime, float currTime, AnimationCurve animCurve)
    {
        // The stopped scale stays at its last applied value.
        CancelScale();

        ieScale = CoScale(startScale, destScale, scaleTime, currTime, animCurve);
        yield return StartCoroutine(ieScale);
        ieScale = null;
    }

    /// <summary>
    /// Coroutine method for ScaleTo
    /// </summary>
    /// <returns>
    /// The scale.
    /// </returns>
    /// <param name='destScale'>
    /// Dest scale.
    /// </param>
    /// <param name='scaleTime'>
    /// Scale time.
    /// </param>
    /// <param name='currTime'>
    /// Current time.
    /// </param>
    private IEnumerator CoScale(Vector3 startScale, Vector3 destScale, float scaleTime, float currTime, AnimationCurve animCurve)
    {
        // Starting at currTime resumes part way: scaleTime 2 and currTime 1 start at the halfway
        // scale.
        float elapsedTime = currTime;
        float pctMove = 0.0f;
        isScaling = true;

        while (pctMove < 1.0f)
        {
            elapsedTime += DeltaTime;
            pctMove = elapsedTime / scaleTime;

            // apply any animation curve we have
            if (animCurve != null)
                pctMove = animCurve.Evaluate(pctMove);

            newScale = Vector3.Lerp(startScale, destScale, pctMove);

            yield return null;
        }

        isScaling = false;
    }

    /// <summary>
    /// Waits for a scaleTo to finish before continuing - used for blocking style scale moves
    /// </summary>
    public IEnumerator WaitForScaleToFinish()
    {
        while (isScaling)
            yield return null;
    }
    #endregion ScaleTo

    #endregion Scale methods

    #region Animation methods

    #region PlayAnimation
    /// <summary>
    /// Play default animation/sequence.
    /// </summary>
    /// <param name='reverse'>
    /// If set to <c>true</c> animation will play in reverse.
    /// </param>
    public void PlayAnimation(bool reverse = false)
    {
        PlayAnimation(animation.clip.name, reverse);
    }

    /// <summary>
    /// Plays a specified animation/sequence by name.
    /// </summary>
    /// <param name='animSequence'>
    /// Animation sequence name.
    /// </param>
    /// <param name='reverse'>
    /// If set to <c>true</c> animation will play in reverse.
    /// </param>
    public void PlayAnimation(string animSequence, bool reverse = false)
    {
        // animSequence must name a clip on the Animation component; the result is used without a
        // check.
        animState = animation[animSequence];
        reverseAnim = reverse;
        if (reverseAnim)
        {
            // Reverse plays from the end at speed -1.
            animState.speed = -1;
            animState.time = animState.length;
        }
        else
            animState.speed = 1;

        isPaused = false;
        // StopAll stops any other clip on this component.
        animation.Play(animSequence, PlayMode.StopAll);
    }

    /// <summary>
    /// Play default animation/sequence - wait until animation completes.
    /// </summary>
    /// <param name='reverse'>
    /// If set to <c>true</c> animation will play in reverse.
    /// </param>
    public IEnumerator CoPlayAnimation(bool reverse = false)
    {
        string animSequence = animation.clip.name;

        PlayAnimation(animSequence, reverse);
        // Waits on this clip's name, so playing another clip with StopAll also ends the wait.
        while (animation.IsPlaying(animSequence))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Plays a specified animation/sequence by name - wait until animation completes.
    /// </summary>
    /// <param name='animSequence'>
    /// Animation sequence name.
    /// </param>
    /// <param name='reverse'>
    /// If set to <c>true</c> animation will play in reverse.
    /// </param>
    public IEnumerator CoPlayAnimation(string animSequence, bool reverse = false)
    {
        PlayAnimation(animSequence, reverse);
        while (animation.IsPlaying(animSequence))
        {
            yield return null;
        }
    }
    #endregion PlayAnimation

    /// <summary>
    /// Pause any currently playing animation
    /// </summary>
    public void PauseAnim()
    {
        if (animation.isPlaying && !isPaused)
        {
            // The state keeps playing at speed 0, so isPlaying stays true and the wait coroutines
            // keep waiting through a pause.
            animState.speed = 0.0f;
            isPaused = true;
        }
    }

    /// <summary>
    /// Continue any paused animation
    /// </summary>
    public void ContinueAnim()
    {
        if (isPaused)
        {
            // Restores the direction chosen by the last PlayAnimation.
            if (reverseAnim)
                animState.speed = -1;
            else
                animState.speed = 1;
            isPaused = false;

        }
    }

    /// <summary>
    /// Sample our current anim to freeze it
    /// </summary>
    public void SampleAnim()
    {
        animation.Sample();
    }

    /// <summary>
    /// Stop any currently playing animation
    /// </summary>
    public void StopAnim()
    {
        animation.Stop();
    }

    /// <summary>
    /// Stops any currently playing animation at the currents state
    /// </summary>
    public void StopAnimAtCurrent()
    {
        // sample out last frame
        animation.Sample();

        // disable anistate so that all of it's animation curves are disabled
        // meaning it will no longer try and change any data we are animating
        animState.enabled = false;
    }

    /// <summary>
    /// Waits for animation to finish before continuing - used for blocking style animations
    /// </summary>
    public IEnumerator WaitForAnimationToFinish()
    {
        // A looping clip never finishes on its own, so it is switched to Once to end after the
        // current cycle.
        if (animState.wrapMode == WrapMode.Loop)
        {
            animState.wrapMode = WrapMode.Once;
            // The whole part of normalizedTime counts completed loops. Removing it keeps Once mode
            // from treating the clip as already past its end. Example: length 2 and time 5.5 give
            // 2 whole loops, so normalizedTime 2.75 becomes 0.75 and 0.5 s remain.
            animState.normalizedTime -= (int)(animState.time / animState.length);
            while (animation.isPlaying)
            {
                yield return null;
            }
            // Loop is restored after the clip has stopped; this does not restart it.
            animState.wrapMode = WrapMode.Loop;
        }
        else
        {
            while (animation.isPlaying)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Returns the length in seconds of a named animation
    /// </summary>
    public float GetAnimClipLength(string animSequence)
    {
        if (animation[animSequence] != null)
            return animation[animSequence].length;
        return 0.0f;
    }
    #endregion Animation methods

    #region Audio methods

    /// <summary>
    /// Resets the sound volume back to its default
    /// </summary>
    public void ResetVolume()
    {
        audio.volume = defaultVolume;
    }

    #region PlayAudio - Play a specified sound or play the default sound for this card
    /// <summary>
    /// Plays audio
    /// </summary>
    public void PlayAudio()
    {
        if (audio.clip != null)
            audio.Play();
    }

    /// <summary>
    /// Plays a audio using a specified AudioClip
    /// </summary>
    public void PlayAudioClip(AudioClip audioClip, bool loopSound = false)
    {
        // Play restarts the clip even if it is already playing. loop is set on every call, so the
        // default false turns looping off.
        if (audio.clip != audioClip)
            audio.clip = audioClip;
        audio.loop = loopSound;
        audio.Play();
    }

    /// <summary>
    /// Play a random sound AudioClip from a list.
    /// </summary>
    public void PlayRandomSound(AudioClip[] sfxArray)
    {
        // Integer Random.Range excludes its upper bound, so the index stays inside the array. An
        // empty array plays nothing.
        if (sfxArray.Length > 0)
            PlayAudioClip(sfxArray[UnityEngine.Random.Range(0, sfxArray.Length)]);
    }

    /// <summary>
    /// Pauses any sound that is playing
    /// </summary>
    public void PauseSound()
    {
        if (audio.isPlaying)
            audio.Pause();
    }

    /// <summary>
    /// Stops any sound that is playing
    /// </summary>
    public void StopSound()
    {
        if (audio.isPlaying)
            audio.Stop();
    }
    #endregion PlayAudio - Play a specified sound or play the default sound for this card

    #region FadeInSound - Fade in our default sound over our default fade time
    /// <summary>
    /// Fades in our default AudioClip
    /// </summary>
    public IEnumerator FadeInSound()
    {
        yield return StartCoroutine(FadeInSound(defaultFadeTime));
    }

    /// <summary>
    /// Fades in a specified AudioClip
    /// </summary>
    public IEnumerator FadeInSound(AudioClip clip)
    {
        // Plays the clip without looping.
        PlayAudioClip(clip);
        yield return StartCoroutine(FadeInSound(defaultFadeTime));
    }

    /// <summary>
    /// Fades in a specified AudioClip over a custom fade time
    /// </summary>
    public IEnumerator FadeInSound(AudioClip clip, float fadeTime, bool loopSound = false)
    {
        PlayAudioClip(clip, loopSound);
        yield return StartCoroutine(FadeInSound(fadeTime));
    }

    /// <summary>
    /// Fades in a specified sound
    /// </summary>
    public IEnumerator FadeInSound(AudioSource audioSource, float fadeTime)
    {
        // ieFadeSound is shared by all sound fades, so starting one stops any other on this prop,
        // even on a different AudioSource. The stopped fade leaves the volume where it was.
        if (ieFadeSound != null)
        {
            StopCoroutine(ieFadeSound);
            ieFadeSound = null;
        }

        ieFadeSound = CoFadeInSound(audioSource, fadeTime);
        yield return StartCoroutine(ieFadeSound);
        ieFadeSound = null;
    }

    /// <summary>
    /// Called by FadeInSound
    /// </summary>
    private IEnumerator CoFadeInSound(AudioSource audioSource, float fadeTime)
    {
        // The target is the source's volume at call time, so a source left at 0 by a fade-out
        // stays silent; set its volume first. This overload does not start playback.
        float destVolume = audioSource.volume;
        float elapsedTime = 0.0f;
        float pctTransition = 0.0f;
        while (pctTransition < 1.0f)
        {
            elapsedTime += DeltaTime;
            pctTransition = elapsedTime / fadeTime;
            audioSource.volume = Mathf.Lerp(0, destVolume, pctTransition);

            yield return null;
        }
    }

    /// <summary>
    /// Fades in our default sound over a custom fade time
    /// </summary>
    public IEnumerator FadeInSound(float fadeTime)
    {
        if (ieFadeSound != null)
        {
            StopCoroutine(ieFadeSound);
            ieFadeSound = null;
        }

        ieFadeSound = CoFadeInSound(fadeTime);
        yield return StartCoroutine(ieFadeSound);
        ieFadeSound = null;
    }

    /// <summary>
    /// Called by FadeInSound
    /// </summary>
    private IEnumerator CoFadeInSound(float fadeTime)
    {
        // Starts the default clip if nothing is playing; PlayAudio does nothing when there is no
        // clip.
        if (!audio.isPlaying)
        {
            PlayAudio();
        }
        // Fades up to defaultVolume, whatever the current volume is.
        float endVolume = defaultVolume;

        float elapsedTime = 0.0f;
        float pctTransition = 0.0f;
        while (pctTransition < 1.0f)
        {
            elapsedTime += DeltaTime;
            pctTransition = elapsedTime / fadeTime;
            audio.volume = Mathf.Lerp(0, endVolume, pctTransition);

            yield return null;
        }
    }
    #endregion FadeInSound - Fade in our default sound over our default fade time

    #region FadeOutSound - Fade out our current sound over either our default fade time or a custom time
    /// <summary>
    /// Fades out our current sound over our default fade time
    /// </summary>
    /// <param name='stopPlayback'>
    /// Set to True to stop the sound from playing once it's faded out.
    /// </param>
    public IEnumerator FadeOutSound(bool stopPlayback = false)
    {
        yield return StartCoroutine(FadeOutSound(audio, defaultFadeTime, stopPlayback));
    }

    /// <summary>
    /// Fades out our current sound over a custom fade time
    /// </summary>
    /// <param name='stopPlayback'>
    /// Set to True to stop the sound from playing once it's faded out.
    /// </param>
    public IEnumerator FadeOutSound(float fadeTime, bool stopPlayback = false)
    {
        yield return StartCoroutine(FadeOutSound(audio, fadeTime, stopPlayback));
    }

    /// <summary>
    /// Fades out the specified sound.
    /// </summary>
    /// <returns>The fade out sound.</returns>
    /// <param name="audioSource">Audio source.</param>
    public IEnumerator FadeOutSound(AudioSource audioSource, float fadeTime, bool stopPlayback = false)
    {
        if (ieFadeSound != null)
        {
            StopCoroutine(ieFadeSound);
            ieFadeSound = null;
        }
        ieFadeSound = CoFadeOutSound(audioSource, fadeTime, stopPlayback);
        yield return StartCoroutine(ieFadeSound);
        ieFadeSound = null;
    }

    private IEnumerator CoFadeOutSound(AudioSource audioSource, float fadeTime, bool stopPlayback = false)
    {
        float startVolume = audioSource.volume;
        float elapsedTime = 0.0f;
        float pctTransition = 0.0f;
        while (pctTransition < 1.0f)
        {
            elapsedTime += DeltaTime;
            pctTransition = elapsedTime / fadeTime;
            audioSource.volume = Mathf.Lerp(startVolume, 0, pctTransition);

            yield return null;
        }

        // Without stopPlayback the sound keeps playing at volume 0 until ResetVolume or a fade-in
        // raises it.
        if (stopPlayback)
            audioSource.Stop();
    }
    #endregion FadeOutSound - Fade out our current sound over either our default fade time or a custom time

    /// <summary>
    /// Wait for sound to finish playing - used for blocking style sound
    /// </summary>
    public IEnumerator WaitForSoundToFinish()
    {
        // A paused AudioSource reports isPlaying as false, so the manager's pause flag keeps the
        // wait going through a global pause. Pausing only this prop with PauseSound ends the wait.
        while (audio.isPlaying || SFXMan.Manager.IsPaused)
        {
            yield return null;
        }
    }

    #endregion audio methods
}
