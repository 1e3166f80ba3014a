/*
 * Runs one underwater room as a chain of coroutines. An intro cutscene sinks the three men, stages
 * the seals and the spell, and turns the men into seals, then hands control to a drag handler
 * hooked into the mask's touch events. While the player drags, a watcher coroutine adds up camera
 * travel. After 1365.5 units it opens a window in which widening the view to 2.5 times normal zoom
 * starts the spell-break ending; at 4096.5 units it closes that window and arms the surfacing
 * ending instead. Both endings strip the spell state, crossfade seal props into silhouettes, send
 * analytics, set state flags and load the same next room.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#endregion

/// <summary>
/// The overrides call their base first, and Start leaves every staged prop disabled, so OnEnter and
/// the intro alone decide what appears.
/// </summary>
public class TheSeals : Room
{
    #region Private

    #region Constants

    private const int maxSegmentsMoved = 2;

    #endregion

    #region SerializeField

    /// <summary>
    /// Inspector switch read only by DebugOptions in test builds: when ticked it marks the intro as
    /// complete, so OnEnter jumps straight to the swimming section.
    /// </summary>
    [SerializeField]
    private bool introComplete;

    [SerializeField]
    private Prop kraken;

    [SerializeField]
    private Actor sealOne;

    [SerializeField]
    private Actor sealTwo;

    [SerializeField]
    private Prop spell;

    /// <summary>
    /// Holder for the three seal props; it is switched on only while those props crossfade with the
    /// men, and switched off once the fade ends.
    /// </summary>
    [SerializeField]
    private GameObject fakeBurlySeals;

    [SerializeField]
    private Prop steadySealProp;

    [SerializeField]
    private Prop braveSealProp;

    [SerializeField]
    private Prop hastySealProp;

    [SerializeField]
    private MaskUnderwater maskUnderwater;

    [SerializeField]
    private Prop waterOverlay;

    [SerializeField]
    private Prop surfaceLines;

    [SerializeField]
    private BoxCollider2D[] swimZones;

    [SerializeField]
    private Bubbles bubbles;

    /// <summary>
    /// Background colours: while swimming, the camera eases from its starting colour toward
    /// midBGColor and then toward surfaceBGColor; darkBGColor is the underwater base.
    /// </summary>
    [SerializeField]
    private Color lightBGColor;

    [SerializeField]
    private Color surfaceBGColor;

    [SerializeField]
    private Color midBGColor;

    [SerializeField]
    private Color darkBGColor;

    [SerializeField]
    private Color deepWaterColor;

    [SerializeField]
    private Color waterOverlayDeeperColor;

    [SerializeField]
    private Color menSilhouetteColor;

    [SerializeField]
    private AudioClip sfxUnderwaterAmbience;

    [SerializeField]
    private AudioClip sfxSpellAmbience;

    [SerializeField]
    private AudioClip sfxExpandedSpellAmbience;

    [SerializeField]
    private AudioClip sfxTransformation;

    [SerializeField]
    private AudioClip sfxSjoormUnderwaterAmbience;

    [SerializeField]
    private AudioClip mxDeepUnderwater;

    [SerializeField]
    private AudioClip mxSealSongAndSwimmingLoop;

    [SerializeField]
    private AudioClip mxSelkieSwimmingLoop;

    [SerializeField]
    private AudioClip mxSpellBreak;

    [SerializeField]
    private AudioClip mxSurfaceTransform;

    [SerializeField]
    private AudioClip mxNight;
    
    [SerializeField]
    private AudioClip mxUnderwater;

    #endregion

    #region Actor

    private Actor steadyBeard;

    private Actor braveBeard;

    private Actor hastyBeard;

    private Actor leftBurlyMan;

    private Actor centerBurlyMan;

    private Actor rightBurlyMan;

    #endregion

    #region bool

    /// <summary>
    /// Set on entry when either ending has been reached before; it selects the shorter SLIR
    /// dialogue in the intro.
    /// </summary>
    private bool hasPreviouslyVisitedSeals;

    /// <summary>
    /// Set by WatchSealSong once the swim loop has taken over; both endings use it to choose which
    /// music channel to fade.
    /// </summary>
    private bool sealSongHasFinished;

    /// <summary>
    /// Latched on the first drag frame in which both the camera and the men move; after that, every
    /// release recentres the formation.
    /// </summary>
    private bool sealsHaveMoved;

    /// <summary>
    /// True only between the two movement thresholds in WatchCameraWhileSwimming; while it holds,
    /// dragging widens the zoom, and reaching CameraWideSize starts the break ending.
    /// </summary>
    private bool spellCanBeBroken;

    /// <summary>
    /// Set once the second threshold is passed; the next qualifying drag frame then starts the
    /// surfacing ending.
    /// </summary>
    private bool willSurface;

    #endregion

    #region float

    /// <summary>
    /// Top and bottom edges of the view in world units, refreshed on each drag frame to steer the
    /// outer men.
    /// </summary>
    private float cameraUpperBound;

    private float cameraLowerBound;

    private float centerX;

    /// <summary>
    /// Random margins of 300 to 400 units, scaled by the camera zoom, that keep the outer men
    /// inside the view edges.
    /// </summary>
    private float lowerPad;

    private float upperPad;

    #endregion

    #region Coroutine

    /// <summary>
    /// Handles kept so these coroutines can later be stopped by reference.
    /// </summary>
    private IEnumerator ieShimmerSurfaceLines;

    private IEnumerator ieWatchCameraWhileSwimming;

    private IEnumerator ieWatchSealSong;

    #endregion

    #region bool[]

    /// <summary>
    /// One flag per brother, indexed like BrothersBeard. A flag is true while that brother is
    /// tilted, so each tilt starts once and is undone once.
    /// </summary>
    private bool[] rotatedBrothersSeal = new bool[3];

    #endregion

    #region Vector2[]

    /// <summary>
    /// Formation offsets around x = 0 that are never changed. The working copy below is rebuilt
    /// from them by adding a centre x, so repeated recentring never accumulates offsets.
    /// </summary>
    private Vector2[] burlySpellCenterDefaultWaypoints;

    /// <summary>
    /// Working formation positions, overwritten before each walk; the break ending also replaces
    /// their y values.
    /// </summary>
    private Vector2[] burlySpellCenterWaypoints;

    #endregion

    #endregion

    #region Private

    #region float

    #region Constants

    /// <summary>
    /// Target tilt in degrees for a swimming brother. RotateBy receives the difference from the
    /// current angle, so the end angle is 15 whatever the start.
    /// </summary>
    private float brothersSealRotationAmount = 15f;

    /// <summary>
    /// Seconds of steady dragging needed to widen the view from normal to CameraWideSize.
    /// </summary>
    private float cameraZoomTime = 4f;

    private float defaultAmbienceVolume = .75f;

    #endregion

    #endregion

    #region Vector2

    #region Constants

    /// <summary>
    /// Camera resting point for the swimming section; the formation defaults are offsets from its
    /// y.
    /// </summary>
    private Vector2 cameraUnderwaterWaypoint = new Vector2(0f, -1024f);

    /// <summary>
    /// Where the men end the intro, in steady, brave, hasty order. OnEnter reuses these points to
    /// place the men when the intro is skipped.
    /// </summary>
    private Vector2[] burlySealTransformationWaypoints = new Vector2[]
    {
        new Vector2(321.5f, -(896f + 274f)),
        new Vector2(0f, -896f),
        new Vector2(-310.5f, -(896f + 164f))
    };
    
    #endregion

    #endregion

    #endregion
    
    #region Private

    #region float

    /// <summary>
    /// Zoom size that breaks the spell, 2.5 times normal: a normal size of 540 gives 1350.
    /// </summary>
    private float CameraWideSize
    {
        get { return camera.NormalZoomSize / 0.4f; }
    }

    /// <summary>
    /// Zoom units per second, chosen so a full widening takes cameraZoomTime: with a normal size of
    /// 540, (1350 - 540) / 4 = 202.5 per second.
    /// </summary>
    private float CameraZoomSpeed
    {
        get { return (CameraWideSize - camera.NormalZoomSize) / cameraZoomTime;}
    }

    #endregion

    #endregion

    #region Methods

    #region Monobehaviour

    /// <summary>
    /// Runs before OnEnter: builds the formations, rolls the padding, caches the brothers and hides
    /// every prop the intro brings in later.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Built here rather than in a field initializer because C# field initializers cannot read
        // the instance field cameraUnderwaterWaypoint.
        burlySpellCenterDefaultWaypoints = new Vector2[]
        {
            new Vector2(-314.5f, cameraUnderwaterWaypoint.y - 145f),
            new Vector2(2.5f, cameraUnderwaterWaypoint.y + 129f),
            new Vector2(325.5f, cameraUnderwaterWaypoint.y - 35f)
        };

        // A separate array with equal values, so edits to the working copy leave the defaults
        // intact.
        burlySpellCenterWaypoints = new Vector2[]
        {
            new Vector2(-314.5f, cameraUnderwaterWaypoint.y - 145f),
            new Vector2(2.5f, cameraUnderwaterWaypoint.y + 129f),
            new Vector2(325.5f, cameraUnderwaterWaypoint.y - 35f)
        };

        // The int overload excludes its upper bound, so each pad is 300 to 400 inclusive.
        upperPad = UnityEngine.Random.Range(300, 401);
        lowerPad = UnityEngine.Random.Range(300, 401);

        steadyBeard = burlyMen.SteadyBeard;
        braveBeard = burlyMen.BraveBeard;
        hastyBeard = burlyMen.HastyBeard;

        burlyMen.SetFootsteps(footsteps);
        burlyMen.KeepFromStacking = false;

        kraken.Disable();
        sealOne.Disable();
        sealTwo.Disable();
        spell.Disable();
        fakeBurlySeals.SetActive(false);

        burlyMask.Hide();
        burlyMask.disableLeftDrag = true;
        burlyMask.moveMenWhenPrimaryAtMax = true;
    }

    /// <summary>
    /// Chooses between the full intro and a direct restore of the swimming state, and starts the
    /// underwater ambience unless the previous room is TheKraken.
    /// </summary>
    protected override void OnEnter()
    {
        base.OnEnter();

        if (burlyEngine.TestBuild)
        {
            DebugOptions();
        }

        // The casts require both keys to be present in VisitedPaths with boolean values.
        if ((bool) stateMan.VisitedPaths["sealsSurface"] ||
            (bool) stateMan.VisitedPaths["sealsSpellBreak"])
        {
            hasPreviouslyVisitedSeals = true;
        }

        if (!(bool) roomState["introComplete"])
        {
            StartCoroutine(Scene_SealsIntro());
        }
        else
        {
            // Intro already played: put the camera, men and audio straight into the state that
            // Scene_SealsIntro ends in, then arm the drag controls.
            camera.SetColor(darkBGColor, false);
            camera.Position2D = cameraUnderwaterWaypoint;

            burlyMen.SetAnimatorBool("InWater", true, false);
            burlyMen.SetAnimatorBool("IsSeal", true, true);

            burlyMen.LocalScale = Vector3.one;

            burlyMen.SetPositions(burlySealTransformationWaypoints, false, false);

            mxMan.Play(sfxSpellAmbience, defaultAmbienceVolume, true, true);
            mxMan.Play(sfxExpandedSpellAmbience, 0f, true, true);
            mxMan.Play(mxSelkieSwimmingLoop, true);

            SpellControlSetup();
        }

        if (stateMan.PreviousRoom != "TheKraken")
        {
            StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, .5f, defaultFadeTime, true));
        }
    }

    protected override void OnExit()
    {
        base.OnExit();

        burlyMask.RemoveDelegates();
    }

    #endregion

    #region Debug
    
    private void DebugOptions()
    {
        // Only a ticked box writes the state; an unticked box leaves whatever roomState already
        // holds.
        if (introComplete)
        {
            roomState["introComplete"] = introComplete;
        }
    }
    
    #endregion
    
    /// <summary>
    /// brokeSpell picks the ending: true for the break path, false for surfacing, so the two
    /// this-cycle flags are always opposite. The previous-path values are read from state before
    /// the break ending writes its own flag.
    /// </summary>
    private void SendAnalyticsEvent(bool brokeSpell = false)
    {
        analyticsEventData = new Dictionary<string, object>
        {
            {"surfacedThisCycle", !brokeSpell},
            {"brokeSpellThisCycle", brokeSpell},
            {"previouslySurfaced", stateMan.GetValue("VisitedPaths", "sealsSurface")},
            {"previouslyBrokeSpell", stateMan.GetValue("VisitedPaths", "sealsSpellBreak")}
        };
        stateMan.AnalyticsEvent("finishedSeals", analyticsEventData);
    }

    private void StartMusic()
    {
    }

    #region Coroutine

    protected override IEnumerator EnterNarrative()
    {
        yield return StartCoroutine(base.EnterNarrative());
    }

    protected override IEnumerator ExitNarrative()
    {
        yield return StartCoroutine(base.ExitNarrative());
    }

    #endregion

    /// <summary>
    /// Eases the group's animator speed from 1 to 0 over numSecs along the EaseOut curve. The intro
    /// runs it for 7 seconds while the men glide for 16.
    /// </summary>
    private IEnumerator RampDownAnimatorSpeed(float numSecs)
    {
        float elapsedTime = 0f;
        while (elapsedTime < numSecs)
        {
            elapsedTime += DeltaTime;
            burlyMen.SetAnimatorSpeedMultiplier(
                Mathf.Lerp(1f, 0f, burlyCurves.EaseOut.Evaluate(elapsedTime / numSecs))
            );
            yield return null;
        }
    }

    #region Spell Control
    
    /// <summary>
    /// Arms the player-controlled swim: hooks SpellControl into the mask's touch events, slows the
    /// men with hasty fastest, fixes their order and starts the movement watcher. It runs once the
    /// men are seals, and it enables input last so no drag arrives before the setup is complete.
    /// </summary>
    private void SpellControlSetup()
    {
        maskUnderwater.Setup();
        camera.ignoreBounds = true;
        burlyMask.additionalTouchEvent = SpellControl;
        burlyMask.snapBurlyMenToWaypoints = true;

        // Net speeds across a whole cycle: ResetMenFromSpellState later divides hasty by 1.5 and
        // brave by 1.25. That leaves hasty at about 0.53, brave at 0.48 and steady at 0.4 of their
        // earlier speed.
        hastyBeard.MoveSpeed *= .8f;
        braveBeard.MoveSpeed *= .6f;
        steadyBeard.MoveSpeed *= .4f;
        burlyMen.SetBurlyOrder(BurlyMen.Order.HastyBraveSteady);

        burlyMask.randomizeBurlyMen = false;

        ieWatchCameraWhileSwimming = WatchCameraWhileSwimming();
        StartCoroutine(ieWatchCameraWhileSwimming);

        inputMan.EnableInput();
    }

    /// <summary>
    /// Runs on each touch event from the mask. During a drag with a moving camera, it spreads the
    /// men vertically, tilts them and widens the zoom. With a still camera, it regroups them and
    /// narrows the zoom. On release, it recentres and eases the zoom back, and on every event it
    /// checks whether the view has reached the break size.
    /// </summary>
    private void SpellControl()
    {
        if (inputMan.InputPhase == TouchPhase.Moved)
        {
            if (camera.IsMoving)
            {
                if (!sealsHaveMoved && burlyMen.IsMoving)
                {
                    sealsHaveMoved = true;
                }

                // Both masks fully open is the same condition under which WatchCameraWhileSwimming
                // counts movement.
                if (burlyMask.MaskLeft.AtMax && burlyMask.MaskRight.NearMax)
                {
                    if (burlyMen.IsMoving)
                    {
                        if (burlyMen.AllMoving)
                        {
                            leftBurlyMan = burlyMen.LeftBurlyMan;
                            centerBurlyMan = burlyMen.CenterBurlyMan;
                            rightBurlyMan = burlyMen.RightBurlyMan;

                            // OrthographicSize is half the view height, so these values are the
                            // visible top and bottom edges.
                            cameraUpperBound = camera.Y + camera.OrthographicSize;
                            cameraLowerBound = camera.Y - camera.OrthographicSize;

                            // Each frame the outer men drift toward the padded edges and the
                            // centre man toward the middle, at a quarter of their move speed; a
                            // MoveSpeed of 400 at 60 frames a second moves about 1.7 units a
                            // frame.
                            if (rightBurlyMan.IsMoving)
                            {
                                rightBurlyMan.NewPositionY =
                                    Mathf.MoveTowards(
                                        rightBurlyMan.NewPositionY, (cameraUpperBound) - (upperPad * camera.ZoomScaleFactor),
                                        0.25f * (rightBurlyMan.MoveSpeed * (DeltaTime)));
                            }

                            if (centerBurlyMan.IsMoving)
                            {
                                centerBurlyMan.NewPositionY =
                                    Mathf.MoveTowards(
                                        centerBurlyMan.NewPositionY, camera.Y,
                                        0.25f * (centerBurlyMan.MoveSpeed * (DeltaTime)));
                            }

                            if (leftBurlyMan.IsMoving)
                            {
                                leftBurlyMan.NewPositionY =
                                    Mathf.MoveTowards(
                                        leftBurlyMan.NewPositionY, (cameraLowerBound) + (lowerPad * camera.ZoomScaleFactor),
                                        0.25f * (leftBurlyMan.MoveSpeed * (DeltaTime)));
                            }
                        }

                        // Tilt each newly moving brother once; the flag stops a fresh rotation
                        // from starting on every frame.
                        for (int i = 0; i < 3; i++)
                        {
                            if (burlyMen.BrothersBeard[i].IsMoving && !rotatedBrothersSeal[i])
                            {
                                rotatedBrothersSeal[i] = true;
                                StartCoroutine(burlyMen.BrothersBeard[i]
                                    .RotateBy(brothersSealRotationAmount - burlyMen.BrothersBeard[i].LocalRotation2D,
                                        1f));
                            }
                        }

                        // Once surfacing is armed, the next qualifying drag frame launches that
                        // ending.
                        if (willSurface)
                        {
                            StartCoroutine(Scene_SurfaceNarrative());
                        }
                    }

                    // Widening first cancels any zoom coroutine so the two do not fight over
                    // orthographicSize, then grows the size at CameraZoomSpeed toward
                    // CameraWideSize.
                    if (spellCanBeBroken)
                    {
                        if (camera.IsZooming)
                        {
                            camera.CancelZoom();
                        }

                        camera.MainCamera.orthographicSize =
                            Mathf.MoveTowards(camera.MainCamera.orthographicSize, CameraWideSize, CameraZoomSpeed * DeltaTime);
                    }
                }
            }
            else if (!camera.IsMoving)
            {
                // With the camera still, a moving group is pulled back to the formation under the
                // current camera x.
                if (burlyMen.IsMoving)
                {
                    MoveMenToScreenCenter(camera.X);
                }

                // Narrows the view at the same rate it widened, so pausing undoes the widening
                // gradually.
                if (!Mathf.Approximately(camera.OrthographicSize, camera.NormalZoomSize))
                {
                    camera.MainCamera.orthographicSize =
                        Mathf.MoveTowards(camera.MainCamera.orthographicSize, camera.NormalZoomSize,
                            CameraZoomSpeed * DeltaTime);
                }
            }
        }
        else if (inputMan.InputPhase == TouchPhase.Ended)
        {
            // Recentre only after the seals have moved once or the right mask has left its start,
            // so a release without any swimming does nothing.
            if (sealsHaveMoved || !burlyMask.MaskRight.AtStart)
            {
                MoveMenToScreenCenter(burlyMask.MaskRight.CenterPoint.x, true);

                StartCoroutine(burlyMask.PanCameraTo(burlyMask.MaskRight.CenterPoint, burlyMen.LeftBurlyMan.MoveTime));
            }

            if (!Mathf.Approximately(camera.OrthographicSize, camera.NormalZoomSize))
            {
                // Match the zoom to a running camera pan; otherwise use the time the shrink takes
                // at CameraZoomSpeed, for example (945 - 540) / 202.5 = 2 seconds.
                if (camera.IsMoving && camera.MoveTime > 0f)
                {
                    StartCoroutine(camera.ZoomTo(camera.NormalZoomSize, camera.MoveTime));
                }
                else
                {
                    StartCoroutine(camera.ZoomTo(camera.NormalZoomSize,
                        (camera.OrthographicSize - camera.NormalZoomSize) / CameraZoomSpeed));
                }
            }
        }

        // Mathf.Approximately needs the size to land on CameraWideSize, which MoveTowards reaches
        // exactly once it is within one step.
        if (spellCanBeBroken && Mathf.Approximately(camera.OrthographicSize, CameraWideSize))
        {
            StartCoroutine(Scene_BreakNarrative());
        }
    }
    
    /// <summary>
    /// Rebuilds the working formation from the defaults shifted by centerX, walks the men there
    /// only if they are not already in place, and untilts any tilted brother. The centerX parameter
    /// hides the field of the same name.
    /// </summary>
    private void MoveMenToScreenCenter(float centerX, bool forceMove = false)
    {
        leftBurlyMan = burlyMen.LeftBurlyMan;
        centerBurlyMan = burlyMen.CenterBurlyMan;
        rightBurlyMan = burlyMen.RightBurlyMan;

        burlySpellCenterWaypoints[0].x = burlySpellCenterDefaultWaypoints[0].x + centerX;
        burlySpellCenterWaypoints[1].x = burlySpellCenterDefaultWaypoints[1].x + centerX;
        burlySpellCenterWaypoints[2].x = burlySpellCenterDefaultWaypoints[2].x + centerX;

        // CancelWalk runs first so the new WalkTo coroutines do not run alongside older ones.
        if (!burlyMen.AtPositions(burlySpellCenterWaypoints))
        {
            burlyMen.CancelWalk();

            StartCoroutine(leftBurlyMan.WalkTo(burlySpellCenterWaypoints[0]));
            StartCoroutine(centerBurlyMan.WalkTo(burlySpellCenterWaypoints[1]));
            StartCoroutine(rightBurlyMan.WalkTo(burlySpellCenterWaypoints[2]));
        }

        for (int i = 0; i < 3; i++)
        {
            if (rotatedBrothersSeal[i])
            {
                rotatedBrothersSeal[i] = false;
                StartCoroutine(burlyMen.BrothersBeard[i]
                    .RotateBy(-burlyMen.BrothersBeard[i].LocalRotation2D, burlyMen.BrothersBeard[i].MoveTime));
            }
        }
    }

    /// <summary>
    /// Undoes part of SpellControlSetup: it partly restores the speeds, sets the surface ordering
    /// and turns random placement back on. Both endings call it once the men have regrouped.
    /// </summary>
    private void ResetMenFromSpellState()
    {
        hastyBeard.MoveSpeed /= 1.5f;
        braveBeard.MoveSpeed /= 1.25f;
        burlyMen.SetBurlyOrder(BurlyMen.Order.SteadyBraveHasty);

        burlyMask.randomizeBurlyMen = true;
    }
    
    private IEnumerator RestoreNormalSpeedMultiplier(Actor actor)
    {
        actor.SetAnimatorSpeedMultiplier(1f);
        yield return null;
    }

    /// <summary>
    /// Hands the seal song over to the swim loop without a gap. It polls the song's channel each
    /// frame until under four frames of audio remain (about 0.067 seconds at 60 frames a second),
    /// schedules the loop for the song's end, waits that long and sets sealSongHasFinished. With no
    /// channel for the song, the loop starts at once.
    /// </summary>
    private IEnumerator WatchSealSong()
    {
        var sealSongChannel = mxMan.GetChannel(mxSealSongAndSwimmingLoop);
        if (sealSongChannel != null)
        {
            float timeRemaining;
            do
            {
                yield return null;
                timeRemaining = mxSealSongAndSwimmingLoop.length - sealSongChannel.time;
            } while (timeRemaining > 4f * DeltaTime);

            // AudioSettings.dspTime is the audio system's own clock, so scheduling against it
            // lines the loop up with the song's end more closely than a start on the next frame
            // would.
            mxMan.PlayScheduled(mxSelkieSwimmingLoop, (float)AudioSettings.dspTime + timeRemaining, true);

            yield return new WaitForSeconds(timeRemaining);
        }
        else
        {
            mxMan.Play(mxSelkieSwimmingLoop, true);
        }

        sealSongHasFinished = true;
        yield return null;
    }

    /// <summary>
    /// Measures swimming as camera travel, counted only while both masks are fully open, and tints
    /// the background with progress. Phase one counts 1365.5 units and then opens the break window.
    /// Phase two continues the same running total up to 4096.5, then closes the window and arms
    /// surfacing.
    /// </summary>
    private IEnumerator WatchCameraWhileSwimming()
    {
        Color cameraStartColor = camera.RendererColor;

        float maxValidMovement = 1365.5f;
        float totalValidMovement = 0f;
        while (totalValidMovement < maxValidMovement)
        {
            if (burlyMask.MaskLeft.AtMax && burlyMask.MaskRight.NearMax)
            {
                // Camera speed times frame time is the distance moved this frame; for example, 300
                // units a second at 60 frames a second adds 5.
                totalValidMovement += camera.MoveSpeed * DeltaTime;
            }

            // t falls from 1 to 0 as the total grows: at 0 the colour is the start colour, at
            // 682.75 it is halfway, and at 1365.5 it is midBGColor.
            camera.SetColor(Color.Lerp(midBGColor, cameraStartColor,
                (maxValidMovement - totalValidMovement) /
                maxValidMovement), false);
            yield return null;
        }

        spellCanBeBroken = true;

        // The total is not reset, so this threshold applies to the cumulative distance: 5462 -
        // 1365.5 = 4096.5, which is 2731 more units of travel.
        maxValidMovement = 5462f - maxValidMovement;
        while (totalValidMovement < maxValidMovement)
        {
            if (burlyMask.MaskLeft.AtMax && burlyMask.MaskRight.NearMax)
            {
                totalValidMovement += camera.MoveSpeed * DeltaTime;
            }

            // At the start of this phase t is 1, giving midBGColor; at the 4096.5 limit it is
            // 1365.5 / 4096.5, about 0.33.
            camera.SetColor(Color.Lerp(surfaceBGColor, midBGColor,
                (maxValidMovement - (totalValidMovement - 1365.5f)) /
                maxValidMovement), false);
            yield return null;
        }

        spellCanBeBroken = false;
        willSurface = true;
    }

    /// <summary>
    /// Pulses the surface lines between half and full opacity, with random fades of 0.35 to 0.65
    /// seconds, for as long as they stay enabled. The surfacing ending also stops it through its
    /// handle.
    /// </summary>
    private IEnumerator ShimmerSurfaceLines()
    {
        while (surfaceLines.Enabled)
        {
            yield return StartCoroutine(surfaceLines.FadeTo(.5f, UnityEngine.Random.Range(0.35f, 0.65f)));
            yield return StartCoroutine(surfaceLines.FadeTo(1f, UnityEngine.Random.Range(0.35f, 0.65f)));
        }
    }

    #endregion
    
    #region Room Narrative

    #region Seals Intro

    /// <summary>
    /// Plays the opening cutscene with input off. The kraken passes, the men are revealed and
    /// panned into view, a seal circles and reacts, and the spell spins with both seals on it. The
    /// men then crossfade into seal props and back into seal-animated actors. The intro ends by
    /// sending the seals away, returning the camera and arming the swim controls; SLIR dialogue is
    /// for revisits and SLIN for first visits.
    /// </summary>
    private IEnumerator Scene_SealsIntro()
    {
        inputMan.DisableInput();

        maskUnderwater.Alpha = 0f;

        // Waypoint sets indexed 0 steady, 1 brave and 2 hasty, as the individual moves below use
        // them.
        var burlyDeepUnderwaterWaypoints = new Vector2[]
        {
            new Vector2(315.5f, -1407f),
            new Vector2(-53.5f, -1473f),
            new Vector2(-315.5f, -1407f)
        };

        var burlyUnderwaterWaypoints = new Vector2[]
        {
            new Vector2(315.5f, -838f),
            new Vector2(-53.5f, -884f),
            new Vector2(-315.5f, -708f)
        };

        var burlySealReactionWaypoints = new Vector2[]
        {
            new Vector2(390.5f, -838f),
            new Vector2(-178.5f, -884f),
            new Vector2(-440.5f, -708f)
        };

        var burlyDespondentSinkingWaypoints = new Vector2[]
        {
            new Vector2(390.5f, -1004f),
            new Vector2(-178.5f, -(890f)),
            new Vector2(-440.5f, -(884f))
        };

        // The men start deep and hidden while the kraken passes; they are shown only after the
        // first line of dialogue.
        burlyMen.SetPositions(burlyDeepUnderwaterWaypoints, false, false);
        steadyBeard.FaceDirection(Actor.Facing.Left);

        StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.1333f, true));
        burlyMen.Hide();
        StartCoroutine(mxMan.FadeIn(mxDeepUnderwater, 2f, true));

        kraken.Enable();
        kraken.PlayAudio();
        StartCoroutine(kraken.MoveTo(new Vector2(uiCamera.Width * 0.5f, -uiCamera.OrthographicSize), 6f, false));
        yield return new WaitForSeconds(1f);

        StartCoroutine(camera.TransitionToColor(Color.Lerp(Color.white, darkBGColor, 0.5f), 6f));
        yield return new WaitForSeconds(2f);

        // Waits for the kraken's sound to fade over whatever time it has left, which decides when
        // the first line begins.
        yield return StartCoroutine(kraken.FadeOutSound(kraken.RemainingTime, false));

        if (hasPreviouslyVisitedSeals)
        {
            yield return StartCoroutine(dxMan.Say("SLIR_0001", false, true));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("SLIN_0001", false, true));
        }

        burlyMen.Show();

        StartCoroutine(camera.PanTo(cameraUnderwaterWaypoint, 6f, burlyCurves.EaseInOut));
        StartCoroutine(camera.TransitionToColor(darkBGColor, camera.MoveTime));
        yield return new WaitForSeconds(1f);

        if (!hasPreviouslyVisitedSeals)
        {
            yield return StartCoroutine(dxMan.Say("SLIN_0002", false, true));
        }

        yield return StartCoroutine(camera.WaitForMoveToFinish());
        yield return new WaitForSeconds(3f);

        sealOne.Enable();
        StartCoroutine(sealOne.WalkTo(new Vector2(2000f, sealOne.Y)));
        yield return new WaitForSeconds(.5f);

        // On a revisit, the men start swimming at double animation speed as soon as the seal
        // passes the camera centre.
        if (hasPreviouslyVisitedSeals)
        {
            StartCoroutine(dxMan.Say("SLIR_0002", false, true));

            while (sealOne.X < camera.X)
            {
                yield return null;
            }

            burlyMen.SetAnimatorSpeedMultiplier(2f);
            StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", true, 0.1333f, false));
        }
        else
        {
            StartCoroutine(dxMan.Say("SLIN_0003", false, true));
        }

        // Steady turns right once the seal's left edge reaches his right edge, so he turns as it
        // passes him.
        while (sealOne.LeftBound.x < steadyBeard.RightBound.x)
        {
            yield return null;
        }
        steadyBeard.FaceDirection(Actor.Facing.Right);

        yield return StartCoroutine(sealOne.WaitForMoveToFinish());

        // Ramps the animation speed back to normal over 2 seconds while the walk flags are cleared
        // one after another.
        if (hasPreviouslyVisitedSeals)
        {
            StartCoroutine(hastyBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 2f, burlyCurves.EaseOut));
            StartCoroutine(braveBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 2f, burlyCurves.EaseOut));
            StartCoroutine(steadyBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 2f, burlyCurves.EaseOut));

            yield return StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", false, 0.1333f, false));
            yield return new WaitForSeconds(1.5f);
        }

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        // Each brother starts at double animation speed and eases back to 1 over the same 3
        // seconds as his rise, staggered by the group pause.
        hastyBeard.SetAnimatorSpeedMultiplier(2f);
        StartCoroutine(hastyBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 3, burlyCurves.EaseOut));
        StartCoroutine(hastyBeard.WalkTo(burlyUnderwaterWaypoints[2], 3f, burlyCurves.EaseOut));

        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

        steadyBeard.FaceDirection(Actor.Facing.Left);
        steadyBeard.SetAnimatorSpeedMultiplier(2f);
        StartCoroutine(steadyBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 3, burlyCurves.EaseOut));
        StartCoroutine(steadyBeard.WalkTo(burlyUnderwaterWaypoints[0], 3f, burlyCurves.EaseOut));

        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

        braveBeard.SetAnimatorSpeedMultiplier(2f);
        StartCoroutine(braveBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 3, burlyCurves.EaseOut));
        StartCoroutine(braveBeard.WalkTo(burlyUnderwaterWaypoints[1], 3f, burlyCurves.EaseOut));

        braveBeard.FaceDirection(Actor.Facing.Right);

        if (hasPreviouslyVisitedSeals)
        {
            StartCoroutine(dxMan.Say("SLIR_0003", false, true));
        }
        else
        {
            StartCoroutine(dxMan.Say("SLIN_0004", false, true));

            // On a first visit, the line is held at its pause until the seal arrives and turns,
            // and then resumed.
            yield return StartCoroutine(dxMan.WaitForPause());

            dxMan.PauseDX();
        }

        sealOne.Y = -850.5f;
        StartCoroutine(sealOne.WalkTo(new Vector2(0, -714.5f), 1f));

        // The seal's approach cuts the rise short: once its left edge is within 100 units of
        // steady's right edge, each brother rests and shifts sideways, steady by 75 units and the
        // other two by 125, to the reaction formation.
        while (sealOne.LeftBound.x > (steadyBeard.RightBound.x + 100f))
        {
            yield return null;
        }

        hastyBeard.Rest();
        StartCoroutine(hastyBeard.MoveTo(burlySealReactionWaypoints[2], 0.5f, burlyCurves.EaseOut, false));


        braveBeard.Rest();
        StartCoroutine(braveBeard.MoveTo(burlySealReactionWaypoints[1], 0.5f, burlyCurves.EaseOut, false));

        yield return new WaitForSeconds(0.5f * burlyMen.PauseBetweenBurlyMen());

        steadyBeard.Rest();
        yield return StartCoroutine(steadyBeard.MoveTo(burlySealReactionWaypoints[0], 0.5f, burlyCurves.EaseOut, false));

        yield return new WaitUntil(() => !sealOne.IsMoving);

        sealOne.SetAnimatorBool("FacingFront", true, true, 0f);
        if (!hasPreviouslyVisitedSeals)
        {
            dxMan.ResumeDX();
        }

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        if (!hasPreviouslyVisitedSeals)
        {
            StartCoroutine(dxMan.Say("SLIN_0005", false, true));
            yield return StartCoroutine(dxMan.WaitForPause());
        }

        yield return StartCoroutine(sealOne.WalkTo(new Vector2(0f, 250f), 1f));

        sealOne.SetAnimatorBool("FacingFront", false, true, 0f);

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        // A 16-second glide to the transformation points. Animation speed ramps to 0 over 7
        // seconds and the overlay darkens, and the 7-second wait below matches those two.
        StartCoroutine(steadyBeard.MoveTo(burlySealTransformationWaypoints[0], 16f, burlyCurves.EaseInOut, false));
        StartCoroutine(braveBeard.MoveTo(burlySealTransformationWaypoints[1], 16f, burlyCurves.EaseInOut, false));
        StartCoroutine(hastyBeard.MoveTo(burlySealTransformationWaypoints[2], 16f, burlyCurves.EaseInOut, false));
        StartCoroutine(RampDownAnimatorSpeed(7f));

        // Kept so the overlay colour can be restored once the spell appears.
        var waterOverlayDefaultColor = waterOverlay.RendererColor;
        StartCoroutine(waterOverlay.TransitionToColor(waterOverlayDeeperColor, 7f));

        if (!hasPreviouslyVisitedSeals)
        {
            StartCoroutine(dxMan.Say("SLIN_0006", false, true));
        }

        yield return new WaitForSeconds(7f);

        StartCoroutine(mxMan.FadeOut(mxDeepUnderwater, 2f, true, true));

        // If a line is still shown, it is force-advanced and faded so the seal song starts on a
        // clear screen; ScriptedAdvance is cleared again after a short wait.
        if (dxMan.DisplayingLine)
        {
            dxMan.ScriptedAdvance = true;
            yield return StartCoroutine(dxMan.FadeDX());
            dxMan.ManualAdvance = true;
            yield return new WaitForSeconds(0.25f);
            dxMan.ScriptedAdvance = false;
        }
        else
        {
            yield return new WaitForSeconds(1f);
        }

        StartCoroutine(mxMan.FadeIn(mxSealSongAndSwimmingLoop, 5f, false));

        // Started alongside the song so the watcher can time the hand-off to the swim loop.
        ieWatchSealSong = WatchSealSong();
        StartCoroutine(ieWatchSealSong);

        yield return new WaitForSeconds(2f);

        spell.Enable();
        // Seal one is placed at 270 degrees and mirrored on y to swim down the left side, while
        // seal two rises on the right; the next step waits only for seal two.
        sealOne.Position = new Vector3(-707f, 227f, 100f);
        sealOne.Rotation2D = 270f;
        sealOne.LocalYScale = -1f;
        StartCoroutine(sealOne.WalkTo(new Vector2(-707f, -937f)));
        sealOne.Flip();

        sealTwo.Enable();
        sealTwo.Position2D = new Vector2(708f, -2275f);
        yield return StartCoroutine(sealTwo.WalkTo(new Vector2(708f, -1111f)));

        sealOne.SetAnimatorBool("Walk", true, true, 0f);
        // Both seals are parented to the spell so its three full turns (1080 degrees over 16
        // seconds) carry them round; LocalZ keeps them in front of it.
        sealOne.SetParent(spell.Transform, true);
        sealOne.LocalZ = -10f;

        sealTwo.SetAnimatorBool("Walk", true, true, 0f);
        sealTwo.SetParent(spell.Transform, true);
        sealTwo.LocalZ = -10f;

        // The spell's original spot is saved because the spell is moved to the origin on layer 5,
        // just above the water overlay; the seals' later positions are corrected by that saved y.
        var originalSpellPosition = spell.Position2D;
        spell.Layer = 5;
        spell.Position2D = Vector2.zero;
        spell.Z = waterOverlay.Z + 15f;
        spell.PlayAudio();
        StartCoroutine(spell.RotateBy(1080f, 16f));
        yield return new WaitForSeconds(2f);

        StartCoroutine(waterOverlay.TransitionToColor(waterOverlayDefaultColor, 2f));

        StartCoroutine(mxMan.FadeIn(sfxSpellAmbience, defaultAmbienceVolume, 2f, true));
        mxMan.Play(sfxExpandedSpellAmbience, 0f, true, true);
        yield return StartCoroutine(spell.FadeIn(2f));

        yield return new WaitForSeconds(5.333f);

        // Seal props appear at the transformation points and fade in while the men and the spell
        // fade out over the same 4 seconds, as the underwater mask fades in.
        steadySealProp.Position2D = burlySealTransformationWaypoints[0];
        braveSealProp.Position2D = burlySealTransformationWaypoints[1];
        hastySealProp.Position2D = burlySealTransformationWaypoints[2];

        float transformTime = 4f;

        PlayAudioClip(sfxTransformation, false);

        fakeBurlySeals.SetActive(true);
        StartCoroutine(spell.FadeOut(transformTime));
        StartCoroutine(maskUnderwater.FadeIn(transformTime));
        StartCoroutine(steadyBeard.FadeOut(transformTime));
        StartCoroutine(steadySealProp.FadeIn(transformTime));
        StartCoroutine(braveBeard.FadeOut(transformTime));
        StartCoroutine(braveSealProp.FadeIn(transformTime));
        StartCoroutine(hastyBeard.FadeOut(transformTime));
        yield return StartCoroutine(hastySealProp.FadeIn(transformTime));

        // Swaps back to the real actors, now animated as seals, at full alpha in the same spots,
        // and hides the props; this waits until after the crossfade so the switch cannot be seen.
        burlyMen.SetAnimatorSpeedMultiplier(1f);
        burlyMen.SetAnimatorBool("IsSeal", true, true);
        burlyMen.Alpha = 1f;
        burlyMen.LocalScale = Vector3.one;
        burlyMen.SetPositions(burlySealTransformationWaypoints, false, false);
        fakeBurlySeals.SetActive(false);

        // Waits for the 16-second spin to end before detaching the seals.
        yield return new WaitUntil(() => !spell.IsRotating);

        Vector2 sealOneFinalPosition;
        Vector2 sealTwoFinalPosition;

        // Whichever seal ended on the left goes to the lower-left point. The targets subtract the
        // spell's saved y, which is added back after the walk: with a saved y of -1000, the left
        // seal walks to y -252.5 and then sits at -1252.5.
        if (sealOne.X < sealTwo.X)
        {
            sealOneFinalPosition = new Vector2(-(1008.5f), -(1252.50f) - originalSpellPosition.y);
            sealTwoFinalPosition = new Vector2(1008.5f, -(840.50f) - originalSpellPosition.y);
        }
        else
        {
            sealOneFinalPosition = new Vector2(1008.5f, -(840.50f) - originalSpellPosition.y);
            sealTwoFinalPosition = new Vector2(-(1008.5f), -(1252.50f) - originalSpellPosition.y);
        }

        sealOne.ResetParent(true);
        sealOne.Rotation2D = 0f;
        sealOne.LocalScale = Vector3.one;
        StartCoroutine(sealOne.WalkTo(sealOneFinalPosition));

        sealTwo.ResetParent(true);
        sealTwo.Rotation2D = 0f;
        sealTwo.LocalScale = Vector3.one;
        StartCoroutine(sealTwo.WalkTo(sealTwoFinalPosition));

        yield return new WaitUntil(() => !sealOne.IsMoving && !sealTwo.IsMoving);

        // Each seal turns to face the other.
        if (sealOneFinalPosition.x < sealTwoFinalPosition.x)
        {
            sealOne.FaceDirection(Actor.Facing.Right);
            sealTwo.FaceDirection(Actor.Facing.Left);
        }
        else
        {
            sealOne.FaceDirection(Actor.Facing.Left);
            sealTwo.FaceDirection(Actor.Facing.Right);
        }

        sealOne.Layer = 0;
        sealOne.Y += originalSpellPosition.y;

        sealTwo.Layer = 0;
        sealTwo.Y += originalSpellPosition.y;

        // The camera drops 250 units while the mask's own camera moves down and its spell moves up
        // by the same amount over camera.MoveTime.
        StartCoroutine(camera.PanTo(new Vector2(cameraUnderwaterWaypoint.x, cameraUnderwaterWaypoint.y - 250f)));
        StartCoroutine(maskUnderwater.Camera.MoveTo(new Vector2(maskUnderwater.Camera.X, maskUnderwater.Camera.Y - 250f), camera.MoveTime, false));
        yield return StartCoroutine(maskUnderwater.Spell.MoveTo(new Vector2(maskUnderwater.Spell.X, maskUnderwater.Spell.Y + 250f), camera.MoveTime, false));

        if (hasPreviouslyVisitedSeals)
        {
            yield return StartCoroutine(dxMan.Say("SLIR_0004", true, true));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("SLIN_0007", false, true));
            yield return StartCoroutine(dxMan.Say("SLIN_0008", true, true));
        }

        // Dive targets: the seal on the left heads for the left waypoint with a -90 degree turn,
        // and the seal on the right for the right waypoint with a +90 degree turn.
        var leftSealDiveWaypoint = new Vector2(-800f, -2912f);
        var rightSealDiveWaypoint = new Vector2(800f, -2500f);

        sealOne.SetAnimatorBool("Dive", true, false, 0f);
        sealTwo.SetAnimatorBool("Dive", true, false, 0f);
        if (sealOneFinalPosition.x < sealTwoFinalPosition.x)
        {
            StartCoroutine(sealOne.WalkTo(leftSealDiveWaypoint));
            StartCoroutine(sealOne.RotateBy(-90f, .333f));

            StartCoroutine(sealTwo.WalkTo(rightSealDiveWaypoint));
            StartCoroutine(sealTwo.RotateBy(90f, .333f));
        }
        else
        {
            StartCoroutine(sealTwo.WalkTo(leftSealDiveWaypoint));
            StartCoroutine(sealTwo.RotateBy(-90f, .333f));

            StartCoroutine(sealOne.WalkTo(rightSealDiveWaypoint));
            StartCoroutine(sealOne.RotateBy(90f, .333f));
        }
        // The dive flag is cleared once the quick turns end, and the seals are disabled only after
        // both walks have finished.
        yield return new WaitUntil(() => !sealOne.IsRotating && !sealTwo.IsRotating);

        sealOne.SetAnimatorBool("Dive", false, false, 0f);
        sealTwo.SetAnimatorBool("Dive", false, false, 0f);
        yield return new WaitUntil(() => !sealOne.IsMoving && !sealTwo.IsMoving);

        sealOne.Disable();
        sealTwo.Disable();
        spell.Disable();

        // Returns the camera and mask layers to rest before handing control to the player.
        StartCoroutine(camera.PanTo(cameraUnderwaterWaypoint));
        StartCoroutine(maskUnderwater.Camera.MoveTo(Vector2.zero, camera.MoveTime, false));
        yield return StartCoroutine(maskUnderwater.Spell.MoveTo(Vector2.zero, camera.MoveTime, false));

        // Stored in roomState so that OnEnter rebuilds this end state instead of replaying the
        // intro.
        roomState["introComplete"] = true;
        SpellControlSetup();
    }

    #endregion

    #region Surface Narrative

    /// <summary>
    /// Surfacing ending, started from SpellControl once enough distance has been swum. It regroups
    /// the men, zooms back, and removes the spell music and visuals. It then crossfades the seals
    /// into rising silhouettes with the camera following to y 0 and fades in the overlay. Finally
    /// it shifts everything so the camera sits at x 0 and loads the next room.
    /// </summary>
    private IEnumerator Scene_SurfaceNarrative()
    {
        inputMan.DisableInput();

        burlyMask.SetToMax();

        camera.Pan(Vector2.right);

        yield return new WaitForSeconds(2f);

        burlyMen.CancelWalk();

        // Stored in the field; the formation is centred under the right mask's centre.
        centerX = (burlyMask.MaskRight.CenterPoint.x);

        burlySpellCenterWaypoints[0].x = burlySpellCenterDefaultWaypoints[0].x + centerX;
        burlySpellCenterWaypoints[1].x = burlySpellCenterDefaultWaypoints[1].x + centerX;
        burlySpellCenterWaypoints[2].x = burlySpellCenterDefaultWaypoints[2].x + centerX;

        // move into formation
        StartCoroutine(burlyMen.LeftBurlyMan.WalkTo(burlySpellCenterWaypoints[0]));
        StartCoroutine(burlyMen.CenterBurlyMan.WalkTo(burlySpellCenterWaypoints[1]));
        StartCoroutine(burlyMen.RightBurlyMan.WalkTo(burlySpellCenterWaypoints[2]));

        StartCoroutine(steadyBeard.RotateBy(-steadyBeard.LocalRotation2D, steadyBeard.MoveTime));
        StartCoroutine(braveBeard.RotateBy(-braveBeard.LocalRotation2D, braveBeard.MoveTime));
        StartCoroutine(hastyBeard.RotateBy(-hastyBeard.LocalRotation2D, hastyBeard.MoveTime));

        StartCoroutine(burlyMask.PanCameraTo(burlyMask.MaskRight.CenterPoint, burlyMen.LeftBurlyMan.MoveTime));

        // pull back the camera
        yield return StartCoroutine(camera.ZoomTo(camera.NormalZoomSize, camera.MoveTime));

        ResetMenFromSpellState();

        // If the watcher is still waiting, the seal song is still the playing track, so the
        // watcher is stopped before it can schedule the loop and the song is faded out. Otherwise
        // the loop has taken over, so the song's channel is cleared and the loop is faded out.
        if (ieWatchSealSong != null && !sealSongHasFinished)
        {
            StopCoroutine(ieWatchSealSong);
            ieWatchSealSong = null;
            StartCoroutine(mxMan.FadeOut(mxSealSongAndSwimmingLoop, 3f, true, true));
        }
        else
        {
            mxMan.EmptyChannel(mxSealSongAndSwimmingLoop);
            StartCoroutine(mxMan.FadeOut(mxSelkieSwimmingLoop, 3f, true, true));
        }

        StartCoroutine(mxMan.FadeOut(sfxSpellAmbience, 3f, true, true));
        StartCoroutine(mxMan.FadeOut(sfxExpandedSpellAmbience, 3f, true, true));
        StartCoroutine(maskUnderwater.Spell.FadeOut(3f));

        mxMan.Play(mxSurfaceTransform, false);

        surfaceLines.Enable();
        surfaceLines.X = camera.X;
        ieShimmerSurfaceLines = ShimmerSurfaceLines();
        StartCoroutine(ieShimmerSurfaceLines);

        // Seal props take the men's spots at full alpha, while the men become invisible, smaller
        // silhouettes in the same spots; the fades below swap the two.
        fakeBurlySeals.SetActive(true);
        steadySealProp.Alpha = 1f;
        braveSealProp.Alpha = 1f;
        hastySealProp.Alpha = 1f;
        steadySealProp.Position2D = steadyBeard.Position2D;
        braveSealProp.Position2D = braveBeard.Position2D;
        hastySealProp.Position2D = hastyBeard.Position2D;

        burlyMen.SetColor(menSilhouetteColor);
        burlyMen.Alpha = 0f;
        burlyMen.SetAnimatorBool("IsSeal", false, true);
        burlyMen.SetAnimatorBool("IsSilhouette", true, true);
        burlyMen.LocalUniformScale2D = 0.6f;

        steadyBeard.Position2D = steadySealProp.Position2D;
        braveBeard.Position2D = braveSealProp.Position2D;
        braveBeard.FaceDirection(Actor.Facing.Left);
        hastyBeard.Position2D = hastySealProp.Position2D;

        // Men, props and camera all rise on one curve for 8 seconds: the men and props by 1024
        // units, the camera to y 0.
        float swimTime = 8f;
        float deltaY = 1024f;

        var animCurve = burlyCurves.EaseInOut;
        StartCoroutine(steadyBeard.MoveTo(
            new Vector2(steadyBeard.X, steadyBeard.Y + deltaY),
            swimTime, animCurve, false));
        StartCoroutine(braveBeard.MoveTo(
            new Vector2(braveBeard.X, braveBeard.Y + deltaY),
            swimTime, animCurve, false));
        StartCoroutine(hastyBeard.MoveTo(
            new Vector2(hastyBeard.X, hastyBeard.Y + deltaY),
            swimTime, animCurve, false));
        StartCoroutine(steadySealProp.MoveTo(
            new Vector2(steadySealProp.X, steadySealProp.Y + deltaY),
            swimTime, animCurve, false));
        StartCoroutine(braveSealProp.MoveTo(
            new Vector2(braveSealProp.X, braveSealProp.Y + deltaY),
            swimTime, animCurve, false));
        StartCoroutine(hastySealProp.MoveTo(
            new Vector2(hastySealProp.X, hastySealProp.Y + deltaY),
            swimTime, animCurve, false));
        StartCoroutine(camera.PanTo(new Vector2(camera.X, 0f), swimTime, animCurve));

        yield return new WaitForSeconds(1f);

        // The crossfade starts 1 second in and lasts 4, so it ends 3 seconds before the rise does.
        float transformTime = swimTime - 4f;

        PlayAudioClip(sfxTransformation, false);
        StartCoroutine(steadyBeard.FadeIn(transformTime, animCurve));
        StartCoroutine(steadySealProp.FadeOut(transformTime, animCurve));
        StartCoroutine(braveBeard.FadeIn(transformTime, animCurve));
        StartCoroutine(braveSealProp.FadeOut(transformTime, animCurve));
        StartCoroutine(hastyBeard.FadeIn(transformTime, animCurve));
        StartCoroutine(hastySealProp.FadeOut(transformTime, animCurve));

        // After the spell has faded, the water overlay moves to layer 0 at the camera position,
        // one z unit past the surface lines.
        yield return new WaitUntil(() => !maskUnderwater.Spell.IsFading);
        waterOverlay.Layer = 0;
        waterOverlay.Position2D = camera.Position2D;
        waterOverlay.Z = surfaceLines.Z + 1;

        yield return new WaitUntil(() => !hastySealProp.IsFading);
        fakeBurlySeals.SetActive(false);

        yield return new WaitForSeconds(1f);

        // The overlay colour starts fully transparent; the same colour at alpha 0.5 becomes the
        // water overlay's target.
        var tempColor = maskColor;
        tempColor.a = 0f;

        dxOverlay.SetColor(tempColor, false);
        dxOverlay.X = camera.X;

        tempColor.a = 0.5f;
        
        // The shimmer loop is stopped by its handle before the lines fade, so it cannot fade them
        // back up.
        StopCoroutine(ieShimmerSurfaceLines);
        StartCoroutine(surfaceLines.FadeOut(1.25f));
        StartCoroutine(waterOverlay.TransitionToColor(tempColor, 2f));
        StartCoroutine(mxMan.FadeOut(sfxUnderwaterAmbience, 2f, true, true));
        StartCoroutine(bubbles.FadeOut(2f));
        yield return StartCoroutine(dxOverlay.FadeIn(2f));

        yield return new WaitForSeconds(2f);

        // Shifts the men, camera and overlays left by the camera's x so the layout is kept around
        // x 0: a man at 2700 under a camera at 3000 ends at -300.
        burlyMen.LeftBurlyMan.X -= camera.X;
        burlyMen.CenterBurlyMan.X -= camera.X;
        burlyMen.RightBurlyMan.X -= camera.X;

        camera.X = 0f;
        dxOverlay.X = 0f;
        waterOverlay.X = 0f;

        burlyMen.PartialReset = true;
        
        mxMan.EmptyChannel(mxSurfaceTransform);
        
        // Analytics reads the previous-path values before the room flags are written.
        SendAnalyticsEvent(false);

        stateMan.VisitedScenes["TheSeals"] = true;
        stateMan.SetValue("SjoormEncounter", "aboveRock", true);
        yield return StartCoroutine(LoadRoom("Sjoorm Encounter"));
    }

    #endregion

    #region Spell Break Narrative

    /// <summary>
    /// Spell-break ending, started from SpellControl when the view reaches CameraWideSize while the
    /// window is open. It stops the bubbles, draws the men into a fixed formation around the right
    /// mask's centre, and fades the spell sounds and visuals over the left man's walk time. It
    /// zooms to about 1.5 times normal, swaps the seals for silhouettes, plays the break lines,
    /// sends the men upward and loads the next room.
    /// </summary>
    private IEnumerator Scene_BreakNarrative()
    {
        inputMan.DisableInput();
        
        bubbles.StopRising();
        burlyMen.CancelWalk();
        var centerPoint = (Vector2)burlyMask.MaskRight.CenterPoint;

        // Fixed offsets from the right mask's centre replace both x and y of the working
        // formation; the walk times of 4, 3.5 and 3 seconds stagger the arrivals.
        burlySpellCenterWaypoints[0].x = centerPoint.x - 468.94f;
        burlySpellCenterWaypoints[1].x = centerPoint.x - 71.97f;
        burlySpellCenterWaypoints[2].x = centerPoint.x + 465.91f;

        burlySpellCenterWaypoints[0].y = centerPoint.y + 372.73f;
        burlySpellCenterWaypoints[1].y = centerPoint.y + 9.1f;
        burlySpellCenterWaypoints[2].y = centerPoint.y + 595.45f;

        // move into formation
        StartCoroutine(burlyMen.LeftBurlyMan.WalkTo(burlySpellCenterWaypoints[0], 4f));
        StartCoroutine(burlyMen.CenterBurlyMan.WalkTo(burlySpellCenterWaypoints[1], 3.5f));
        StartCoroutine(burlyMen.RightBurlyMan.WalkTo(burlySpellCenterWaypoints[2], 3f));

        StartCoroutine(steadyBeard.RotateBy(-steadyBeard.LocalRotation2D, steadyBeard.MoveTime));
        StartCoroutine(braveBeard.RotateBy(-braveBeard.LocalRotation2D, braveBeard.MoveTime));
        StartCoroutine(hastyBeard.RotateBy(-hastyBeard.LocalRotation2D, hastyBeard.MoveTime));

        // Read after the walks start, so it holds the left man's current walk time, which sets
        // every fade below.
        var leftBurlyManMoveTime = burlyMen.LeftBurlyMan.MoveTime;

        burlyMask.SetToMax();

        StartCoroutine(mxMan.FadeOut(sfxSpellAmbience, leftBurlyManMoveTime, true, true));
        StartCoroutine(mxMan.FadeOut(sfxExpandedSpellAmbience, leftBurlyManMoveTime, true, true));
        StartCoroutine(maskUnderwater.BreakSpell(leftBurlyManMoveTime, burlyCurves.EaseIn));
        StartCoroutine(mxMan.FadeOut(sfxUnderwaterAmbience, leftBurlyManMoveTime, true, true));
        StartCoroutine(mxMan.FadeIn(sfxSjoormUnderwaterAmbience, .4f, leftBurlyManMoveTime, true));

        if (ieWatchSealSong != null && !sealSongHasFinished)
        {
            StopCoroutine(ieWatchSealSong);
            ieWatchSealSong = null;
            StartCoroutine(mxMan.FadeOut(mxSealSongAndSwimmingLoop, 3f, true, true));
        }
        else
        {
            mxMan.EmptyChannel(mxSealSongAndSwimmingLoop);
            StartCoroutine(mxMan.FadeOut(mxSelkieSwimmingLoop, 3f, true, true));
        }

        // normal / 0.66 is about 1.52 times normal; a normal size of 540 gives about 818.
        StartCoroutine(camera.PanAndZoomTo(centerPoint, camera.NormalZoomSize / 0.66f, leftBurlyManMoveTime));

        // The swap waits until both the formation and the camera have settled.
        yield return new WaitUntil(() => !burlyMen.IsMoving && !camera.IsMoving);

        ResetMenFromSpellState();

        mxMan.Play(mxSpellBreak, false);

        fakeBurlySeals.SetActive(true);
        steadySealProp.Alpha = 1f;
        braveSealProp.Alpha = 1f;
        hastySealProp.Alpha = 1f;
        steadySealProp.Position2D = steadyBeard.Position2D;
        braveSealProp.Position2D = braveBeard.Position2D;
        hastySealProp.Position2D = hastyBeard.Position2D;

        burlyMen.Alpha = 0f;
        burlyMen.SetAnimatorBool("IsSeal", false, false);
        burlyMen.SetAnimatorBool("IsSilhouette", true, true);
        burlyMen.SetColor(maskColor);
        burlyMen.LocalUniformScale2D = 0.6f;

        steadyBeard.Position2D = steadySealProp.Position2D;
        braveBeard.Position2D = braveSealProp.Position2D;
        hastyBeard.Position2D = hastySealProp.Position2D;

        burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left);

        StartCoroutine(steadyBeard.FadeIn(2f));
        StartCoroutine(steadySealProp.FadeOut(2f));
        StartCoroutine(braveBeard.FadeIn(2f));
        StartCoroutine(braveSealProp.FadeOut(2f));
        StartCoroutine(hastyBeard.FadeIn(2f));
        StartCoroutine(hastySealProp.FadeOut(2f));

        // Repeat runs play BRKR lines and first runs play BRNA lines; the flag is written only at
        // the end of this method, so here it reflects earlier runs.
        if ((bool) stateMan.VisitedPaths["sealsSpellBreak"])
        {
            StartCoroutine(dxMan.Say("BRKR_0001", true, true));
        }
        else
        {
            StartCoroutine(dxMan.Say("BRNA_0001", false, true));
        }

        yield return new WaitUntil(() => !hastyBeard.IsFading);
        fakeBurlySeals.SetActive(false);

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", true, 0.1333f, true));
        // The men rise 1750 units over 4.5 seconds while the background turns to midBGColor.
        StartCoroutine(steadyBeard.MoveTo(new Vector2(steadyBeard.X, steadyBeard.Y + 1750f), 4.5f, burlyCurves.EaseIn, false));
        StartCoroutine(braveBeard.MoveTo(new Vector2(braveBeard.X, braveBeard.Y + 1750f), 4.5f, burlyCurves.EaseIn, false));
        StartCoroutine(hastyBeard.MoveTo(new Vector2(hastyBeard.X, hastyBeard.Y + 1750f), 4.5f, burlyCurves.EaseIn, false));

        yield return new WaitForSeconds(2.5f);

        if (!(bool) stateMan.VisitedPaths["sealsSpellBreak"])
        {
            StartCoroutine(dxMan.Say("BRNA_0002", true, true));
        }

        StartCoroutine(camera.TransitionToColor(midBGColor, 2f, burlyCurves.EaseIn));

        yield return new WaitUntil(() => !burlyMen.IsMoving);

        burlyMen.SetAnimatorBool("Walk", false, false);
        // Resets the group to its default speed, replacing the speeds that ResetMenFromSpellState
        // left.
        burlyMen.MoveSpeed = burlyMen.DefaultMoveSpeed;

        // Waits for the break music and the colour change to finish before clearing that music
        // channel.
        yield return new WaitUntil(() => !mxMan.IsPlayingClip(mxSpellBreak) && !camera.IsTransitioningColor);
        mxMan.EmptyChannel(mxSpellBreak);

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        mxMan.Play(mxUnderwater, true);

        // Sent before the path flag is set, so previouslyBrokeSpell is false on a first break.
        SendAnalyticsEvent(true);

        stateMan.VisitedPaths["sealsSpellBreak"] = true;
        stateMan.VisitedScenes["TheSeals"] = true;
        stateMan.SetValue("SjoormEncounter", "belowSeals", true);
        yield return StartCoroutine(LoadRoom("Sjoorm Encounter"));
    }

    #endregion

    #endregion

    #endregion
}
