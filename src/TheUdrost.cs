/*
 * Runs the Udrost room as a chain of coroutines. Entering plays the arrival intro once, or jumps
 * straight to the waterfall view; both routes end in WaterfallControl, which waits until the
 * player has dragged the two mask halves far enough to open the waterfall. The first opening plays
 * the spirit's reveal, which shows the raft, sets the raftRevealed room flag and hands control
 * back to WaterfallControl. From there, touching the raft runs the raft exit, while opening the
 * waterfall again runs the sinking scene. Both endings send an analytics event, record the path in
 * stateMan's VisitedPaths and load the next room.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TheUdrost : Room
{
	// Intro
	[SerializeField] bool introComplete;
	// Udrost Waterfall
	[SerializeField] bool raftRevealed;
	/// <summary>
	/// Tints the dialogue overlay, the mask and the crew's silhouettes. Scene_FossegrimRedux sets
	/// its alpha to 0.75 partway through, which affects any later use of this field.
	/// </summary>
	[SerializeField] Color introSilhouetteColor;
	[SerializeField] Prop depthGradient;
	[SerializeField] KrakenUdrost kraken;
	[SerializeField] Udrost udrost;
	[SerializeField] Waterfall waterfall;
	[SerializeField] Prop largeWaterDrops;
	[SerializeField] Prop smallWaterDrops;
	[SerializeField] Fossegrim fossegrim;
	[SerializeField] Prop raft;
	[SerializeField] SeaWater water;
	[SerializeField] SeaWater narrativeWater;
	[SerializeField] Color waveSinkColor;
	[SerializeField] Prop sun;
	[SerializeField] Prop udrostCave;
	[SerializeField] Prop underwaterOverlayFG;
	[SerializeField] Prop underwaterOverlayBG;
	// Assets
	[SerializeField] Prop sky;
	[SerializeField] Color nightSkyColor;
	[SerializeField] AudioClip sfxAwkwardCough;
	[SerializeField] AudioClip sfxRaftBob;
	[SerializeField] AudioClip[] sfxRaftFootsteps;
	[SerializeField] AudioClip sfxRumble;
	[SerializeField] AudioClip sfxOpenSeaAmbience;
	[SerializeField] AudioClip sfxOpenSeaNightAmbience;
	[SerializeField] AudioClip sfxUnderwaterAmbience;
	[SerializeField] AudioClip[] sfxRaftPaddling;
	[SerializeField] AudioClip mxKrakenOutro;
	[SerializeField] AudioClip mxWaterfall;
	[SerializeField] AudioClip mxGiftReveal;
	[SerializeField] AudioClip mxGiftRevealConversation;
	[SerializeField] AudioClip mxAngry;
	[SerializeField] AudioClip mxNight;
	[SerializeField] AudioClip mxUnderwater;
	// State
	Actor steadyBeard;
	Actor braveBeard;
	Actor hastyBeard;
	/// <summary>
	/// True when either ending was reached on an earlier cycle. It selects the UDIR and FRRP lines
	/// over the UDIN and FGRV lines.
	/// </summary>
	bool hasPreviouslyVisitedUdrost;
	/// <summary>
	/// Waterfall music level while the falls are closed, set in Start. WaterfallControl raises it
	/// toward the default volume as the falls open.
	/// </summary>
	float waterfallMXVolume;
	// Data
	float cameraCloseScale = 0.25f;
	Vector2 cameraUdrostWaterfallWaypoint = new Vector2(455.5f, -307);
	Vector2 cameraUdrostSinkWaypoint = new Vector2(455.5f, 0);
	Vector2[] burlyMenUdrostExteriorWaypoints = new Vector2[] { 
		new Vector2(131.5f, -442.4f),
		new Vector2(45.5f, -442.4f),
		new Vector2(201.25f, -442.4f)
	};
	Vector2[] burlyMenUdrostWaterfallWaypoints = new Vector2[] {
		new Vector2(387, -442.4f),
		new Vector2(320, -442.4f),
		new Vector2(592, -442.4f)
	};
	/// <summary>
	/// Same as the waterfall waypoints except the third x, 524.65. HopOntoRaft walks each beard
	/// there before jumping, and hastyBeard waits there once the raft is shown.
	/// </summary>
	Vector2[] burlyMenUdrostWaterfallRaftWaypoints = new Vector2[] {
		new Vector2(387, -442.4f),
		new Vector2(320, -442.4f),
		new Vector2(524.65f, -442.4f)
	};
	/// <summary>
	/// These are raft-local positions, indexed as Scene_TheRaft passes them: 0 steadyBeard, 1
	/// braveBeard, 2 hastyBeard.
	/// </summary>
	Vector2[] burlyMenRaftWaypoints = new Vector2[] {
		new Vector2(-26, 207),
		new Vector2(-347, 207),
		new Vector2(214, 207)
	};
	/// <summary>
	/// Main-camera world position. HopOntoRaft converts it into UI-camera space after the actor is
	/// reparented to the raft.
	/// </summary>
	Vector2 burlyRaftJumpWaypoint = new Vector2(555, -415);
	
	protected override void Start()
	{
		base.Start();
		
		// Pre-Processing
		raft.GetComponent<TouchListener>().OnTouch = OnTouch_Raft;
		// For example, a default volume of 1 gives 0.25 here.
		waterfallMXVolume = mxMan.DefaultVolume * 0.25f;
		waterfall.Alpha = 0;
		fossegrim.Enable();
		raft.Alpha = 0;
		narrativeWater.Disable();
		steadyBeard = burlyMen.SteadyBeard;
		braveBeard = burlyMen.BraveBeard;
		hastyBeard = burlyMen.HastyBeard;
		burlyMen.SetAnimatorBool("IsSilhouette", true, true);
		// Slows the crew to 15%. HopOntoRaft divides by 0.15 to undo this before scaling for the
		// raft.
		burlyMen.MoveSpeed *= 0.15f;
		// The mask stops driving the crew and camera; WaterfallControl reads its touch and drag
		// values instead.
		burlyMask.controllingBurlyMen=false;
		burlyMask.controllingCamera=false;
		burlyMask.processTouchButDisableDrag=true;
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		
		// In test builds, the inspector flags can skip straight to a later state.
		if(burlyEngine.TestBuild)
			DebugOptions();
		
		// Reaching either ending on an earlier cycle counts as a previous visit.
		if((bool)stateMan.VisitedPaths["udrostRaft"] || (bool)stateMan.VisitedPaths["udrostSink"])
			hasPreviouslyVisitedUdrost = true;
			
		if(!(bool)roomState["introComplete"])
		{  
			StartCoroutine(Scene_UdrostIntro());
			return;
		}
		else
		{
			// Rebuilds the end state of Scene_UdrostIntro, and of the reveal when raftRevealed is
			// set, without playing either scene.
			sun.Disable();
			kraken.Disable();
			udrost.Disable();
			water.Disable();
			depthGradient.Hide();
			waterfall.Alpha = 1;
			fossegrim.Enable();
			udrostCave.Enable();
			waterfall.PlayWaterfallSound();
			
			if((bool)roomState["raftRevealed"])
			{
				raft.Alpha=1;
				dxOverlay.Z = 550;
			
				// Uses the raft set, so hastyBeard stands at the raft spot where
				// Scene_FossegrimReveal left him.
				burlyMen.SetPositions(burlyMenUdrostWaterfallRaftWaypoints, false, false);
			}
			else
				burlyMen.SetPositions(burlyMenUdrostWaterfallWaypoints, false, false);
			
			dxOverlay.SetColor(introSilhouetteColor, false);
			dxOverlay.Alpha = 0;
			dxOverlay.Z = 550;
			
			hastyBeard.FaceDirection(Actor.Facing.Left);
			burlyMen.SetColor(maskColor);
			camera.Position2D = cameraUdrostWaterfallWaypoint;
			// Multiplies the current size, so this relies on the camera being at its normal size
			// on entry.
			camera.OrthographicSize *= cameraCloseScale;
			inputMan.SetLayerMaskToDefaultPlusUI();
			mxMan.Play(mxWaterfall, waterfallMXVolume, true, true);
			StartCoroutine(WaterfallControl());
			return;
		}
	}
	
	protected override void OnExit()
	{
		base.OnExit();
		
		// Reassign Beards
		if(steadyBeard.Parent != burlyMen.Transform)
		{
			steadyBeard.SetParent(burlyMen.Transform, true);
			steadyBeard.LocalScale2D = Vector2.one;
		}
		if(braveBeard.Parent != burlyMen.Transform)
		{
			braveBeard.SetParent(burlyMen.Transform, true);
			braveBeard.LocalScale2D = Vector2.one;
		}
		if(hastyBeard.Parent != burlyMen.Transform)
		{
			hastyBeard.SetParent(burlyMen.Transform, true);
			hastyBeard.LocalScale2D = Vector2.one;
		}
		
		// Post-Processing
		burlyMen.Layer=9;
		// Undoes the default-plus-UI input mask set when the waterfall is shown.
		inputMan.SetLayerMaskToDefault();
	}
	
	#region Events

	void OnTouch_Raft(TouchInfo touch)
	{
		StartCoroutine(Scene_TheRaft());
	}

	#endregion

	#region Analytics

	void DebugOptions()
	{
		// Only true flags are copied, so leaving a flag false in the inspector keeps the saved
		// state.
		if(introComplete)
			roomState["introComplete"]=introComplete;
		if(raftRevealed)
			roomState["raftRevealed"]=raftRevealed;
	}
	
	/// <summary>
	/// Both callers run this before writing VisitedPaths, so the two previously entries describe
	/// earlier cycles only. The two ThisCycle entries are always opposites.
	/// </summary>
	void SendAnalyticsEvent(bool tookRaft=false)
	{
	    analyticsEventData = new Dictionary<string,object> {
	    	{"leftWithRaftThisCycle", tookRaft}, 
	    	{"sankUnderwaterThisCycle", !tookRaft}, 
	    	{"previouslyLeftWithRaft", stateMan.GetValue("VisitedPaths", "udrostRaft")},
	    	{"previouslySankUnderwater", stateMan.GetValue("VisitedPaths", "udrostSink")}
	    };
	    
		stateMan.AnalyticsEvent("finishedTheUdrost", analyticsEventData);
	}
	
	void StartMusic()
	{
	}

	#endregion

	protected override IEnumerator EnterNarrative()
	{
		yield return StartCoroutine(base.EnterNarrative());
	}

	protected override IEnumerator ExitNarrative()
	{
		yield return StartCoroutine(base.ExitNarrative());
	}

	#region Gameplay

	IEnumerator WaterfallControl()
	{
		AudioSource waterfallChannel = mxMan.GetChannel(mxWaterfall);
		MaskHalf leftMask = burlyMask.MaskLeft;
		MaskHalf rightMask = burlyMask.MaskRight;
		bool waterfallCapturedTouch = false;
		bool touchOriginatedOnLeft = true;
		bool leftSideHasMovedOut = false;
		bool rightSideHasMovedOut = false;
		float dragDirection = 1;
		
		inputMan.EnableInput();
		// Runs once per frame until the falls report open, moving the waterfall halves by the
		// mask's drag distance.
		while(!waterfall.IsOpen)
		{
			if(inputMan.InputActive)
			{
				if(burlyMask.CapturedTouch)
				{
					// The half touched first claims the touch. A touch that lands on neither half
					// moves nothing.
					if(!waterfallCapturedTouch)
					{
						if(burlyMask.TouchedMask==leftMask)
						{
							waterfallCapturedTouch=true;
							touchOriginatedOnLeft=true;
						}
						else if(burlyMask.TouchedMask==rightMask)
						{
							waterfallCapturedTouch=true;
							touchOriginatedOnLeft=false;
						}
					}
					
					if(waterfallCapturedTouch && inputMan.InputPhase == TouchPhase.Moved)
					{
						// Once a half has been dragged outward, every later move in the same touch
						// goes to that half, in either direction. The left half is dragged with
						// true and the unchanged distance. The right half is dragged with false
						// and the negated distance, so a drag of +10 becomes MoveBy(-10, false).
						if(leftSideHasMovedOut)
						{
							waterfall.MoveBy(burlyMask.DragDistance, true);
						}
						else if(rightSideHasMovedOut)
						{
							waterfall.MoveBy(-burlyMask.DragDistance, false);
						}
						else if(burlyMask.DragDistance<0)
						{
							// A leftward drag on the left half latches it as moving out. A
							// leftward drag on the right half still moves that half, but latches
							// nothing.
							if(burlyMask.TouchedMask==leftMask)
							{
								leftSideHasMovedOut=true;
								waterfall.MoveBy(burlyMask.DragDistance, true);
							}
							else if(burlyMask.TouchedMask==rightMask)
							{
								waterfall.MoveBy(-burlyMask.DragDistance, false);
							}
						}
						else if(burlyMask.DragDistance>0)
						{
							// Mirrors the case above: a rightward drag latches the right half, and
							// a rightward drag on the left half moves it without latching.
							if(burlyMask.TouchedMask==rightMask)
							{
								rightSideHasMovedOut=true;
								waterfall.MoveBy(-burlyMask.DragDistance, false);
							}
							else if(burlyMask.TouchedMask==leftMask)
							{
								waterfall.MoveBy(burlyMask.DragDistance, true);
							}
						}
					}
				}
				else if(waterfallCapturedTouch || inputMan.InputPhase == TouchPhase.Ended)
				{
					// When the touch is released, both latches are cleared and the falls start
					// closing, so a partial drag does not stay open.
					waterfallCapturedTouch = false;
					leftSideHasMovedOut = false;
					rightSideHasMovedOut = false;
					
					StartCoroutine(waterfall.CloseFalls());
				}
			}
			
			// Mathf.Lerp clamps PctOpen to 0 through 1. With a default volume of 1 and the falls
			// half open, the level is 0.25 + 0.75 × 0.5 = 0.625.
			waterfallChannel.volume = Mathf.Lerp(waterfallMXVolume, mxMan.DefaultVolume, waterfall.PctOpen);
			yield return null;
		}
		
		// The first opening plays the reveal. Any opening after the raft has been shown sinks the
		// island.
		if(!(bool)roomState["raftRevealed"])
			StartCoroutine(Scene_FossegrimReveal());
		else
			StartCoroutine(Scene_FossegrimRedux());
	}
	
	IEnumerator HopOntoRaft(Actor actor, int index)
	{
		yield return StartCoroutine(actor.WalkTo(burlyMenUdrostWaterfallRaftWaypoints[2]));
		actor.SetAnimatorBool("InWater", true, true, 0);
		actor.SetAnimatorBool("Walk", true, true, 0);
		// The jump to the raft's edge takes 2/30 of a second, with the water animation on.
		yield return StartCoroutine(actor.MoveTo(burlyRaftJumpWaypoint, 2f/30, false));
		// Layer 5 is Unity's built-in UI layer, which matches the raft being drawn by the UI
		// camera.
		actor.Layer = 5;
		actor.SetParent(raft, false);
		actor.LocalScale2D = new Vector2(.6f, .6f);
		// Converts the jump point from main-camera world space to the screen and then into
		// UI-camera world space. This keeps the actor on the same screen spot after reparenting.
		actor.Position2D = uiCamera.Camera.ScreenToWorldPoint(camera.MainCamera.WorldToScreenPoint((Vector3)burlyRaftJumpWaypoint));
		actor.LocalZ = -10;
		// Dividing by 0.15 undoes the slowdown from Start, and 0.6 matches the raft scale. For a
		// base speed S, burlyMen moves at 0.15S and the actor at 0.6S.
		actor.MoveSpeed = burlyMen.MoveSpeed / 0.15f * 0.6f;
		yield return StartCoroutine(actor.MoveToLocal(burlyMenRaftWaypoints[1], 0.1f, false));
		// Index 1 is braveBeard, who boards last, so only his bob is the final one.
		StartCoroutine(BobRaftWhenActorBoards(index==1));
		actor.SetAnimatorBool("InWater", false, true, 0);
		actor.SetFootsteps(sfxRaftFootsteps);
		// Boarders other than index 1 walk from the landing spot at waypoint 1 to their own spot,
		// taking distance ÷ MoveSpeed seconds, and fade to silhouette over the same time.
		if(index!=1)
		{
			actor.SetAnimatorBool("Walk", true, true, 0);
			StartCoroutine(actor.MoveToLocal(burlyMenRaftWaypoints[index], Vector2.Distance(actor.LocalPosition2D, burlyMenRaftWaypoints[index])/actor.MoveSpeed, false));
			yield return StartCoroutine(actor.TransitionToColor(introSilhouetteColor, actor.MoveTime));
			actor.Rest();
		}
		else
			actor.Rest();
	}
	
	IEnumerator BobRaftWhenActorBoards(bool finalBob=false)
	{
		// Each bob drops the raft 12 units, and a non-final bob lifts it 2 back, for a net drop of
		// 10. The final bob leaves it 12 lower.
		yield return StartCoroutine(raft.MoveTo(new Vector2(raft.X, raft.Y-12), 0.1f, burlyCurves.EaseOut, false));
		if(!finalBob)
			yield return StartCoroutine(raft.MoveTo(new Vector2(raft.X, raft.Y+2), 0.1f, burlyCurves.EaseIn, false));
	}
	
	IEnumerator MoveWaterfallWithMask()
	{
		while(burlyMask.IsMoving)
		{
			// Maps the mask's position from UI-camera space to the screen and then into
			// main-camera world space, so the waterfall stays lined up with the moving mask.
			waterfall.Position2D = camera.MainCamera.ScreenToWorldPoint(uiCamera.Camera.WorldToScreenPoint(burlyMask.Position));
			yield return null;
		}
	}
	
	#endregion

	#region Scenes
	
	IEnumerator Scene_UdrostIntro()
	{	
		// Pre-Processing
		raft.Disable();
		fossegrim.Disable();
		udrostCave.Disable();
		water.SetToDXState();
		kraken.Enable();
		udrost.Enable();
		udrost.RaisedMode();
		dxOverlay.Alpha = 1;
		burlyMask.Alpha = 0;
		dxMan.SetColor(maskColor);
		burlyMen.SetPositions(burlyMenUdrostExteriorWaypoints, false, false);
		// braveBeard starts apart from the others, and his jump path later brings him down to the
		// water line.
		braveBeard.Position2D = new Vector2(741.5f, 14);
		burlyMen.SetColor(introSilhouetteColor);
		
		// Begin Scene
		mxMan.Play(mxKrakenOutro, false);
		sun.Enable();
		// Places the sun half its height above the camera's orthographic size, so it slides down
		// into view over 10 seconds.
		sun.Y = camera.OrthographicSize + sun.Height*0.5f;
		StartCoroutine(sun.MoveTo(new Vector2(455.5f, 192), 10, burlyCurves.EaseInOut, false));
		// The open-sea ambience fades in only when the previous room was not TheKraken.
		if(stateMan.PreviousRoom != "TheKraken")
			StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, 0.4f, defaultFadeTime, true));
		if(hasPreviouslyVisitedUdrost)
		{
			yield return StartCoroutine(dxMan.Say("UDIR_0001", false, true));
			yield return StartCoroutine(dxMan.Say("UDIR_0002", false, true));
		}
		else
		{
			yield return StartCoroutine(dxMan.Say("UDIN_0001", false, true));
			yield return StartCoroutine(dxMan.Say("UDIN_0002", false, true));			
		}
		
		// Holds the reveal until the sun has finished its move and faded.
		while(sun.IsMoving)
			yield return null;
		yield return StartCoroutine(sun.FadeOut());
		yield return new WaitForSeconds(0.2f);
		
		// Prepare For The Reveal
		if(hasPreviouslyVisitedUdrost)
		{
			kraken.Disable();
			burlyMen.SetPositions(burlyMenUdrostExteriorWaypoints, false, false);
			// Shifts the sun by the same amount the camera is about to move in x, so it keeps its
			// place on screen.
			sun.X += udrost.X-camera.X;
		}
		else
		{
			steadyBeard.FaceDirection(Actor.Facing.Left);
			hastyBeard.FaceDirection(Actor.Facing.Left);
			// New players see only braveBeard during the kraken exchange; the other two are shown
			// again after his jump.
			steadyBeard.Hide();
			hastyBeard.Hide();
			braveBeard.Z = 50;
			udrost.Disable();
		}
		camera.X = udrost.X;
		// Halved here and doubled again by FadeSoundTo on the walk to the waterfall.
		waterfall.Volume *= 0.5f;
		StartCoroutine(waterfall.FadeInSound(defaultFadeTime));
		yield return StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));

		// The Reveal (New Player)
		if(!hasPreviouslyVisitedUdrost)
		{
			yield return StartCoroutine(dxMan.Say("UDIN_0003", false, true));
			
			Vector2[] jumpPath = new Vector2[]{
				new Vector2(796, 41f),
				new Vector2(831.5f, burlyMenUdrostExteriorWaypoints[1].y)
			};
			braveBeard.CancelIdle();
			braveBeard.SetAnimatorBool("InWater", true, false, 0);
			braveBeard.SetAnimatorBool("Walk", true, true, 0);
			// Setting the animator speed to 0 holds the walk pose still for the jump, and the
			// speed is set back to 1 on landing.
			braveBeard.SetAnimatorSpeedMultiplier(0);
			
			kraken.PlayJumpingOffSound();
			// The first arc of the jump takes 2/12 of a second, then the drop to the water line
			// takes half a second.
			yield return StartCoroutine(braveBeard.MoveTo(jumpPath[0], 2f/12, false));
			braveBeard.LocalZ = 100;
			yield return StartCoroutine(braveBeard.MoveTo(jumpPath[1], 0.5f, false));
			braveBeard.SetAnimatorBool("InWater", false, false, 0);
			braveBeard.SetAnimatorBool("Walk", false, true, 0);
			braveBeard.SetAnimatorSpeedMultiplier(1);
			braveBeard.FaceDirection(Actor.Facing.Left);
			
			burlyMen.SetPositions(burlyMenUdrostExteriorWaypoints, false, false);
			burlyMen.Z = initialBurlyPosition.z;
			steadyBeard.Show();
			steadyBeard.LocalZ = 200;
			hastyBeard.Show();
			hastyBeard.LocalZ = 0;
			StartCoroutine(burlyMen.FaceDirection(Actor.Facing.Right, false, false));
			
			kraken.OpenEyes();
			yield return new WaitForSeconds(0.3f);
			kraken.PlaySwimmingSound();
			yield return StartCoroutine(kraken.MoveTo(new Vector2(kraken.X, kraken.Y+60), 1, false));
			kraken.FaceCamera();
			yield return new WaitForSeconds(1f);
			kraken.StopSound();
			StartCoroutine(dxMan.Say("UDIN_0004", false, true));
			yield return new WaitForSeconds(0.75f);
			kraken.Salute();
			yield return new WaitForSeconds(1.5f);
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
		}

		// Enter Udrost
		if(mxMan.IsPlayingClip(mxKrakenOutro))
			StartCoroutine(mxMan.FadeOut(mxKrakenOutro, 4, true, true));
		else
			mxMan.EmptyChannel(mxKrakenOutro);
		
		// For new players, the kraken dives to y -1950 over 40/30 seconds, and Udrost is enabled
		// once it is 40 units below its start.
		if(!hasPreviouslyVisitedUdrost)
		{
			kraken.PlaySwimmingSound();
			float krakenStartY = kraken.Y;
			StartCoroutine(kraken.MoveTo(new Vector2(kraken.X, -1950), 40f/30, false));
			StartCoroutine(kraken.FadeOutSound(kraken.MoveTime, false));
			while(kraken.Y>krakenStartY-40)
				yield return null;
			udrost.Enable();
			while(kraken.IsMoving)
				yield return null;
			yield return new WaitForSeconds(1.167f);
			kraken.Disable();
		}
		// Starts the waterfall music at half the closed-falls level over 7 seconds.
		StartCoroutine(mxMan.FadeIn(mxWaterfall, waterfallMXVolume*0.5f, 7, true));
		
		// The arrival line waits until the kraken outro music has stopped.
		while(mxMan.IsPlayingClip(mxKrakenOutro))
			yield return null;
		if(hasPreviouslyVisitedUdrost)
			yield return StartCoroutine(dxMan.Say("UDIR_0003", true, true));
		else
		{
			yield return new WaitForSeconds(2);
			yield return StartCoroutine(dxMan.Say("UDIN_0005", true, true));
		}
		
		udrost.LowerWaterfall.Z = 50;
		// The crew walk, their colour change, the ambience fade-out, the music duck and the camera
		// zoom all share burlyMen.MoveTime, so they finish together.
		StartCoroutine(burlyMen.WalkTo(burlyMenUdrostWaterfallWaypoints, true, true, false));
		StartCoroutine(burlyMen.TransitionToColor(maskColor, burlyMen.MoveTime));
		StartCoroutine(mxMan.FadeOut(sfxOpenSeaAmbience, burlyMen.MoveTime, true, true));
		StartCoroutine(mxMan.Duck(mxWaterfall, waterfallMXVolume, burlyMen.MoveTime));
		StartCoroutine(waterfall.FadeSoundTo(waterfall.Volume*2, burlyMen.MoveTime));
		yield return StartCoroutine(camera.PanAndZoomTo(cameraUdrostWaterfallWaypoint, camera.OrthographicSize * cameraCloseScale, burlyMen.MoveTime));
		while(burlyMen.IsMoving)
			yield return null;
		hastyBeard.FaceDirection(Actor.Facing.Left);
		
		StartCoroutine(depthGradient.FadeOut(defaultFadeTime));
		StartCoroutine(udrost.LowerWaterfall.FadeOut(defaultFadeTime));
		StartCoroutine(waterfall.FadeIn(defaultFadeTime));
		yield return StartCoroutine(burlyMask.FadeIn(defaultFadeTime));
		
		dxMan.SetColor(textColor);
		// LowerWaterfall has just been faded out, so its alpha is reset to 1 before Udrost is
		// disabled. That way the sinking scene finds it fully visible.
		udrost.LowerWaterfall.Alpha=1;
		udrost.LowerWaterfall.LocalZ=50;
		udrost.Disable();
		depthGradient.Hide();
		fossegrim.Enable();
		udrostCave.Enable();
		// Stored in roomState so that OnEnter rebuilds this end state instead of replaying the
		// intro.
		roomState["introComplete"] = true;
		// Hands off to the same player-controlled state that OnEnter uses for later entries.
		StartCoroutine(WaterfallControl());
	}
	
	IEnumerator Scene_FossegrimReveal()
	{
		// Input stays off until the reveal ends, and the falls are snapped fully open under the
		// overlay.
		inputMan.DisableInput();
		waterfall.SetToOpen();
		dxOverlay.SetColor(introSilhouetteColor, false);
		dxOverlay.Alpha=0;
		dxOverlay.Z=550;
		StartCoroutine(waterfall.FadeOut(defaultFadeTime));
		StartCoroutine(largeWaterDrops.FadeOut(defaultFadeTime));
		StartCoroutine(smallWaterDrops.FadeOut(defaultFadeTime));
		StartCoroutine(burlyMask.TransitionMaskColor(introSilhouetteColor, defaultFadeTime, false));
		yield return StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));
		
		// Returning players hear the shorter FRRP version, in which the spirit raises its arms
		// before speaking.
		if(hasPreviouslyVisitedUdrost)
		{
			fossegrim.RaiseArms(false);
			StartCoroutine(dxMan.Say("FRRP_0001", false, true));
			yield return StartCoroutine(dxMan.WaitForCompleteLine());
			StartCoroutine(mxMan.FadeOut(mxWaterfall, 0.5f, false, false));
			mxMan.Play(mxGiftReveal, false);
			fossegrim.PushArms(true);
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
			yield return new WaitForSeconds(1);
		}
		else
			yield return StartCoroutine(dxMan.Say("FGRV_0001", false, true));
		
		if(hasPreviouslyVisitedUdrost)
		{
			fossegrim.LookDown();
			StartCoroutine(mxMan.FadeIn(mxGiftRevealConversation, 4, true));
			StartCoroutine(dxMan.Say("FRRP_0002", false, true));
			yield return StartCoroutine(fossegrim.HideFiddle());
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
			fossegrim.LowerArms();
			yield return StartCoroutine(dxMan.Say("FRRP_0003", false, true));
			StartCoroutine(dxMan.Say("FRRP_0004", true, true));
			yield return StartCoroutine(dxMan.WaitForPause());
			fossegrim.SnapFingers();
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
		}
		else
		{
			yield return StartCoroutine(dxMan.Say("FGRV_0002", false, true));
			StartCoroutine(dxMan.Say("FGRV_0003", false, true));
			yield return StartCoroutine(dxMan.WaitForPause());
			StartCoroutine(mxMan.FadeOut(mxWaterfall, 0.5f, false, false));
			mxMan.Play(mxGiftReveal, false);
			fossegrim.RaiseArms(true);
			while(!fossegrim.FiddleVisible)
				yield return null;
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
			yield return StartCoroutine(dxMan.Say("FGRV_0004", false, true));
			mxMan.Play(mxGiftReveal, false);
			StartCoroutine(dxMan.Say("FGRV_0005", false, true));
			fossegrim.PushArms(false);
			yield return StartCoroutine(dxMan.WaitForCompleteLine());
			hastyBeard.PlayAudioClip(sfxAwkwardCough, false);
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
			StartCoroutine(mxMan.FadeIn(mxGiftRevealConversation, 4, true));
			yield return new WaitForSeconds(2);
			fossegrim.LookDown();
			yield return StartCoroutine(dxMan.Say("FGRV_0006", false, true));
			StartCoroutine(dxMan.Say("FGRV_0007", false, true));
			yield return StartCoroutine(fossegrim.HideFiddle());
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
			fossegrim.LowerArms();
			yield return StartCoroutine(dxMan.Say("FGRV_0008", false, true));
			StartCoroutine(dxMan.Say("FGRV_0009", true, true));
			yield return StartCoroutine(dxMan.WaitForPause());
			fossegrim.SnapFingers();
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
		}
		
		// Restores the waterfall, closes the falls, shows the raft and sends hastyBeard to the
		// spot beside it, matching the raft layout OnEnter rebuilds.
		StartCoroutine(waterfall.FadeIn(defaultFadeTime));
		StartCoroutine(largeWaterDrops.FadeIn(defaultFadeTime));
		StartCoroutine(smallWaterDrops.FadeIn(defaultFadeTime));
		StartCoroutine(waterfall.CloseFalls(defaultFadeTime));
		StartCoroutine(hastyBeard.WalkTo(burlyMenUdrostWaterfallRaftWaypoints[2]));
		raft.Enable();
		raft.PlayAudio();
		StartCoroutine(raft.FadeIn(defaultFadeTime));
		StartCoroutine(burlyMask.TransitionMaskColor(maskColor, defaultFadeTime, false));
		StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));
		// The scene waits for the crossfade back to the waterfall music at the closed-falls level
		// before clearing the reveal channels.
		yield return StartCoroutine(mxMan.CrossFade(mxGiftRevealConversation, mxWaterfall, waterfallMXVolume, true, 2, true));
		fossegrim.RestState();
		mxMan.EmptyChannel(mxGiftRevealConversation);
		mxMan.EmptyChannel(mxGiftReveal);
		inputMan.SetLayerMaskToDefaultPlusUI();
		// Setting this flag makes the next opening of the falls run Scene_FossegrimRedux, and
		// makes later entries rebuild the raft layout.
		roomState["raftRevealed"] = true;
		// The player can now either touch the raft or open the waterfall again.
		StartCoroutine(WaterfallControl());
	}

	IEnumerator Scene_TheRaft()
	{
		// Input stays off for the rest of the scene, so the raft touch and the waterfall drag
		// cannot restart anything.
		inputMan.DisableInput();
		raft.PlayAudioClip(sfxRaftBob, false);
		// A 10-unit dip and return, each taking 7/30 of a second.
		yield return StartCoroutine(raft.MoveTo(new Vector2(raft.X, raft.Y-10), 7f/30, burlyCurves.EaseOut, false));
		yield return StartCoroutine(raft.MoveTo(new Vector2(raft.X, raft.Y+10), 7f/30, burlyCurves.EaseIn, false));
		yield return new WaitForSeconds(0.5f);
		hastyBeard.FaceDirection(Actor.Facing.Right);
		yield return new WaitForSeconds(2/3f);
		// hastyBeard and steadyBeard board without waiting. Only braveBeard, who boards last, is
		// awaited.
		StartCoroutine(HopOntoRaft(hastyBeard, 2));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(HopOntoRaft(steadyBeard, 0));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		yield return StartCoroutine(HopOntoRaft(braveBeard, 1));
		udrostCave.Disable();
		fossegrim.Disable();
		// steadyBeard's steps are swapped for paddling sounds.
		steadyBeard.SetFootsteps(sfxRaftPaddling);
		steadyBeard.SetAnimatorBool("HasPaddle_Raft", true, true, 0);
		steadyBeard.SetAnimatorBool("IsPaddling_Raft", true, true, 0);
		StartCoroutine(raft.MoveTo(new Vector2(raft.X+50, raft.Y-50), 1, burlyCurves.EaseIn, false));
		StartCoroutine(braveBeard.TransitionToColor(introSilhouetteColor, 1));
		yield return new WaitForSeconds(0.5f);
		StartCoroutine(mxMan.FadeOut(mxWaterfall, 4, true, true));
		StartCoroutine(waterfall.FadeOutSound(4));
		// The mask drifts off over 4 seconds while MoveWaterfallWithMask keeps the waterfall
		// attached to it.
		StartCoroutine(burlyMask.MoveTo(new Vector2(-2180.5f, 1536), 4, false));
		IEnumerator ieMoveWaterfallWithMask = MoveWaterfallWithMask();  //keep handle on this so can stop early
		StartCoroutine(ieMoveWaterfallWithMask);
		yield return new WaitForSeconds(0.5f);
		// The half-second wait plus the 3.5-second move add up to the mask's 4 seconds. The
		// follower is then stopped so it does not outlive the move.
		yield return StartCoroutine(raft.MoveTo(new Vector2(0, -213.5f), 3.5f, false));
		if(ieMoveWaterfallWithMask!=null){
			StopCoroutine(ieMoveWaterfallWithMask);
			ieMoveWaterfallWithMask=null;
		}
		mxMan.Play(mxNight, true);
		yield return StartCoroutine(dxMan.Say("RAFT_0001", true, true));
		StartCoroutine(mxMan.FadeIn(sfxOpenSeaNightAmbience, 0.4f, 2, true));
		burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Left);
		steadyBeard.SetAnimatorBool("IsPaddling_Raft", false, false, 0);
		yield return new WaitForSeconds(2);
		// The room is not left until steadyBeard's animator has reached the resting paddle state.
		yield return StartCoroutine(steadyBeard.WaitForAnimatorState("Rest-Paddle_Raft"));
		burlyMen.PartialReset = true;
		// This runs before VisitedPaths is written, so the event still holds the earlier cycles'
		// values.
		SendAnalyticsEvent(true);
		stateMan.VisitedPaths["udrostRaft"]=true;
		stateMan.VisitedScenes["TheUdrost"]=true;
		// Records the raft ending for the next room.
		stateMan.SetValue("SjoormEncounter","aboveRaft",true);
		yield return StartCoroutine(LoadRoom("Sjoorm Encounter"));
	}
	
	/// <summary>
	/// Reached by opening the falls after the raft was shown. Input is disabled, the spirit speaks,
	/// and the island sinks with the crew.
	/// </summary>
	IEnumerator Scene_FossegrimRedux()
	{
		inputMan.DisableInput();
		waterfall.SetToOpen();
		StartCoroutine(waterfall.FadeOut(defaultFadeTime));
		StartCoroutine(largeWaterDrops.FadeOut(defaultFadeTime));
		StartCoroutine(smallWaterDrops.FadeOut(defaultFadeTime));
		// The raft fades with the waterfall here, and it is disabled under the full-screen colour
		// further down.
		StartCoroutine(raft.FadeOut(defaultFadeTime));
		StartCoroutine(burlyMask.TransitionMaskColor(introSilhouetteColor, defaultFadeTime, false));
		yield return StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));
		fossegrim.RaiseArms(false);
		StartCoroutine(dxMan.Say("FGRX_0001", false, true));
		yield return StartCoroutine(dxMan.WaitForPause());
		fossegrim.LookDown();
		StartCoroutine(mxMan.FadeOut(mxWaterfall, 0.5f, true, true));
		mxMan.Play(mxAngry, false);
		fossegrim.LowerArms();
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		// A full-screen colour hides the camera jump and the swap of scene pieces below it.
		yield return StartCoroutine(burlyMask.FadeInFullScreenColor(introSilhouetteColor, defaultFadeTime));
		StartCoroutine(dxMan.Shake(5, camera.MoveSpeed, true));
		StartCoroutine(mxMan.FadeIn(sfxRumble, 0.5f, defaultFadeTime, true));
		StartCoroutine(waterfall.FadeOutSound(defaultFadeTime));
		yield return StartCoroutine(dxMan.Say("FGRX_0002", false, true));
		// Resets to the sinking view at normal zoom, undoing the close-up scale set on entry.
		camera.Position2D = cameraUdrostSinkWaypoint;
		camera.OrthographicSize = camera.NormalZoomSize;
		StartCoroutine(camera.Shake(5, camera.MoveSpeed, true));
		raft.Disable();
		fossegrim.Disable();
		udrostCave.Disable();
		udrost.Enable();
		udrost.SinkingMode();
		water.Disable();
		narrativeWater.Enable();
		depthGradient.Show();
		depthGradient.SetColor(introSilhouetteColor, false);
		introSilhouetteColor.a = 0.75f;
		burlyMask.Hide();
		// Parenting the crew to Udrost makes them sink with it. OnExit only reparents individual
		// beards whose parent is not burlyMen.
		burlyMen.SetParent(udrost, true);
		StartCoroutine(FadeInSound(defaultFadeTime));
		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(defaultFadeTime));
		waterfall.Disable();
		StartCoroutine(dxMan.Say("FGRX_0003", true, true));
		yield return StartCoroutine(dxMan.WaitForCompleteLine());
		StartCoroutine(mxMan.FadeOut(sfxRumble, 6, true, true));
		// The rumble fades over 6 seconds while Udrost sinks over 7.
		yield return StartCoroutine(udrost.Sink(7));
		yield return new WaitForSeconds(1);
		camera.StopShaking();
		dxMan.StopShaking();
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		mxMan.Play(mxUnderwater, true);
		underwaterOverlayFG.Enable();
		underwaterOverlayBG.Enable();
		// The room's own sound fades over 2 seconds while the underwater overlays and ambience
		// come in.
		StartCoroutine(FadeOutSound(2, false));
		StartCoroutine(underwaterOverlayFG.FadeTo(0.5f, 2));
		StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.5f, 2, true));
		yield return StartCoroutine(underwaterOverlayBG.FadeIn(2));
		camera.StopShaking();
		dxMan.StopShaking();
		mxMan.EmptyChannel(mxAngry);
		// Sent before VisitedPaths is written, as in the raft ending.
		SendAnalyticsEvent(false);
		stateMan.VisitedPaths["udrostSink"]=true;
		stateMan.VisitedScenes["TheUdrost"]=true;
		// Records the sinking ending for the next room.
		stateMan.SetValue("SjoormEncounter","belowWispsUdrostLeviathanMermaids",true);
		yield return StartCoroutine(LoadRoom("Sjoorm Encounter"));
	}
	
	#endregion
}
