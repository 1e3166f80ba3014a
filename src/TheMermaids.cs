/*
 * Runs the storm encounter as a Room subclass, where a two-half shield moved by touch decides
 * which mermaids rise or dive and which of two endings plays. Start caches actors and registers
 * MermaidPositionUpdate with the camera. OnEnter either plays Scene_StormIntro, which ends by
 * starting ShieldControl, or rebuilds the post-intro state from roomState and starts ShieldControl
 * directly. ShieldControl polls input each frame until endConditionReached is set, moving the
 * shield and calling SwimInOutMermaids. It hands off to Scene_SinkingEscape on collapse or to
 * Scene_MermaidDive past mermaids[4], and both endings report analytics, write VisitedPaths and
 * load "Sjoorm Encounter".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Members such as camera, burlyMask, inputMan, mxMan, dxMan and stateMan come from Room. The
/// SerializeField references below are scene objects and clips assigned in the Unity Inspector.
/// </summary>
public class TheMermaids : Room
{

    /// <summary>
    /// Only read by DebugOptions in a test build. When ticked, it marks the intro as complete in
    /// roomState, so OnEnter skips Scene_StormIntro.
    /// </summary>
    [SerializeField]
    private bool introComplete;

    /// <summary>
    /// Main sea shown during play. EnterNarrative fades it out and narrativeWater in, and
    /// ExitNarrative does the reverse.
    /// </summary>
    [SerializeField]
    private SeaWater water;

    /// <summary>
    /// Sea used while narration is on screen. OnEnter starts it at zero alpha, and it takes the
    /// lightning colors when a flash runs with sinkNarrative true.
    /// </summary>
    [SerializeField]
    private SeaWater narrativeWater;

    [SerializeField]
    private Prop depthGradient;

    [SerializeField]
    private Boat boat;

    /// <summary>
    /// The code indexes up to mermaids[5], so the array needs at least six entries. mermaids[4].X
    /// is both the point that triggers the dive ending and the boat's final destination.
    /// </summary>
    [SerializeField]
    private Mermaid[] mermaids;

    [SerializeField]
    private Shield shield;

    [SerializeField]
    private RainStorm storm;

    [SerializeField]
    private Prop stormClouds;

    [SerializeField]
    private GameObject fog;

    [SerializeField]
    private Prop underwaterOverlay;

    [SerializeField]
    private Color sunsetSkyColor;

    [SerializeField]
    private Color stormCloudsColor;

    [SerializeField]
    private Color stormySkyColor;

    [SerializeField]
    private Color stormyWaterColor;

    [SerializeField]
    private Color stormyMaskColor;

    /// <summary>
    /// The lightning colors form two palettes that LightningFlash alternates between. The
    /// lightningSink values are used only when the flash runs over the sinking narrative.
    /// </summary>
    [SerializeField]
    private Color lightningSkyWaterColor;

    [SerializeField]
    private Color lightningTwoCloudsColor;

    [SerializeField]
    private Color lightningTwoSkyColor;

    [SerializeField]
    private Color lightningTwoWaterColor;

    [SerializeField]
    private Color lightningSinkWaterColor;

    [SerializeField]
    private Color lightningSinkBoatColor;

    [SerializeField]
    private AudioClip sfxOpenSeaAmbience;

    /// <summary>
    /// One clip from this array is handed to PlayRandomSound at the start of each LightningFlash.
    /// </summary>
    [SerializeField]
    private AudioClip[] sfxLightning;

    [SerializeField]
    private AudioClip sfxLargeSplash;

    [SerializeField]
    private AudioClip sfxOpenSeaNightBarrelAmbience;

    [SerializeField]
    private AudioClip sfxOpenSeaSjoormAmbience;

    [SerializeField]
    private AudioClip sfxUnderwaterAmbience;

    [SerializeField]
    private AudioClip mxStormcloudsForm;

    [SerializeField]
    private AudioClip mxStormcloudsNarrative;

    /// <summary>
    /// Started by a crossfade at the end of the intro. WatchMermaidRevealMusic then schedules
    /// mxMermaidsLoop to begin where this clip ends.
    /// </summary>
    [SerializeField]
    private AudioClip mxMermaidsRevealAndLoop;

    [SerializeField]
    private AudioClip mxMermaidsLoop;

    [SerializeField]
    private AudioClip mxBoatSinking;

    /// <summary>
    /// Uses the same handoff as the reveal music: WatchWomenfolkInWaterMusic schedules
    /// mxWomenfolkSustain to follow this clip.
    /// </summary>
    [SerializeField]
    private AudioClip mxWomenfolkInWaterAndSustain;

    [SerializeField]
    private AudioClip mxWomenfolkSustain;

    [SerializeField]
    private AudioClip mxDive;

    [SerializeField]
    private AudioClip mxNight;

    [SerializeField]
    private AudioClip mxUnderwater;


    /// <summary>
    /// Cached from burlyMen in Start. Of the three, only hastyBeard is animated, during the dive
    /// ending.
    /// </summary>
    private Actor steadyBeard;
    private Actor braveBeard;
    private Actor hastyBeard;

    /// <summary>
    /// Loop flag for ShieldControl. It is set when the shield collapses or once Scene_MermaidDive
    /// has settled the shield, and the control loop exits at its next check.
    /// </summary>
    private bool endConditionReached;
    /// <summary>
    /// True when either ending was reached on an earlier run. It selects the repeat-visit lines in
    /// the intro.
    /// </summary>
    private bool hasPreviouslyVisitedMermaids;

    /// <summary>
    /// Set by the watcher coroutines once their loop clip has taken over. The endings read these
    /// flags to choose between fading the one-shot clip and emptying it to fade the loop.
    /// </summary>
    private bool mermaidRevealMusicFinished;
    private bool womenfolkInWaterMusicFinished;
    /// <summary>
    /// Captured in Start so that TransitionToStormDefaultColors can return the clouds to their
    /// authored color after a flash.
    /// </summary>
    private Color stormCloudsDefaultColor;
    /// <summary>
    /// Start adds mermaids[0].Width to this gap. For example, with a width of 100 the spacing
    /// becomes 380 and its half 190.
    /// </summary>
    private float distanceBetweenMermaids = 280.0F;
    private float halfDistanceBetweenMermaids;
    private float mermaidRisenY = -537.0F;

    private float mermaidRisenHighY = -487.0F;

    private Vector2[] mermaidRisenWaypoints =
    {
        new Vector2(-364.5F, -487.0F),
        new Vector2(0.0F, -537.0F),
        new Vector2(365.5F, -537.0F),
        new Vector2(730.5F, -537.0F),
        new Vector2(1095.5F, -537.0F),
        new Vector2(1460.5F, -487.0F)
    };

    /// <summary>
    /// Scratch vectors reused each frame by SwimInOutMermaids. Only x is written, from the shield
    /// bounds, before conversion to world space.
    /// </summary>
    private Vector2 shieldRightHalfUIPoint = Vector2.zero;
    private Vector2 shieldLeftHalfUIPoint = Vector2.zero;
    private float shieldRightHalfX;
    private float shieldLeftHalfX;

    /// <summary>
    /// Kept so that an ending can StopCoroutine a watcher that is still waiting on its clip.
    /// </summary>
    IEnumerator ieWatchMermaidRevealMusic;
    IEnumerator ieWatchWomenfolkInWaterMusic;

    private int lastMermaidIndex;
    private int lastRisenMermaidIndex;





    protected override void Start()
    {
        base.Start();

        // The spacing derived here reads mermaids[0], so the array must not be empty when Start
        // runs.
        distanceBetweenMermaids += mermaids[0].Width;
        halfDistanceBetweenMermaids = distanceBetweenMermaids * 0.5F;
        lastMermaidIndex = mermaids.Length - 1;

        // The camera pans at half speed and the boat copies that speed, so the two travel
        // together.
        camera.MoveSpeed *= 0.5F;

        boat.MoveSpeed = camera.MoveSpeed;
        boat.Water.Alpha = 0.0F;
        stormCloudsDefaultColor = stormClouds.RendererColor;

        // The overlay starts in the stormy mask color. The sinking ending's lightning changes it
        // and then transitions it back to this color.
        dxOverlay.SetColor(stormyMaskColor, true);

        steadyBeard = burlyMen.SteadyBeard;
        braveBeard = burlyMen.BraveBeard;
        hastyBeard = burlyMen.HastyBeard;
        burlyMen.Hide();

        // Called once so that sunk mermaids start at DiveY, then on each camera update so they
        // follow changes in the UI camera size. OnExit unregisters it.
        MermaidPositionUpdate();
        camera.UpdateEvents.Add(MermaidPositionUpdate);

        // The mask drives neither the sailors nor the camera here. ShieldControl reads its
        // CapturedTouch, TouchedMask and DragDistance to move the shield instead.
        burlyMask.controllingBurlyMen = false;
        burlyMask.controllingCamera = false;
        burlyMask.processTouchButDisableDrag = true;
    }


    protected override void OnEnter()
    {
        base.OnEnter();

        // In a test build the Inspector flag can force the post-intro state before roomState is
        // read below.
        if (burlyEngine.TestBuild)
        {
            DebugOptions();
        }

        // Both entries are unboxed with (bool) casts, so both keys must hold bool values.
        if ((bool)stateMan.VisitedPaths["mermaidsDive"] || (bool)stateMan.VisitedPaths["mermaidsBoatSink"])
        {
            hasPreviouslyVisitedMermaids = true;
        }

        narrativeWater.Alpha = 0.0F;

        // This either plays the intro or rebuilds what the intro leaves behind: storm colors and
        // rain levels, a silhouetted boat and a hidden mask. Mermaids 0 and 2 are set with true
        // and mermaid 1 with false, matching the intro's Rise calls, and the loop music and shield
        // control start.
        if (!(bool)roomState["introComplete"])
        {
            StartCoroutine(Scene_StormIntro());
        }
        else
        {
            stormClouds.SetColor(stormCloudsColor, false);
            storm.Alpha = 0.75F;
            storm.RainGradient.Alpha = 0.87F;
            storm.StartRainfall();
            StartCoroutine(storm.StartRainAudio(false));
            camera.SetColor(stormySkyColor, false);
            depthGradient.Alpha = 1.0F;
            water.Water.SetColor(stormyWaterColor, false);
            water.WaterColor = stormyWaterColor;
            boat.SetSilhouette();
            burlyMask.SetShape(BurlyMask.MaskType.Cave);
            burlyMask.SetColor(stormyMaskColor, false);
            burlyMask.Hide();
            mermaids[0].SetRisen(true);
            mermaids[1].SetRisen(false);
            mermaids[2].SetRisen(true);
            StartCoroutine(mxMan.FadeIn(mxMermaidsLoop, 1.0F, true));
            StartCoroutine(ShieldControl());
        }

        // Checked first so that re-entering while the ambience is already playing does not start
        // it a second time.
        if (!mxMan.IsPlayingClip(sfxOpenSeaAmbience))
        {
            StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, 0.3F, defaultFadeTime, true));
        }
    }


    protected override void OnExit()
    {
        base.OnExit();
        // Unregisters both camera callbacks so the camera stops calling into this room after it is
        // left. ShieldPositionUpdate may already be gone, because the intro removes it.
        camera.UpdateEvents.Remove(ShieldPositionUpdate);
        camera.UpdateEvents.Remove(MermaidPositionUpdate);
    }


    void DebugOptions()
    {
        // This only ever writes true, so an unticked Inspector flag leaves roomState as it was.
        if (introComplete) roomState["introComplete"] = introComplete;
    }

    /// <summary>
    /// The two "ThisCycle" flags are always opposite. Both endings call this before writing
    /// VisitedPaths, so the "previously" fields describe earlier runs.
    /// </summary>
    void SendAnalyticsEvent(bool mermaidDive = false)
    {
        analyticsEventData = new Dictionary<string, object>();
        analyticsEventData.Add("mermaidDiveThisCycle", mermaidDive);
        analyticsEventData.Add("boatSinkThisCycle", !mermaidDive);
        analyticsEventData.Add("previouslyMermaidDiveTroll", stateMan.GetValue("VisitedPaths", "mermaidsDive"));
        analyticsEventData.Add("previouslyBoatSinkTroll", stateMan.GetValue("VisitedPaths", "mermaidsBoatSink"));
        stateMan.AnalyticsEvent("finishedTheMermaids", analyticsEventData);
    }

    void StartMusic()
    {

    }


    /// <summary>
    /// Swaps the sea and depth layers for narration. The fades are started rather than awaited, so
    /// they overlap base.EnterNarrative.
    /// </summary>
    protected override IEnumerator EnterNarrative()
    {
        StartCoroutine(boat.FadeOutDetails(defaultFadeTime));
        StartCoroutine(depthGradient.FadeOut(defaultFadeTime));
        StartCoroutine(narrativeWater.FadeIn(defaultFadeTime));
        StartCoroutine(water.FadeOut(defaultFadeTime));
        yield return StartCoroutine(base.EnterNarrative());
    }

    /// <summary>
    /// Reverses each fade made by EnterNarrative, again overlapping the base transition.
    /// </summary>
    protected override IEnumerator ExitNarrative()
    {
        StartCoroutine(boat.FadeInDetails(defaultFadeTime));
        StartCoroutine(depthGradient.FadeIn(defaultFadeTime));
        StartCoroutine(narrativeWater.FadeOut(defaultFadeTime));
        StartCoroutine(water.FadeIn(defaultFadeTime));
        yield return StartCoroutine(base.ExitNarrative());
    }

    private void ShieldPositionUpdate()
    {
        // Orthographic size is half the view height, so -2 times the size lies one half-height
        // below the bottom edge. With a size of 540, both halves sit at y -1080.
        shield.LeftHalf.Y = -2.0F * uiCamera.OrthographicSize;
        shield.RightHalf.Y = shield.LeftHalf.Y;
    }

    private void MermaidPositionUpdate()
    {
        // DiveY is static, so one value serves every mermaid. It is the UI bottom edge minus
        // mermaids[0]'s half height, which puts a sunk mermaid's top at that edge; a size of 540
        // and extents.y of 120 give -660.
        Mermaid.DiveY = -uiCamera.OrthographicSize - mermaids[0].Extents.y;
        for (int i = 0; i < mermaids.Length; ++i)
        {
            // Risen mermaids are skipped so that their rise or dive positions are not overwritten.
            if (mermaids[i].HasRisen) continue;
            mermaids[i].Y = Mermaid.DiveY;
        }
    }



    IEnumerator ShieldControl()
    {
        var leftMask = burlyMask.MaskLeft;
        var rightMask = burlyMask.MaskRight;
        // The same two mask references are later compared with TouchedMask to decide whether a
        // touch belongs to the shield.
        shield.Setup(leftMask, rightMask);

        // Latches once a touch starts on either mask half, so later touches cannot take over the
        // drag.
        bool shieldCapturedTouch = false;

        inputMan.EnableInput();

        while (!endConditionReached)
        {
            if (inputMan.InputActive)
            {
                if (burlyMask.CapturedTouch)
                {
                    // Ignore extra touches if one already started.
                    if (!shieldCapturedTouch)
                    {
                        if (burlyMask.TouchedMask == leftMask)
                        {
                            shieldCapturedTouch = true;
                        }
                        else if (burlyMask.TouchedMask == rightMask)
                        {
                            shieldCapturedTouch = true;
                        }
                    }

                    // Control shield.
                    if (shieldCapturedTouch)
                    {
                        // Only Moved frames shift the shield, by the drag distance the mask
                        // reports.
                        if (inputMan.InputPhase == TouchPhase.Moved)
                        {
                            shield.MoveBy(burlyMask.DragDistance);
                        }
                    }
                }
                else
                {
                    // On release the latch clears and the shield returns to neutral. An Ended
                    // phase also triggers this when no touch was latched.
                    if (shieldCapturedTouch || inputMan.InputPhase == TouchPhase.Ended)
                    {
                        shieldCapturedTouch = false;
                        shield.ReturnToNeutral();
                    }
                }

                // Collapse is checked on every active frame. Setting endConditionReached makes
                // this the loop's last pass.
                if (shield.IsCollapsed)
                {
                    endConditionReached = true;
                    StartCoroutine(Scene_SinkingEscape());
                }
                else if (camera.X > mermaids[4].X - burlyMask.MaskRight.MaxPosition.x)
                {
                    StartCoroutine(Scene_MermaidDive());
                }
            }

            // Runs even on frames without active input, so the mermaids keep reacting to the
            // shield's current spread.
            SwimInOutMermaids();

            yield return null;
        }
    }

    private void SwimInOutMermaids()
    {
        // Shield bounds are in UI space. Converting them through the camera gives world x values
        // that can be compared with mermaid bounds.
        shieldLeftHalfUIPoint.x = shield.LeftBound;
        shieldLeftHalfX = camera.ConvertFromUIPoint(shieldLeftHalfUIPoint).x;

        shieldRightHalfUIPoint.x = shield.RightBound;
        shieldRightHalfX = camera.ConvertFromUIPoint(shieldRightHalfUIPoint).x;

        for (int i = 0; i < mermaids.Length; ++i)
        {
            if (mermaids[i].HasRisen)
            {
                // A risen mermaid dives when its bounds, padded by 140 on each side, cross either
                // shield edge.
                if (mermaids[i].Bounds.min.x - 140.0F < shieldLeftHalfX || mermaids[i].Bounds.max.x + 140.0F > shieldRightHalfX)
                {
                    StartCoroutine(mermaids[i].Dive());
                }
            }
            else
            {
                // A sunk mermaid rises only when its padded bounds lie fully between the edges.
                // With edges at 100 and 900 and bounds from 300 to 500, the padded span of 160 to
                // 640 fits, so it rises. Mermaids 0 and 5 pass true to Rise and the rest pass
                // false.
                if (mermaids[i].Bounds.min.x - 140.0F > shieldLeftHalfX)
                {
                    if (mermaids[i].Bounds.max.x + 140.0F < shieldRightHalfX)
                    {
                        StartCoroutine(mermaids[i].Rise((i == 0) || (i == 5)));
                    }
                }
            }
        }

        // Mermaids 2 and 3 are adjusted as a pair. When 3 has risen and 2 is at its high waypoint,
        // 2 calls Rise(false). When 3 is down and 2 is up but not high, 2 calls Rise(true).
        if (mermaids[2].AtHighWaypoint && mermaids[3].HasRisen)
        {
            StartCoroutine(mermaids[2].Rise(false));
        }
        else if (mermaids[2].HasRisen && !mermaids[2].AtHighWaypoint && !mermaids[3].HasRisen)
        {
            StartCoroutine(mermaids[2].Rise(true));
        }

        // Mermaid 3 likewise calls Rise(true) while mermaid 2 is down and 3 is not yet at its high
        // waypoint.
        if (mermaids[3].HasRisen && !mermaids[3].AtHighWaypoint && !mermaids[2].HasRisen)
        {
            StartCoroutine(mermaids[3].Rise(true));
        }
    }

    /// <summary>
    /// First flash palette. Without sinkNarrative it recolors the main sea, sky, clouds and fog and
    /// hides the rain gradient. With sinkNarrative it recolors narrativeWater and the dialogue
    /// overlay instead.
    /// </summary>
    void LightningPartOneColors(bool sinkNarrative = false)
    {
        storm.SetColor(textColor);
        boat.SetLightningSilhouette();
        boat.SetLightningSilhouetteColor(textColor);
        storm.SwitchToRainGradient();

        if (!sinkNarrative)
        {
            water.Water.SetColor(lightningSkyWaterColor, true);
            water.WaterColor = stormyWaterColor;
            water.SetWaveColor(stormySkyColor);
            stormClouds.SetColor(stormySkyColor, false);
            fog.SetActive(true);
            camera.SetColor(lightningSkyWaterColor, false);
            storm.RainGradient.Alpha = 0.0F;
        }
        else
        {
            narrativeWater.Water.SetColor(lightningSkyWaterColor, true);
            narrativeWater.Water.Alpha = 0.5F;
            narrativeWater.Water.Z = 0.5F;
            narrativeWater.SetWaveColor(lightningSinkWaterColor);
            // This compounds on each call, but LightningPartTwoColors resets the alpha to 0.87 in
            // between. Each part-one call after a reset therefore drops it from 0.87 to about
            // 0.58.
            storm.RainGradient.Alpha *= 0.667F;
            dxOverlay.SetColor(lightningSkyWaterColor, false);
        }
    }

    /// <summary>
    /// Second palette: a white storm, the lightning gradient and the rain gradient back at 0.87.
    /// The main-sea branch also turns off the fog that part one enabled.
    /// </summary>
    void LightningPartTwoColors(bool sinkNarrative = false)
    {
        storm.SetColor(Color.white);
        storm.SwitchToLightningGradient();
        storm.RainGradient.Alpha = 0.87F;

        if (!sinkNarrative)
        {
            boat.SetLightningSilhouetteColor(stormySkyColor);
            water.Water.SetColor(lightningTwoWaterColor, true);
            water.SetWaveColor(Color.white);
            stormClouds.SetColor(lightningTwoCloudsColor, false);
            fog.SetActive(false);
            camera.SetColor(lightningTwoSkyColor, false);
        }
        else
        {
            boat.SetLightningSilhouetteColor(lightningSinkBoatColor);
            narrativeWater.Water.SetColor(lightningSinkWaterColor, true);
            narrativeWater.Water.Alpha = 0.5F;
            narrativeWater.Water.Z = 30.0F;
            dxOverlay.SetColor(lightningSinkWaterColor, false);
        }
    }

    /// <summary>
    /// Eases each recolored element back over transTime. The main-sea branch restores the water to
    /// water.WaterColor, the clouds to the color captured in Start and the sky to stormySkyColor.
    /// It waits only on the rain gradient fade, which has the same duration as the others.
    /// </summary>
    IEnumerator TransitionToStormDefaultColors(float transTime, bool sinkNarrative = false)
    {
        StartCoroutine(storm.TransitionToColor(Color.white, transTime));
        StartCoroutine(boat.FadeOutLightningSilhouette(transTime));

        if (!sinkNarrative)
        {
            StartCoroutine(water.Water.TransitionToColor(water.WaterColor, transTime));
            StartCoroutine(stormClouds.TransitionToColor(stormCloudsDefaultColor, transTime));
            StartCoroutine(camera.TransitionToColor(stormySkyColor, transTime));
            yield return StartCoroutine(storm.RainGradient.FadeTo(0.87F, transTime));
        }
        else
        {
            // The sink branch waits on the overlay returning to stormyMaskColor and leaves the
            // rain gradient as the flash left it.
            StartCoroutine(narrativeWater.Water.TransitionToColor(narrativeWater.WaterColor, transTime));
            yield return StartCoroutine(dxOverlay.TransitionToColor(stormyMaskColor, transTime));
        }
    }

    /// <summary>
    /// Flickers in the order one, two, one, two, one, with waits of 0.0667, 0.1333, 0.0667, 0.0667
    /// and 0.1333 seconds (about 0.47 seconds in all). It ends on the part-one palette before a 0.1
    /// second ease back to storm colors.
    /// </summary>
    IEnumerator LightningFlash(bool sinkNarrative = false)
    {
        PlayRandomSound(sfxLightning);

        LightningPartOneColors(sinkNarrative);
        yield return new WaitForSeconds(0.0667F);

        LightningPartTwoColors(sinkNarrative);
        yield return new WaitForSeconds(0.1333F);

        LightningPartOneColors(sinkNarrative);
        yield return new WaitForSeconds(0.0667F);

        LightningPartTwoColors(sinkNarrative);
        yield return new WaitForSeconds(0.0667F);

        LightningPartOneColors(sinkNarrative);
        yield return new WaitForSeconds(0.1333F);

        yield return StartCoroutine(TransitionToStormDefaultColors(0.1F, sinkNarrative));
    }

    IEnumerator LightningTest()
    {
        while (true)
        {
            yield return StartCoroutine(LightningFlash());
            yield return new WaitForSeconds(1.0F);
        }
    }


    IEnumerator WatchMermaidRevealMusic()
    {
        // If the clip has no channel, the loop starts immediately in the else branch.
        var mermaidRevealChannel = mxMan.GetChannel(mxMermaidsRevealAndLoop);
        if (mermaidRevealChannel != null)
        {
            float timeRemaining;
            do
            {
                // Yields first, then polls the remaining time each frame. The threshold is four
                // frames' worth, which is 0.067 seconds at 60 fps.
                yield return null;
                timeRemaining = mxMermaidsRevealAndLoop.length - mermaidRevealChannel.time;
            }
            while (timeRemaining > 4.0F * DeltaTime);

            // Scheduling on the DSP clock at the clip's exact end joins the loop without a gap.
            // The coroutine then waits out the remainder before setting the flag.
            mxMan.PlayScheduled(mxMermaidsLoop, (float)AudioSettings.dspTime + timeRemaining, true);
            yield return new WaitForSeconds(timeRemaining);
        }
        else
        {
            mxMan.Play(mxMermaidsLoop, true);
        }

        mermaidRevealMusicFinished = true;

        yield return null;
    }

    IEnumerator WatchWomenfolkInWaterMusic()
    {
        // Uses the same scheduling as WatchMermaidRevealMusic, handing
        // mxWomenfolkInWaterAndSustain off to mxWomenfolkSustain and then setting
        // womenfolkInWaterMusicFinished.
        var womenfolkInWaterChannel = mxMan.GetChannel(mxWomenfolkInWaterAndSustain);
        if (womenfolkInWaterChannel != null)
        {
            float timeRemaining;
            do
            {
                yield return null;
                timeRemaining = mxWomenfolkInWaterAndSustain.length - womenfolkInWaterChannel.time;
            }
            while (timeRemaining > 4.0F * DeltaTime);

            mxMan.PlayScheduled(mxWomenfolkSustain, (float)AudioSettings.dspTime + timeRemaining, true);
            yield return new WaitForSeconds(timeRemaining);
        }
        else
        {
            mxMan.Play(mxWomenfolkSustain, true);
        }

        womenfolkInWaterMusicFinished = true;

        yield return null;
    }


    IEnumerator Scene_StormIntro()
    {
        // For the intro, the mask drives the camera with peekPastBounds on while the camera bounds
        // sit at zero. The Start mask settings and the room bounds return once the storm has
        // formed.
        burlyMask.controllingBurlyMen = false;
        burlyMask.controllingCamera = true;
        burlyMask.processTouchButDisableDrag = false;
        burlyMask.peekPastBounds = true;
        camera.SetBounds(Vector3.zero, Vector3.zero);
        inputMan.EnableInput();

        ShieldPositionUpdate();
        // Keeps the shield halves below the view through camera updates until they are sent up.
        camera.UpdateEvents.Add(ShieldPositionUpdate);

        depthGradient.Alpha = 0.0F;

        boat.ForceWaveAnimation();

        Vector2 originalStormCloudsPosition = stormClouds.Position2D;
        // The clouds start 2200 to the right and slide back over 8 + 6 + 8 = 22 seconds. The waits
        // and the awaited tween that follow also total 22 seconds (2 + 6 + 4 + 2 + 8), so the
        // clouds arrive as the storm colors finish.
        stormClouds.X += 2200.0F;

        float sailTime = 8.0F;
        float sunsetTime = 6.0F;
        float stormTime = 8.0F;

        StartCoroutine(stormClouds.MoveTo(originalStormCloudsPosition, sailTime + sunsetTime + stormTime, burlyCurves.EaseOut));

        yield return new WaitForSeconds(2.0F);


        StartCoroutine(camera.TransitionToColor(sunsetSkyColor, sunsetTime));

        yield return new WaitForSeconds(sunsetTime);

        mxMan.Play(mxStormcloudsForm, false);

        stormClouds.PlayAnimation(false);
        // The boat silhouette fades in over sunsetTime, 6 seconds, overlapping the cloud recolor.
        StartCoroutine(boat.FadeInSilhouette(sunsetTime));

        yield return new WaitForSeconds(4.0F);

        StartCoroutine(stormClouds.TransitionToColor(stormCloudsColor, stormTime));

        yield return new WaitForSeconds(2.0F);


        StartCoroutine(camera.TransitionToColor(stormySkyColor, stormTime));
        StartCoroutine(water.Water.TransitionToColor(stormyWaterColor, stormTime));
        StartCoroutine(depthGradient.FadeIn(stormTime));
        yield return StartCoroutine(burlyMask.TransitionMaskColor(stormyMaskColor, stormTime));

        boat.AutoWaveAnimation();

        // Stored so that lightning flashes return the sea to the stormy color instead of the
        // starting one.
        water.WaterColor = stormyWaterColor;

        // Input is disabled while the camera pans back to the origin. The mask reverts to its
        // Start configuration and the camera regains the room bounds.
        inputMan.DisableInput();
        burlyMask.controllingBurlyMen = false;
        burlyMask.controllingCamera = false;
        burlyMask.processTouchButDisableDrag = true;
        burlyMask.peekPastBounds = false;
        camera.SetBounds(roomLeftBound, roomRightBound);
        yield return StartCoroutine(burlyMask.PanCameraTo(Vector2.zero, false));

        // Waits for the boat's wave animator to reach its rest state before the narration starts.
        while (!boat.BoatWaves.IsAnimatorState("BoatWaves-Rest"))
        {
            yield return null;
        }

        // 15 - 8 - 6 leaves a one-second pause.
        yield return new WaitForSeconds(15.0F - stormTime - sunsetTime);

        mxMan.Play(mxStormcloudsNarrative, true);

        StartCoroutine(burlyMask.FadeOut(defaultFadeTime));
        yield return StartCoroutine(EnterNarrative());

        if (hasPreviouslyVisitedMermaids)
        {
            yield return StartCoroutine(dxMan.Say("STIR_0001"));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("STIN_0001"));
        }

        // Rain starts at zero alpha and fades in over 8 seconds before the next line.
        storm.StartRainfall();
        StartCoroutine(storm.StartRainAudio(true));
        storm.Alpha = 0.0F;
        yield return StartCoroutine(storm.FadeIn(8.0F, burlyCurves.EaseOut));

        // Repeat visits start their line without waiting. First visits wait on one line and then
        // start another. The WaitForLineToFinish below holds until the last line ends in either
        // case.
        if (hasPreviouslyVisitedMermaids)
        {
            StartCoroutine(dxMan.Say("STIR_0002", true));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("STIN_0002"));
            StartCoroutine(dxMan.Say("STIN_0003", true));
        }

        // The narrative music crossfades into the reveal clip over 4 seconds. The watcher is
        // stored so that an ending can stop it.
        StartCoroutine(mxMan.CrossFade(mxStormcloudsNarrative, mxMermaidsRevealAndLoop, mxMan.DefaultVolume, false, 4.0F, true));
        ieWatchMermaidRevealMusic = WatchMermaidRevealMusic();
        StartCoroutine(ieWatchMermaidRevealMusic);

        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        yield return StartCoroutine(ExitNarrative());

        yield return new WaitForSeconds(1.0F);

        // Ignore shield screen position.
        camera.UpdateEvents.Remove(ShieldPositionUpdate);
        // The halves rise to y 0 over 7 seconds. After the half-second wait, the shield loop fades
        // in over the remaining move time, about 6.5 seconds.
        StartCoroutine(shield.LeftHalf.MoveTo(new Vector2(shield.LeftHalf.X, 0.0F), 7.0F, burlyCurves.EaseInOut));
        StartCoroutine(shield.RightHalf.MoveTo(new Vector2(shield.RightHalf.X, 0.0F), 7.0F, burlyCurves.EaseInOut));

        yield return new WaitForSeconds(1.0F/2.0F);

        StartCoroutine(storm.FadeInShieldLoop(shield.LeftHalf.RemainingTime));

        // Mermaids 0 and 2 are shown 50 lower before rising. Mermaid 1 rises over 4.5 seconds.
        // Mermaids 0 and 2 start 1 second later and take 5.5 seconds, and the scene waits on
        // mermaid 2.
        mermaids[0].Show();
        mermaids[0].Y -= 50.0F;

        mermaids[1].Show();
        mermaids[2].Show();

        mermaids[2].Y -= 50.0F;

        StartCoroutine(mermaids[1].Rise(4.5F, false, false));

        yield return new WaitForSeconds(1.0F);

        StartCoroutine(mermaids[0].Rise(5.5F, true, false));

        yield return StartCoroutine(mermaids[2].Rise(5.5F, true, false));

        // Once the reveal music has taken over, the intro clips are cleared from their channels.
        mxMan.EmptyChannel(mxStormcloudsForm);
        mxMan.EmptyChannel(mxStormcloudsNarrative);

        // Stored in roomState so that OnEnter rebuilds this end state instead of replaying the
        // intro.
        roomState["introComplete"] = true;

        StartCoroutine(ShieldControl());
    }


    IEnumerator Scene_SinkingEscape()
    {
        inputMan.DisableInput();

        // Aligns narrativeWater with the camera, so it appears in the current view when
        // EnterNarrative fades it in.
        narrativeWater.X = camera.X;
        // If the watcher is still waiting, the reveal clip is the one playing. The watcher is
        // stopped so it cannot schedule the loop, and the reveal clip fades. Otherwise the loop
        // has taken over, so the reveal channel is emptied and the loop fades. Here the 2-second
        // fade is awaited.
        if (ieWatchMermaidRevealMusic != null && !mermaidRevealMusicFinished)
        {
            StopCoroutine(ieWatchMermaidRevealMusic);
            ieWatchMermaidRevealMusic = null;
            yield return StartCoroutine(mxMan.FadeOut(mxMermaidsRevealAndLoop, 2.0F, true));
        }
        else
        {
            mxMan.EmptyChannel(mxMermaidsRevealAndLoop);
            yield return StartCoroutine(mxMan.FadeOut(mxMermaidsLoop, 2.0F, true));
        }

        yield return new WaitForSeconds(1.0F);

        yield return StartCoroutine(EnterNarrative());

        boat.DisableWaveAnimation();

        boat.PlayStartSinkingSound();
        StartCoroutine(boat.FadeOutSound(2.0F));

        // The boat drops to y -137 over 2 seconds during the first lines, then to -400 over 8.75
        // seconds with EaseIn while the sinking music plays.
        StartCoroutine(boat.MoveTo(new Vector2(boat.X, -137.0F), 2.0F, burlyCurves.EaseInOut));

        // Repeat visits get one line in place of two.
        if ((bool)stateMan.VisitedPaths["mermaidsBoatSink"])
        {
            yield return StartCoroutine(dxMan.Say("SNKR_0001"));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("SINK_0001"));
            yield return StartCoroutine(dxMan.Say("SINK_0002"));
        }

        mxMan.Play(mxBoatSinking, false);
        boat.PlaySinkingSound();

        StartCoroutine(boat.MoveTo(new Vector2(boat.X, -400.0F), 8.75F, burlyCurves.EaseIn));

        if ((bool)stateMan.VisitedPaths["mermaidsBoatSink"])
        {
            StartCoroutine(dxMan.Say("SNKR_0002", true));
        }
        else
        {
            StartCoroutine(dxMan.Say("SINK_0003", false));
        }

        // After 5.25 seconds the dialogue is cleared and a flash runs with the sink palette,
        // recoloring narrativeWater and the overlay.
        yield return new WaitForSeconds(5.25F);

        dxMan.Clear();

        yield return StartCoroutine(LightningFlash(true));

        // The rain loop fades over 9 seconds, longer than the 3-second visual fades, so rain is
        // still heard while the screen fills with textColor.
        StartCoroutine(storm.FadeOutRainLoop(9.0F));
        StartCoroutine(storm.RainGradient.FadeOut(3.0F));
        StartCoroutine(storm.PartialFadeOut(3.0F));
        StartCoroutine(narrativeWater.FadeOut(3.0F));
        yield return StartCoroutine(burlyMask.FadeInFullScreenColor(textColor, 3.0F));

        yield return new WaitForSeconds(1.0F);

        // Now that lightning/storm is fully gone from view, start night ambience.
        yield return StartCoroutine(storm.PartialFadeOutTwo(2.0F));
        // The open-sea ambience crossfades to the night barrel ambience over 2 seconds. Its
        // channel is emptied once the storm has finished fading.
        StartCoroutine(mxMan.CrossFade(sfxOpenSeaAmbience, sfxOpenSeaNightBarrelAmbience, 0.3F, true, 2.0F, true));

        yield return new WaitForSeconds(1.0F);
        yield return StartCoroutine(storm.FinishFadeOut(2.0F));
        mxMan.EmptyChannel(sfxOpenSeaAmbience);

        yield return new WaitForSeconds(1.0F);

        // Dialogue switches to white while the screen is filled with textColor.
        dxMan.SetColor(Color.white);
        if (!(bool)stateMan.VisitedPaths["mermaidsBoatSink"])
        {
            yield return StartCoroutine(dxMan.Say("SINK_0004", true));
        }

        StartCoroutine(mxMan.FadeOut(sfxOpenSeaNightBarrelAmbience, 2.0F, true));
        StartCoroutine(mxMan.FadeIn(sfxOpenSeaSjoormAmbience, 0.3F, 2.0F, true));

        yield return new WaitForSeconds(2.0F);
        mxMan.Play(mxNight, true);

        // Analytics is sent before VisitedPaths is written, so it reports the state before this
        // run.
        SendAnalyticsEvent();

        stateMan.VisitedScenes["TheMermaids"] = true;
        stateMan.VisitedPaths["mermaidsBoatSink"] = true;
        // Sets the aboveBarrels key for SjoormEncounter. The dive ending sets a different key
        // instead.
        stateMan.SetValue("SjoormEncounter", "aboveBarrels", true);
        mxMan.EmptyChannel(mxBoatSinking);
        yield return StartCoroutine(LoadRoom("Sjoorm Encounter"));
    }


    IEnumerator Scene_MermaidDive()
    {
        inputMan.DisableInput();

        // The boat and the camera get the same duration, distance divided by boat speed, so they
        // arrive together. For example, 400 units at speed 200 take 2 seconds.
        Vector2 boatDestination = new Vector2(mermaids[4].X, boat.Y);
        float boatMoveTime = Vector2.Distance(boat.Position2D, boatDestination) / boat.MoveSpeed;
        StartCoroutine(camera.PanTo(new Vector2(mermaids[4].X, camera.Y), boatMoveTime));
        StartCoroutine(boat.MoveTo(boatDestination, boatMoveTime));
        StartCoroutine(shield.ExpandToMax());

        // Waits until the camera's remaining pan time falls to the shield's close time, so the
        // shield finishes as the camera arrives. With a 2-second pan and a 0.5-second close, this
        // waits about 1.5 seconds.
        while (shield.CloseTime < camera.RemainingTime)
        {
            yield return null;
        }

        // If the shield is not already heading to neutral, it goes there over the pan's remaining
        // time. Otherwise the scene waits out any collapse in progress.
        if (!shield.IsReturningToNeutral)
        {
            yield return StartCoroutine(shield.ReturnToNeutral(camera.RemainingTime));
        }
        else
        {
            while (shield.IsCollapsing)
            {
                yield return null;
            }
        }

        // From here, ShieldControl's loop ends at its next check.
        endConditionReached = true;

        narrativeWater.X = camera.X;
        // Makes the same music choice as the sinking ending, but the fade is not awaited, so it
        // overlaps the lightning flash.
        if (ieWatchMermaidRevealMusic != null && !mermaidRevealMusicFinished)
        {
            StopCoroutine(ieWatchMermaidRevealMusic);
            ieWatchMermaidRevealMusic = null;
            StartCoroutine(mxMan.FadeOut(mxMermaidsRevealAndLoop, 2.0F, true));
        }
        else
        {
            mxMan.EmptyChannel(mxMermaidsRevealAndLoop);
            StartCoroutine(mxMan.FadeOut(mxMermaidsLoop, 2.0F, true));
        }

        yield return StartCoroutine(LightningFlash());

        yield return new WaitForSeconds(1.0F);

        // A variant of EnterNarrative that fades the rain gradient instead of the depth gradient
        // and calls base.EnterNarrative directly.
        StartCoroutine(boat.FadeOutDetails(defaultFadeTime));
        StartCoroutine(storm.RainGradient.FadeOut(defaultFadeTime));
        StartCoroutine(narrativeWater.FadeIn(defaultFadeTime));
        StartCoroutine(water.FadeOut(defaultFadeTime));
        yield return StartCoroutine(base.EnterNarrative());

        if ((bool)stateMan.VisitedPaths["mermaidsDive"])
        {
            StartCoroutine(dxMan.Say("DIVR_0001"));
        }
        else
        {
            StartCoroutine(dxMan.Say("MRDV_0001"));
        }

        // The women's music starts at the line's pause.
        yield return StartCoroutine(dxMan.WaitForPause());

        // Handoff music to avoid runover loop.
        mxMan.Play(mxWomenfolkInWaterAndSustain, false);
        ieWatchWomenfolkInWaterMusic = WatchWomenfolkInWaterMusic();
        StartCoroutine(ieWatchWomenfolkInWaterMusic);
        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        // Crossfades to mxDive over 1.75 seconds from whichever women's clip is playing. If the
        // watcher is still waiting, it is stopped and the fade starts from the one-shot clip;
        // otherwise it starts from the sustain loop.
        if (ieWatchWomenfolkInWaterMusic != null && !womenfolkInWaterMusicFinished)
        {
            StopCoroutine(ieWatchWomenfolkInWaterMusic);
            ieWatchWomenfolkInWaterMusic = null;
            StartCoroutine(mxMan.CrossFade(mxWomenfolkInWaterAndSustain, mxDive, mxMan.DefaultVolume, false, 1.75F, true));
        }
        else
        {
            mxMan.EmptyChannel(mxWomenfolkInWaterAndSustain);
            StartCoroutine(mxMan.CrossFade(mxWomenfolkSustain, mxDive, mxMan.DefaultVolume, false, 1.75F, true));
        }

        // First visits get an extra line, waited on in full before the dive begins.
        if (!(bool)stateMan.VisitedPaths["mermaidsDive"])
        {
            StartCoroutine(dxMan.Say("MRDV_0002"));
            yield return StartCoroutine(dxMan.WaitForCompleteLine());
        }

        // hastyBeard becomes a small in-water silhouette in textColor at (1118, -165) with its
        // animator frozen. The jump to (1200, -150) and the drop to (1226, -379.5) therefore play
        // as a still pose.
        hastyBeard.LocalUniformScale2D = 0.15F;
        hastyBeard.CancelIdle();
        hastyBeard.UpdateAnimator();
        hastyBeard.SetAnimatorBool("IsSilhouette", true);
        hastyBeard.SetAnimatorBool("Walk", true, false);
        hastyBeard.SetAnimatorBool("InWater", true);
        hastyBeard.SetColor(textColor);
        hastyBeard.Position = new Vector3(1118.0F, -165.0F, 100.0F);
        hastyBeard.Show();
        hastyBeard.SetAnimatorSpeedMultiplier(0.0F);
        yield return StartCoroutine(hastyBeard.MoveTo(new Vector2(1200.0F, -150.0F), 0.2F, burlyCurves.EaseOut));
        yield return StartCoroutine(hastyBeard.MoveTo(new Vector2(1226.0F, -379.5F), 0.4F));

        // Animation resumes for the 3-second sink to y -800.
        hastyBeard.SetAnimatorSpeedMultiplier(1.0F);
        StartCoroutine(hastyBeard.MoveTo(new Vector2(1226.0F, -800.0F), 3.0F));

        yield return new WaitForSeconds(0.2F);

        // Mermaids 3, 4 and 5 dive 0.2 seconds into the sink.
        StartCoroutine(mermaids[3].Dive());
        StartCoroutine(mermaids[4].Dive());
        StartCoroutine(mermaids[5].Dive());

        // The shield halves return to the off-screen y that ShieldPositionUpdate uses, timed to
        // mermaid 5's dive.
        StartCoroutine(shield.LeftHalf.MoveTo(new Vector2(shield.LeftHalf.X, -2.0F * uiCamera.OrthographicSize), mermaids[5].MoveTime, burlyCurves.EaseInOut));
        StartCoroutine(shield.RightHalf.MoveTo(new Vector2(shield.RightHalf.X, -2.0F * uiCamera.OrthographicSize), mermaids[5].MoveTime, burlyCurves.EaseInOut));

        // The shield loop fades in over the halves' remaining move time and fades out over mermaid
        // 5's move time.
        StartCoroutine(storm.FadeInShieldLoop(shield.LeftHalf.RemainingTime));
        StartCoroutine(storm.FadeOutShieldLoop(mermaids[5].MoveTime, true));

        while (hastyBeard.IsMoving)
        {
            yield return null;
        }

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        StartCoroutine(storm.FadeOut(defaultFadeTime));

        yield return StartCoroutine(burlyMask.FadeInFullScreenColor(stormyMaskColor, defaultFadeTime));

        // The shield is disabled only after its left half has finished moving.
        while (shield.LeftHalf.IsMoving)
        {
            yield return null;
        }

        shield.Disable();

        if ((bool)stateMan.VisitedPaths["mermaidsDive"])
        {
            yield return StartCoroutine(dxMan.Say("DIVR_0002", true));
        }
        else
        {
            StartCoroutine(dxMan.Say("MRDV_0003"));
            yield return StartCoroutine(dxMan.WaitForPause());
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        yield return new WaitForSeconds(1.5F);

        // The underwater overlay slides to the origin over 0.667 seconds. The rain loop and sea
        // ambience fade over that same MoveTime while the underwater music and ambience start.
        underwaterOverlay.Enable();
        PlayAudioClip(sfxLargeSplash);
        StartCoroutine(underwaterOverlay.MoveTo(Vector2.zero, 0.667F));

        StartCoroutine(storm.FadeOutRainLoop(underwaterOverlay.MoveTime));
        StartCoroutine(mxMan.FadeOut(sfxOpenSeaAmbience, underwaterOverlay.MoveTime, true));

        mxMan.Play(mxUnderwater, true);
        StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.5F, underwaterOverlay.MoveTime, true));

        yield return new WaitForSeconds(3.0F);

        storm.Disable();

        hastyBeard.SetAnimatorBool("Walk", false, false, 0.0F);

        dxMan.SetColor(Color.white);
        if (!(bool)stateMan.VisitedPaths["mermaidsDive"]) 
        {
            yield return StartCoroutine(dxMan.Say("MRDV_0004", true));
        }

        // Sent before VisitedPaths is written, so the "previously" fields describe earlier runs.
        SendAnalyticsEvent(true);

        stateMan.VisitedScenes["TheMermaids"] = true;
        stateMan.VisitedPaths["mermaidsDive"] = true;
        // Sets the dive ending's SjoormEncounter key in place of the sinking ending's aboveBarrels
        // key.
        stateMan.SetValue("SjoormEncounter", "belowWispsUdrostLeviathanMermaids", true);
        // The women's and dive music channels are emptied before the room load.
        mxMan.EmptyChannel(mxWomenfolkInWaterAndSustain);
        mxMan.EmptyChannel(mxWomenfolkSustain);
        mxMan.EmptyChannel(mxDive);

        yield return StartCoroutine(LoadRoom("Sjoorm Encounter"));
    }
}
