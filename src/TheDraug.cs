using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
// TheDraug
//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
// - Object containing the Draug room and its characters' script.
//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

public class TheDraug : Room
{
	const float burlyXPadAmount = 20.0f;

	[SerializeField] bool hasLanded = false;
	[SerializeField] bool timeHasPassed = false;
	[SerializeField] bool inRace = false;
	[SerializeField] Draug draug = null;
	[SerializeField] SeaWater seaWater = null;
	[SerializeField] BurlyObject fog = null;
	[SerializeField] Collider2D[] raceZones = null;
	[SerializeField] Prop startObjects = null;
	[SerializeField] Prop cliffStart = null;
	[SerializeField] Prop cliffsLoop_01 = null;
	[SerializeField] Prop cliffsLoop_02 = null;
	[SerializeField] BurlyObject[] cliffObjects = null;
	[SerializeField] BurlyObject mountain = null;
	[SerializeField] BurlyObject loopOneFill = null;
	[SerializeField] BurlyObject loopTwoFill = null;
	[SerializeField] Prop cliffsEnd = null;
	[SerializeField] AudioClip sfxOpenSeaAmbience = null;
	[SerializeField] AudioClip sfxBarrelsSplash = null;
	[SerializeField] AudioClip sfxBarrelRoll = null;
	[SerializeField] AudioClip sfxSnoring = null;
	[SerializeField] AudioClip sfxWakeUp = null;
	[SerializeField] AudioClip mxSwimming = null;
	[SerializeField] AudioClip mxDraugReveal = null;
	[SerializeField] AudioClip mxDraugConversation = null;
	[SerializeField] AudioClip mxRaceIntroAndLoop = null;
	[SerializeField] AudioClip mxRaceLoop = null;
	[SerializeField] AudioClip mxRaceLose = null;
	[SerializeField] AudioClip mxRaceWin = null;

	BoxCollider2D[] burlyColliders = null;
	Collider2D draugCollider = null;
	TouchListener draugTouch = null;
	TouchListener hastyTouch = null;
	TouchListener braveTouch = null;
	TouchListener steadyTouch = null;
	Actor[] brothersBeard = null;
	Actor steadyBeard = null, braveBeard = null, hastyBeard = null;

	bool allPaddling = false, burlyMenMovingToLead = false, floatingWithCurrent = false, hasPreviouslyVisitedDraug = false, hasSeenDraug = false, haveStartedPaddling = false, raceActive = false, facingLeft = false, raceIntroMusicFinished = false;
	/// <summary>
	/// Filled by BurlyMenInLead; DraugInLead reads it without refreshing it.
	/// </summary>
	bool[] burlyMenInLead = new bool[3];
	bool steadyBeardSwimming = false, braveBeardSwimming = false, hastyBeardSwimming = false;
	float burlyWidth = 0.0f, burlyXExtent = 0.0f;
	float cameraCloseSizePercentage = 0.25f, camLeftBound = 0.0f, camRightBound = 0.0f;
	float draugXExtent = 0.0f, draugXOffset = 0.0f;
	/// <summary>
	/// Float Random.Range includes both ends, so placements land within 10 units either side of a
	/// zone centre.
	/// </summary>
	float[] movementRange = { -10.0f, 10.0f };
	float originalBGCloudsY = 0.0f, originalFGCloudsY = 0.0f;
	IEnumerator ieMoveMountains = null, ieScrollBackground = null, ieStartMenPaddling = null, ieTurnLeft = null, ieTurnRight = null, ieWatchRaceIntroMusic = null;

	int currentZone = 0, previousZone = 0;
	Vector2 normalBurlyColliderOffset;
	Vector3 normalBurlyColliderSize;
	Vector2 raceBurlyColliderOffset = new Vector2(5.0f, 50.0f);
	Vector3 raceBurlyColliderSize = new Vector3(370.0f, 448.0f, 1.0f);
	Vector2 draugConversationWaypoint, draugOffscreenWaypoint, draugLoseWaypoint, draugLoseConversationWaypoint, draugRandomMaxWaypoint, draugWinWaypoint;
	Vector2[] burlyMenHighWaypoints = { new Vector2(15.125f, 250.0f), new Vector2(-92.375f, 309.0f), new Vector2(92.625f, 335.0f) };
	Vector2[] burlyUnderwaterWaypoints = { new Vector2(15.125f, -275.0f), new Vector2(-92.375f, -275.0f), new Vector2(92.625f, -275.0f) };
	Vector2[] burlyFloatingWaypoints = { new Vector2(15.125f, -259.0f), new Vector2(-92.375f, -259.0f), new Vector2(92.625f, -259.0f) };
	Vector2[] burlyTimePassageFloatingWaypoints = { new Vector2(6.375f, -259.0f), new Vector2(-94.875f, -259.0f), new Vector2(95.125f, -259.0f) };
	Vector2[] burlyDraugWaypoints = { new Vector2(6.375f, -259.0f), new Vector2(157.310006f, -259.0f), new Vector2(95.125f, -259.0f) };
	Vector2[] burlyRaceStartWaypoints = { new Vector2(15.0f, -259.0f), new Vector2(154.0f, -259.0f), new Vector2(423.0f, -259.0f) };
	Vector2[] burlyLoseWaypoints = { new Vector2(97.0f, -259.0f), new Vector2(175.0f, -259.0f), new Vector2(233.0f, -259.0f) };
	Vector2[] burlyWinWaypoints = { new Vector2(227.0f, -259.0f), new Vector2(306.0f, -259.0f), new Vector2(391.0f, -259.0f) };
	Vector2[] burlyWinConversationWaypoints = { new Vector2(267.0f, -259.0f), new Vector2(346.0f, -259.0f), new Vector2(500.5f, -259.0f) };
	Vector2[] burlyWinEndWaypoints = { new Vector2(1243.25f, -259.0f), new Vector2(1303.0f, -259.0f), new Vector2(1379.50f, -259.0f) };
	Vector2[] burlyMaelstromWaypoints = { new Vector2(-272.5f, -269.5f), new Vector2(-33.5f, -269.5f), new Vector2(272.5f, -269.5f) };
	Vector2 steadyTiredFloatingWaypoint = new Vector2(-14.875f, -259.0f);
	Vector2 steadyBeardRearWaypoint = new Vector2(-96.0f, -259.0f);
	Vector2 braveBeardRearWaypoint = new Vector2(-61.0f, -259.0f);
	Vector2 hastyBeardRearWaypoint = new Vector2(-1.0f, -259.0f);
	Vector2 hastyBeardLeadWaypoint = new Vector2(423.0f, -259.0f);
	Vector2 burlyManOffscreenWaypoint = new Vector2(-196.0f, -259.0f);
	Vector2 cameraSkyfallWaypoint = new Vector2(0.0f, -192.0f);
	Vector2 cameraDraugConversationWaypoint = new Vector2(155.0f, -192.0f);
	Vector2 cameraRaceStartWaypoint = new Vector2(233.0f, -192.0f);
	Vector2 cameraLoseWaypoint = new Vector2(363.0f, -192.0f);
	Vector2 cameraWinWaypoint = new Vector2(381.0f, -192.0f);
	Vector2 cameraWinEndWaypoint = new Vector2(710.75f, -192.0f);
	Vector2 maskHighWaypoint = new Vector2(0.0f, 1536.0f);


	/// <summary> Use this for any initialization you need to do before any OnEnter()s.</summary>
	protected override void Start()
	{
		base.Start();

		brothersBeard = burlyMen.BrothersBeard;
		steadyBeard = burlyMen.SteadyBeard;
		braveBeard = burlyMen.BraveBeard;
		hastyBeard = burlyMen.HastyBeard;
		draugCollider = draug.ObjectCollider;
		draugTouch = draug.GetComponent<TouchListener>();
		burlyColliders = new BoxCollider2D[] { steadyBeard.GetComponent<BoxCollider2D>(), braveBeard.GetComponent<BoxCollider2D>(), hastyBeard.GetComponent<BoxCollider2D>() };
		// The normal collider shape is read from Steady only and later restored to all three, so
		// the three must share it.
		normalBurlyColliderOffset = burlyColliders[0].offset;
		normalBurlyColliderSize = burlyColliders[0].size;
		ieTurnRight = TurnRight();
		ieTurnLeft = TurnLeft();

		//
		// Assign movement speed for the characters
		//

		burlyMen.MoveSpeed = camera.MoveSpeed * cameraCloseSizePercentage;
		burlyMen.ShowBarrels(true);
		burlyMen.SetFootsteps(footsteps);
		draug.MoveSpeed = burlyMen.MoveSpeed;
		// Horizontal gap between the draug's collider centre and its position. Race placement
		// subtracts it so the collider, not the pivot, lands on a zone centre.
		draugXOffset = draugCollider.bounds.center.x - draug.X;
		// All draug waypoints share the draug's starting height.
		draugConversationWaypoint = new Vector2(183.0f, draug.Y);
		draugOffscreenWaypoint = new Vector2(-296.0f, draugConversationWaypoint.y);
		draugLoseWaypoint = new Vector2(83.0f, draugConversationWaypoint.y);
		draugLoseConversationWaypoint = new Vector2(373.0f, draugConversationWaypoint.y);
		draugWinWaypoint = new Vector2(264.0f, draugConversationWaypoint.y);

		cliffsEnd.Disable();
		// Zooms to 25% of the orthographic size; the same factor scales the speeds above and the
		// bounds set in OnEnter.
		camera.OrthographicSize *= cameraCloseSizePercentage;
	}

	/// <summary> OnEnter is called when the player enters the room </summary>
	protected override void OnEnter()
	{
		base.OnEnter();

		// Runs before any roomState read, so the inspector flags choose the starting scene. It
		// only ever sets flags true.
		if (burlyEngine.TestBuild)
		{
			DebugOptions();
		}

		// Check to see if the player has previously visited the Draug
		if ((bool)stateMan.VisitedPaths["lostDraugRace"] || (bool)stateMan.VisitedPaths["wonDraugRace"])
		{
			hasPreviouslyVisitedDraug = true;
		}

		// Start the ambient open sea audio
		if (stateMan.PreviousRoom != "WhaleHatch")
		{
			mxMan.Play(sfxOpenSeaAmbience, true);
		}
		if ((bool)roomState["inRace"])
		{
			// If the player left the game during the race, start the player off at the race
			StartAtRace();
		}
		else
		{
			// Hide the burly mask and position the burly men
			burlyMask.PlaceCameraAtWaypoint("Barrels at Sea");
			// Bounds are scaled by the same factor as the zoom made in Start.
			camera.SetBounds(roomLeftBound * cameraCloseSizePercentage, roomRightBound * cameraCloseSizePercentage);
			burlyMask.controllingBurlyMen = false;
			burlyMask.returnToCurrentWaypoint = true;
			// Resume order is skyfall, then landed, then drifting. hasLanded and timeHasPassed are
			// written only when their scene finishes.
			if (!((bool)roomState["hasLanded"]))
			{
				// Start the player at the skyfall
				fog.LocalYScale = 0.4f;
				StartCoroutine(Scene_Skyfall());
			}
			else if (!((bool)roomState["timeHasPassed"]))
			{
				// Start the player with the large disembark
				fog.LocalYScale = 0.4f;
				StartAtLanded();
			}
			else
			{
				// Start the player at the time passing
				StartAtDrifting();
			}
		}
	}

	/// <summary> OnExit is called when the player exits the room </summary>
	protected override void OnExit()
	{
		base.OnExit();

		// Also runs when no race began; the listener null checks below cover that.
		DisableTouchEvents();
		mxMan.EmptyChannel(CurrAudioClip);
	}

	/// <summary> OnTouch_Draug is called when the player touches the Draug </summary>
	void OnTouch_Draug(TouchInfo touch)
	{
		if (touch.Phase == TouchPhase.Began)
		{
			// The player has touched Draug, push him back
			previousZone = GetActorZone(draugCollider);
			draug.StopPaddling();
			// The draug heads to the offscreen waypoint and SwimBackOnscreen runs when that move
			// completes. previousZone keeps the zone he was grabbed from for ZoneDefense.
			StartCoroutine(FloatToWaypoint(draug, draugOffscreenWaypoint, SwimBackOnscreen(draug, draugCollider, draugLoseWaypoint)));
		}
		else if (touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled)
		{
			// The player has let go of Draug, reengage his movement and have him find a new area to float to
			draug.CancelMove();
			// On release he paddles again and ZoneDefense re-seats him.
			draug.Paddle();

			ZoneDefense(draug, draugCollider);
		}
	}

	/// <summary> OnTouch_SteadyBeard is called when the player touches Steady </summary>
	void OnTouch_SteadyBeard(TouchInfo touch)
	{		
		OnTouch_BurlyMan(touch.Phase, steadyBeard, burlyColliders[0], steadyBeardRearWaypoint);
	}

	/// <summary> OnTouch_BraveBeard is called when the player touches Brave </summary>
	void OnTouch_BraveBeard(TouchInfo touch)
	{		
		OnTouch_BurlyMan(touch.Phase, braveBeard, burlyColliders[1], braveBeardRearWaypoint);
	}

	/// <summary> OnTouch_HastyBeard is called when the player touches Hasty </summary>
	void OnTouch_HastyBeard(TouchInfo touch)
	{		
		OnTouch_BurlyMan(touch.Phase, hastyBeard, burlyColliders[2], hastyBeardRearWaypoint);
	}

	/// <summary> OnTouch_BurlyMan is called when the player touches one of the Burly Bros </summary>
	/// <param name="phase"> the phase the touch is in </param>
	/// <param name="actor"> the burly man being touched </param>
	/// <param name="collider"> the collider of the burly man being touched </param>
	/// <param name="rearWaypoint"> the waypoint that put the burly man back in the race if pushed out </param>
	void OnTouch_BurlyMan(TouchPhase phase, Actor actor, Collider2D collider, Vector2 rearWaypoint)
	{
		if (phase == TouchPhase.Began)
		{
			// The player has touched a Burly Man so careen him toward Draug and push off of him
			previousZone = GetActorZone(collider);
			// Stops his swim animation while he is held; release restarts it.
			StartCoroutine(Swim(actor, false));
			StartCoroutine(FloatToWaypoint(actor, burlyManOffscreenWaypoint, SwimBackOnscreen(actor, collider, rearWaypoint)));
		}
		else if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
		{
			// The player has let go of the burly man, swim him back towards the rear of the race but not as far as he was simming
			actor.CancelMove();
			StartCoroutine(Swim(actor, true));
			ZoneDefense(actor, collider);
		}
	}

	/// <summary> GetActorZone returns the race zone that the actor is currently in </summary>
	/// <param name="collider"> the collider of the actor in the race </param>
	int GetActorZone(Collider2D collider)
    {
		// Returns the first zone whose area holds the collider's centre. A centre outside every
		// zone also gives 0, so it is treated as zone 0.
		for (int i = 0; i < raceZones.Length; i++)
		{
			if (raceZones[i].OverlapPoint(collider.bounds.center))
			{
				return i;
			}
		}

		return 0;
    }

	/// <summary> 
	/// DebugOptions toggles flags for the various scene choices the player could have made
	/// </summary>
	void DebugOptions()
	{
		// Set all of the options depending on which scene in this level we are in
		if (hasLanded)
			roomState["hasLanded"] = true;
		if (timeHasPassed)
			roomState["timeHasPassed"] = true;
		if (inRace)
			roomState["inRace"] = true;
	}

	/// <summary>
	/// The callers update VisitedPaths only after this, so the "previously" fields describe earlier
	/// runs, not this one.
	/// </summary>
	void SendAnalyticsEvent(bool lostRace = false)
	{
		this.analyticsEventData = new Dictionary<string, object> { 
			{ "lostRaceThisCycle", lostRace } , 
			{ "wonRaceThisCycle", !lostRace } , 
			{ "previouslyLostDraugRace", stateMan.GetValue("VisitedPaths", "lostDraugRace") } , 
			{ "previouslyWonDraugRace", stateMan.GetValue("VisitedPaths", "wonDraugRace") } 
		};

		stateMan.AnalyticsEvent("finishedDraugRace", analyticsEventData);
	}

	void StartMusic()
	{
		mxMan.Play(mxSwimming, true);
	}

	IEnumerator EnterNarrative()
	{
		// The sea's dialogue state fades alongside the base transition; only the base one is
		// awaited.
		StartCoroutine(seaWater.TransitionToDXState(defaultFadeTime));
		yield return StartCoroutine(base.EnterNarrative());
	}

	IEnumerator ExitNarrative()
	{
		StartCoroutine(seaWater.TransitionToNormalState(defaultFadeTime));
		yield return StartCoroutine(base.ExitNarrative());
	}

	#region Start Functions

	/// <summary> ExitToCredits fades out the music and transitions to credits</summary>
	IEnumerator ExitToCredits()
	{
		// The music fade is not awaited; the room loads once the screen colour has fully faded in.
		StartCoroutine(mxMan.FadeOut(2.0f, true));
		yield return StartCoroutine(burlyMask.FadeInFullScreenColor());
		stateMan.LoadAndActivateRoom("Credits");
	}

	/// <summary> StartAtLanded starts the player in the scene where she just landed in the water</summary>
	void StartAtLanded()
	{
		burlyMen.SetPositions(burlyFloatingWaypoints, false);
		steadyBeard.FaceDirection(Actor.Facing.Left);
		StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.2f / 1.5f, true));
		StartCoroutine(SwimForABit());
	}

	/// <summary> StartAtDrifting starts the player in the scene where they have rested and are drifting in the Sea</summary>
	void StartAtDrifting()
	{
		mountain.Disable();
		burlyMen.SetPositions(burlyTimePassageFloatingWaypoints, false);
		StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.2f / 1.5f, true));
		braveBeard.SetAnimatorBool("IsSleeping", true);
		StartCoroutine(BobWhileSleeping());
		braveBeard.PlayAudioClip(sfxSnoring, true);

		// Escape the camera from the mask
		floatingWithCurrent = true;
		StartCoroutine(PlayerLook());
	}

	/// <summary>
	/// Each pass moves Brave +0.3, +0.3, +0.15, -0.3, -0.45, -0.15, -0.15, +0.3, two frames apart.
	/// The steps sum to zero, so he is back at his start every 16 frames; any edit must keep that
	/// sum at zero or he drifts.
	/// </summary>
	IEnumerator BobWhileSleeping()
	{
		float originalY = braveBeard.Y;
		while(braveBeard.GetAnimatorBool("IsSleeping"))
		{
			yield return null;
			yield return null;
			braveBeard.Y += 0.3f;
			yield return null;
			yield return null;
			braveBeard.Y += 0.3f;
			yield return null;
			yield return null;
			braveBeard.Y += 0.15f;
			yield return null;
			yield return null;
			braveBeard.Y -= 0.30f;
			yield return null;
			yield return null;
			braveBeard.Y -= 0.45f;
			yield return null;
			yield return null;
			braveBeard.Y -= 0.15f;
			yield return null;
			yield return null;
			braveBeard.Y -= 0.15f;
			yield return null;
			yield return null;
			braveBeard.Y += 0.30f;
		}
		// Restores the exact start height, whichever step the loop ended on.
		braveBeard.Y = originalY;
	}

	/// <summary> StartAtRace starts the player right in the middle of the race </summary>
	void StartAtRace()
	{
		camera.ignoreBounds = true;
		camera.Position2D = cameraRaceStartWaypoint;
		burlyMask.SetToMax();
		burlyMask.canDrag = false;
		draug.Flip();
		draug.Position2D = draugConversationWaypoint;
		burlyMen.SetAnimatorBool("InWater", true, true);
		burlyMen.UpdateAnimator();
		burlyMen.UpdateAnimator();
		steadyBeard.Position2D = burlyRaceStartWaypoints[0];
		braveBeard.Position2D = burlyRaceStartWaypoints[1];
		// hastyBeardLeadWaypoint is the same point as burlyRaceStartWaypoints[2].
		hastyBeard.Position2D = hastyBeardLeadWaypoint;
		mxMan.Play(mxRaceLoop, true);
		StartCoroutine(Scene_TheRace());
	}

	/// <summary> SwimForABit has the Burly men swim for a little while </summary>
	IEnumerator SwimForABit()
	{
		StartMusic();
		ieMoveMountains = MoveMountains();
		StartCoroutine(ieMoveMountains);
		StartCoroutine(PlayerLook());

		while(!haveStartedPaddling)
		{
			yield return null;
		}

		float elapsedTime = 0.0f;
		// The 12 seconds count only while the brothers face right, so looking back pauses the
		// clock. The scene then also waits for them to face right again.
		while(elapsedTime < 12.0f)
		{
			if(burlyMen.FacingRight)
			{
				elapsedTime += DeltaTime;
			}
			yield return null;
		}

		while(!burlyMen.FacingRight)
		{
			yield return null;
		}

		StartCoroutine(Scene_TimePassage());
	}

	IEnumerator MoveMountains()
	{
		while(true)
		{
			// The mountain slides 60 units per second only while the brothers paddle forward. The
			// loop never ends on its own and is stopped in Scene_TimePassage.
			if(!facingLeft && haveStartedPaddling)
			{
				mountain.X -= 60.0f * Time.deltaTime;
			}
			yield return null;
		}
	}

	/// <summary> StartMenPaddling initializes the paddling </summary>
	IEnumerator StartMenPaddling()
	{
		// Set first so PlayerLook does not start this routine again next frame; MoveMountains also
		// waits on it.
		haveStartedPaddling = true;

		hastyBeard.SetAnimatorBool("Walk", true);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

		steadyBeard.FaceDirection(Actor.Facing.Right);
		steadyBeard.SetAnimatorBool("Walk", true);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

		braveBeard.SetAnimatorBool("Walk", true);
		// Set only after all three are paddling; TurnLeft checks it before cancelling this
		// routine.
		allPaddling = true;
	}

	#endregion


	#region Player Function

	/// <summary> PlayerLook captures the player's taps and changes the scene according to tap location </summary>
	IEnumerator PlayerLook()
	{
		inputMan.EnableInput();

		// Keeps running while the pause menu is open. Disabling input, which the scene coroutines
		// do first, ends it.
		while (inputMan.InputActive || PauseMenu.Active)
		{
			if (camera.IsMoving)
			{
				// Turning back is only allowed with the camera left of the skyfall x.
				if(!facingLeft && camera.MoveDirection == Vector2.left && camera.X < cameraSkyfallWaypoint.x)
				{
					// TurnLeft and TurnRight null each other's handle when they stop it, so a
					// fresh iterator is made here.
					if(ieTurnLeft == null)
					{
						ieTurnLeft = TurnLeft();
					}
					StartCoroutine(ieTurnLeft);
				}
				else if(facingLeft && camera.MoveDirection == Vector2.right)
				{
					if(ieTurnRight == null)
					{
						ieTurnRight = TurnRight();
					}
					StartCoroutine(ieTurnRight);
				}
				else if(!floatingWithCurrent && !haveStartedPaddling && !facingLeft && camera.X > cameraSkyfallWaypoint.x)
                {
					ieStartMenPaddling = StartMenPaddling();
					StartCoroutine(ieStartMenPaddling);
                }
			}
			else if(floatingWithCurrent && camera.AtRightBound)
            {
				StartCoroutine(Scene_DraugReveal());
            }

			yield return null;
		}
	}

	/// <summary> TurnLeft flips the burly men around </summary>
	IEnumerator TurnLeft()
    {
        // The staggered paddling start is cancelled only if it has not yet reached all three
        // brothers.
        if (!allPaddling && ieStartMenPaddling != null)
        {
			StopCoroutine(ieStartMenPaddling);
			ieStartMenPaddling = null;
        }

		if(ieTurnRight != null)
		{
			StopCoroutine(ieTurnRight);
			ieTurnRight = null;
		}

        facingLeft = true;

        // After the time passage Brave is left as he is, since that stage sets him sleeping.
        if (!((bool)roomState["timeHasPassed"]))
        {
            braveBeard.FaceDirection(Actor.Facing.Left);
            braveBeard.SetAnimatorBool("Walk", false, true);
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        }

        steadyBeard.FaceDirection(Actor.Facing.Left);
        steadyBeard.SetAnimatorBool("Walk", false, true);
        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

        hastyBeard.FaceDirection(Actor.Facing.Left);
        hastyBeard.SetAnimatorBool("Walk", false, true);
    }

	/// <summary> TurnRight flips the burly men around </summary>
	IEnumerator TurnRight()
    {
		if(ieTurnLeft != null)
		{
			StopCoroutine(ieTurnLeft);
			ieTurnLeft = null;
		}

		facingLeft = false;

		hastyBeard.FaceDirection(Actor.Facing.Right);
		// Paddling resumes only if it had begun and time has not passed; after that the brothers
		// only turn.
		if(haveStartedPaddling && !((bool)roomState["timeHasPassed"]))
		{ 
			hastyBeard.SetAnimatorBool("Walk", true, true); 
		}
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

		steadyBeard.FaceDirection(Actor.Facing.Right);
		if(haveStartedPaddling && !((bool)roomState["timeHasPassed"]))
		{ 
			steadyBeard.SetAnimatorBool("Walk", true, true); 
		}
		if (!((bool)roomState["timeHasPassed"]))
		{
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

			braveBeard.FaceDirection(Actor.Facing.Right);
			if(haveStartedPaddling)
			{ 
				braveBeard.SetAnimatorBool("Walk", true, true); 
			}
		}
	}

	/// <summary> ScrollBackground moves the background clouds and cliffs to create the illusion that time is going by very quickly</summary>
	IEnumerator ScrollBackground()
	{
		bool firstLoop = true;
		cliffsLoop_02.Enable();
		float distanceBetweenLoops = cliffsLoop_02.X - cliffsLoop_01.X;
		Vector2 loopTwoDestPosition = new Vector2(camera.X, cliffsLoop_02.Y);
		Vector2 loopOneDestPosition = new Vector2(loopTwoDestPosition.x - distanceBetweenLoops, cliffsLoop_01.Y);
		// Two cliff loops leapfrog. Both slide left until loop two reaches the camera's x; then
		// loop one jumps to loop two's x plus their spacing, and the fields swap. With loops 800
		// apart, loop one lands 800 right of the camera. raceActive is checked only between
		// passes, and EndRace stops the routine mid-pass.
		while(raceActive)
		{
			// Duration is distance over twice the camera speed, so 800 units at speed 100 takes 4
			// seconds.
			StartCoroutine(cliffsLoop_01.MoveTo(loopOneDestPosition, Vector2.Distance(cliffsLoop_01.Position2D, loopOneDestPosition) / (2.0f * camera.MoveSpeed)));
			yield return StartCoroutine(cliffsLoop_02.MoveTo(loopTwoDestPosition, Vector2.Distance(cliffsLoop_02.Position2D, loopTwoDestPosition) / (2.0f * camera.MoveSpeed)));
			// startObjects are disabled once, after the first pass.
			if (firstLoop)
			{
				firstLoop = false;
				startObjects.Disable();
			}
			cliffsLoop_01.X = cliffsLoop_02.X + distanceBetweenLoops;
			Prop cliffsLoopSwap = cliffsLoop_02;
			cliffsLoop_02 = cliffsLoop_01;
			cliffsLoop_01 = cliffsLoopSwap;
			loopTwoDestPosition.x = camera.X;
			loopOneDestPosition.x = loopTwoDestPosition.x - distanceBetweenLoops;
		}
	}

	#endregion


	#region Functions used to swim or float the Burly men and Draug

	/// <summary> EnableTouchEvents attaches touch listeners to the characters the player can place in the race and makes
	/// their colliders larger so they're easier to touch </summary>
	void EnableTouchEvents()
	{
		//
		// Turn on character collider triggers so they can be grabbed and moved to new positions. They must have a collider to
		// be a draggable object.
		//

		// Set the colliders to be clickable; expand them to be easier to click.
		for (int i = 0; i < 3; i++)
		{
			// During the race the colliders become larger triggers. DisableTouchEvents restores
			// the shape saved in Start and layer 9.
			burlyColliders[i].isTrigger = true;
			burlyColliders[i].offset = raceBurlyColliderOffset;
			burlyColliders[i].size = raceBurlyColliderSize;
			brothersBeard[i].Layer = 0;
		}

		draugTouch.OnTouch = OnTouch_Draug;

		// Use the draug and burly men touch listeners to reposition them.
		draugTouch.focusWhenTouched = true;

		// Each race adds a new listener to each brother; DisableTouchEvents destroys them.
		steadyTouch = steadyBeard.gameObject.AddComponent<TouchListener>();
		steadyTouch.OnTouch = OnTouch_SteadyBeard;
		steadyTouch.focusWhenTouched = true;

		braveTouch = braveBeard.gameObject.AddComponent<TouchListener>();
		braveTouch.OnTouch = OnTouch_BraveBeard;
		braveTouch.focusWhenTouched = true;

		hastyTouch = hastyBeard.gameObject.AddComponent<TouchListener>();
		hastyTouch.OnTouch = OnTouch_HastyBeard;
		hastyTouch.focusWhenTouched = true;
	}

	/// <summary> DisableTouchEvents turns off the touch listeners and resets the burly men colliders back to normal </summary>
	void DisableTouchEvents()
	{
		//
		// Reset the burly men and draug collider to match the art for the reveal and transition scenes.
		//

		for(int i = 0; i < 3; i++)
		{ 
			burlyColliders[i].isTrigger = false; 
			burlyColliders[i].offset = normalBurlyColliderOffset; 
			burlyColliders[i].size = normalBurlyColliderSize; 
			brothersBeard[i].Layer = 9;
		}

		draugTouch.enabled = false;

		// Unity makes destroyed components compare equal to null, so a second call skips them.
		if (hastyTouch != null)
		{
			Destroy(hastyTouch);
		}
		if (braveTouch != null)
		{
			Destroy(braveTouch);
		}
		if (steadyTouch != null)
		{
			Destroy(steadyTouch);
		}
	}

	/// <summary> Swim starts or stops the floating/swimming animation of the Actor </summary>
	/// <param name="actor"> the actor to change the animation state of </param>
	/// <param name="startOrStop"> whether to start or stop the float/swim animation </param>
	IEnumerator Swim(Actor actor, bool startOrStop = true)
	{
		actor.SetAnimatorBool("Walk", startOrStop);

		yield return null;
	}
	
	/// <summary> FloatToWaypoint moves the actor to the waypoint while it is floating, you can call this as a co-routine </summary>
	/// <param name="actor"> the actor to move </param>
	/// <param name="newX"> the X coordinate of the waypoint to move to </param>
	IEnumerator FloatToWaypoint(Actor actor, float newX)
	{
		yield return StartCoroutine(FloatToWaypoint(actor, new Vector2(newX, actor.Y), null));
	}

	IEnumerator FloatToWaypoint(Actor actor, float newX, IEnumerator OnComplete)
	{
		yield return StartCoroutine(FloatToWaypoint(actor, new Vector2(newX, actor.Y), OnComplete));
	}

	IEnumerator FloatToWaypoint(Actor actor, Vector2 waypoint, IEnumerator OnComplete)
    {
		if(actor == draug)
		{
			yield return StartCoroutine(actor.MoveTo(waypoint, Vector2.Distance(actor.Position2D, waypoint) / actor.MoveSpeed, OnComplete, burlyCurves.EaseIn));
		}
		else
        {
			// Brothers float at 75% of their speed, so the same distance takes 4/3 as long: 150
			// units at speed 100 is 1.5 s for the draug and 2 s for a brother.
			yield return StartCoroutine(actor.MoveTo(waypoint, Vector2.Distance(actor.Position2D, waypoint) / (actor.MoveSpeed * 0.75f), OnComplete, burlyCurves.EaseIn));
		}
	}

	/// <summary> SwimBackOnscreen moves the actor back onscreen to a waypoint </summary>
	/// <param name="actor"> the actor base class to move </param>
	/// <param name="rearWaypoint"> a waypoint somewhere behind all of the burly men to start them from when falling off the screen </param>
	/// <param name="releaseFocus"> whether to release the input focus first </param>
	IEnumerator SwimBackOnscreen(Actor actor, Collider2D collider, Vector2 rearWaypoint, bool releaseFocus = true)
	{
		// Reset the camera to allow for automatic mask movement, swim the actor back on screen and resume camera movement,
		// this gives the effect that the character can be brought back onscreen to a default position
		if (releaseFocus)
		{
			inputMan.ReleaseFocus();
		}
		
		// Get the actor swimming again and have them slow down
		StartCoroutine(Swim(actor));

		ZoneDefense(actor, collider);

		yield return null;
	}

	/// <summary>
	/// Decides the race after every drop or release. BurlyMenInLead must run before DraugInLead,
	/// because it refreshes the burlyMenInLead flags that DraugInLead reads. If all three brothers
	/// are ahead the race is won, and if none are it is lost. A mixed field keeps racing and the
	/// racers are re-seated by zone.
	/// </summary>
	void ZoneDefense(Actor actor, Collider2D collider)
    {
        if (BurlyMenInLead())
        {
			StartCoroutine(Scene_Winners());
		}
		else if(DraugInLead())
        {
			StartCoroutine(Scene_Losers(actor));
        }
        else
        {
			currentZone = GetActorZone(collider);

			if (actor == draug)
            {
				// Make sure the burly men are not overlapping the race zone
				if(currentZone == 0)
                {
					currentZone++;
                }
				// Subtracting draugXOffset turns the wanted collider centre into a draug position.
				// With the collider centre 12 units right of draug.X and a zone centre at 200, the
				// draug goes to 188, plus jitter.
				StartCoroutine(FloatToWaypoint(actor, raceZones[currentZone].bounds.center.x - draugXOffset + UnityEngine.Random.Range(movementRange[0], movementRange[1])));
			}
			else
            {
				// A brother grabbed from zone 3 while the draug sits in zone 2 goes back to zone
				// 3, not to where he was dropped.
				if(previousZone == 3 && GetActorZone(draugCollider) == 2)
                {
					currentZone = previousZone;
                }
				else if(currentZone == previousZone && previousZone < 3)
                {
					for(int i = 0; i < burlyColliders.Length; i++)
					{
						if(burlyColliders[i] != collider && GetActorZone(burlyColliders[i]) == currentZone)
						{
							previousZone++;
							break;
						}
					}
                }
				StartCoroutine(FloatToWaypoint(actor, raceZones[currentZone].bounds.center.x + UnityEngine.Random.Range(movementRange[0], movementRange[1])));
			}

			// Each zone from the drop zone up to the zone the actor was grabbed from pushes one
			// occupant forward by a zone, so the others make room for the dropped racer. E.g. a
			// racer grabbed in zone 3 and dropped in zone 1 sends whoever is in zone 1 to zone 2
			// and whoever is in zone 2 to zone 3. The else-if chain moves at most one racer per
			// zone.
			for(int i = currentZone; i < previousZone; i++)
            {
				if(actor != steadyBeard && GetActorZone(burlyColliders[0]) == i)
                {
					StartCoroutine(FloatToWaypoint(steadyBeard, raceZones[i + 1].bounds.center.x + UnityEngine.Random.Range(movementRange[0], movementRange[1])));
				}
				else if(actor != braveBeard && GetActorZone(burlyColliders[1]) == i)
                {
					StartCoroutine(FloatToWaypoint(braveBeard, raceZones[i + 1].bounds.center.x + UnityEngine.Random.Range(movementRange[0], movementRange[1])));
				}
				else if(actor != hastyBeard && GetActorZone(burlyColliders[2]) == i)
                {
					StartCoroutine(FloatToWaypoint(hastyBeard, raceZones[i + 1].bounds.center.x + UnityEngine.Random.Range(movementRange[0], movementRange[1])));
				}
				else if(actor != draug && GetActorZone(draugCollider) == i)
				{
					StartCoroutine(FloatToWaypoint(draug, raceZones[i + 1].bounds.center.x - draugXOffset + UnityEngine.Random.Range(movementRange[0], movementRange[1])));
				}
			}
		}
	}

	// True if burly men are in the lead.
	bool BurlyMenInLead()
	{
		// Right edges are compared, and a brother exactly level with the draug's edge does not
		// count as ahead. Mixed results leave both this and DraugInLead false.
		for (int i = 0; i < 3; i++)
		{
			if(burlyColliders[i].bounds.max.x > draugCollider.bounds.max.x)
            {
				burlyMenInLead[i] = true;
            }
			else
            {
				burlyMenInLead[i] = false;
            }
		}

		if (burlyMenInLead[0] && burlyMenInLead[1] && burlyMenInLead[2])
		{
			return true;
		}

		return false;
	}

	// True if the Draug is in the lead.
	bool DraugInLead()
	{
		if (!burlyMenInLead[0] && !burlyMenInLead[1] && !burlyMenInLead[2])
		{
			return true;
		}

		return false;
	}

	/// <summary> RandomlyMoveRacers will move the stationary racing characters to the left or to the right in the lead </summary>
	void RandomlyMoveRacers()
    {
		// Avoid race ties by keeping the characters in their own zones
		if (UnityEngine.Random.Range(1, 61) == 1)
		{
			Actor randomActor = GetRandomActor();

			// If there's no open random characters, don't move any of them
			if (randomActor != null)
			{
				float randomX;
				if(randomActor == steadyBeard)
                {
					randomX = raceZones[GetActorZone(burlyColliders[0])].bounds.center.x + UnityEngine.Random.Range(movementRange[0], movementRange[1]);
				}
				else if(randomActor == braveBeard)
                {
					randomX = raceZones[GetActorZone(burlyColliders[1])].bounds.center.x + UnityEngine.Random.Range(movementRange[0], movementRange[1]);
				}
				else if(randomActor == hastyBeard)
                {
					randomX = raceZones[GetActorZone(burlyColliders[2])].bounds.center.x + UnityEngine.Random.Range(movementRange[0], movementRange[1]);
				}
				else
                {
					randomX = raceZones[GetActorZone(draugCollider)].bounds.center.x - draugXOffset + UnityEngine.Random.Range(movementRange[0], movementRange[1]);
				}

				// Targets the centre of the zone the racer is already in, plus jitter.
				StartCoroutine(randomActor.MoveTo(new Vector2(randomX, randomActor.Y), 2.0f, burlyCurves.EaseIn));
			}
		}
	}

	/// <summary> GetRandomActor returns a random racer who is not moving </summary>
	Actor GetRandomActor()
	{
		List<Actor> stationaryActors = new List<Actor>();

		// Find an open burly man
		for (int i = 0; i < 3; i++)
		{
			if (!brothersBeard[i].IsMoving)
			{
				stationaryActors.Add(brothersBeard[i]);
			}
		}
		// Check for Draug as well
		if (!draug.IsMoving)
		{
			stationaryActors.Add(draug);
		}

        // Return a random actor from the available options
        if (stationaryActors.Count > 0)
		{
			return stationaryActors[UnityEngine.Random.Range(0, stationaryActors.Count)];
		}

		// Null when every racer is moving; the caller then moves nobody.
		return null;
	}

	/// <summary> FurthestRightCliff returns a reference to teh furthest right cliff </summary>
	BurlyObject FurthestRightCliff()
	{
		// Viewport corners (0,0) and (1,1) give the world x of the view's left and right edges.
		camLeftBound = camera.MainCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, camera.MainCamera.nearClipPlane)).x;
		camRightBound = camera.MainCamera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, camera.MainCamera.nearClipPlane)).x;

		List<BurlyObject> onScreenCliffs = new List<BurlyObject>();
        // Get the furthest along cliff that is visible on screen
        for (int i = 0; i < cliffObjects.Length; i++)
        {
			if(cliffObjects[i].RightBound.x > camLeftBound && cliffObjects[i].LeftBound.x < camRightBound)
            {
				onScreenCliffs.Add(cliffObjects[i]);
            }
            else
            {
				cliffObjects[i].Hide();
            }
        }
		int furthestRightCliffIndex = 0;
		if (onScreenCliffs.Count > 0)
		{
			for (int i = 1; i < onScreenCliffs.Count; i++)
			{
				if (onScreenCliffs[i].X > onScreenCliffs[furthestRightCliffIndex].X)
				{
					furthestRightCliffIndex = i;
				}
			}
			return onScreenCliffs[furthestRightCliffIndex];
		}

		// Falls back to the first cliff when none is in view, so cliffObjects must not be empty.
		return cliffObjects[0];
	}

	/// <summary> EndRace stops the scrolling cliffs and moves the burly men and draug to their positions </summary>
	IEnumerator EndRace()
    {
		raceActive = false;
		if (ieScrollBackground != null)
		{
			StopCoroutine(ieScrollBackground);
			ieScrollBackground = null;
		}

		// FurthestRightCliff also hides cliffs out of view and refreshes camLeftBound and
		// camRightBound, which the lines below and Scene_Winners read.
		BurlyObject farRightCliff = FurthestRightCliff();
		cliffsEnd.Enable();
		cliffsEnd.X = farRightCliff.RightBound.x;
		BurlyObject cliffFill = loopOneFill;
		if(loopTwoFill.X < loopOneFill.X)
        {
			cliffFill = loopTwoFill;
        }
		// Stretches the fill that lies further left so it reaches the last visible cliff's right
		// edge. The division treats scale 1 as 100 units, so a 350-unit gap gives scale 3.5.
		cliffFill.LocalXScale = ((farRightCliff.RightBound.x - cliffFill.LeftBound.x) / 100.0f);
		// Distance that brings the point 550 units right of cliffsEnd to one third across the
		// view. E.g. with the view spanning 0 to 600 and cliffsEnd at 900: 900 + 550 - 200 = 1250
		// units, taking 1250 / camera.MoveSpeed seconds.
		float distanceToEase = cliffsEnd.X + 550.0f - (camLeftBound + ((camRightBound - camLeftBound) / 3.0f));
		float easeOutTime = distanceToEase / camera.MoveSpeed;
		// All three props move by the same distance over the same time so they stay joined.
		StartCoroutine(cliffsEnd.MoveTo(new Vector2(cliffsEnd.X - distanceToEase, cliffsEnd.Y), easeOutTime, burlyCurves.EaseOut));
		StartCoroutine(cliffsLoop_01.MoveTo(new Vector2(cliffsLoop_01.X - distanceToEase, cliffsLoop_01.Y), easeOutTime, burlyCurves.EaseOut));
		yield return StartCoroutine(cliffsLoop_02.MoveTo(new Vector2(cliffsLoop_02.X - distanceToEase, cliffsLoop_02.Y), easeOutTime, burlyCurves.EaseOut));
	}

	/// <summary> WatchRaceIntroMusic watches the intro music to see when it ends so it can cross fade to a looping track. </summary>
	IEnumerator WatchRaceIntroMusic()
	{
		// Polls until less than four frames of the intro remain, then schedules the loop on the
		// DSP clock at the intro's end so the two join. At 60 fps that margin is about 0.067 s. If
		// the intro has no channel, the loop starts at once.
		AudioSource raceIntroMusicChannel = mxMan.GetChannel(mxRaceIntroAndLoop);
		if (raceIntroMusicChannel != null)
		{
			float timeRemaining;
			do
			{
				yield return null;
				timeRemaining = mxRaceIntroAndLoop.length - raceIntroMusicChannel.time;
			} while (timeRemaining > 4.0f * DeltaTime);

			mxMan.PlayScheduled(mxRaceLoop, (float) AudioSettings.dspTime + timeRemaining, true);
			yield return new WaitForSeconds(timeRemaining);
		}
		else
		{
			mxMan.Play(mxRaceLoop, true);
		}

		// Scene_Losers and Scene_Winners read this to choose which track to cross-fade from.
		raceIntroMusicFinished = true;
		yield return null;
	}

	#endregion


	#region Scene Functions

	/// <summary> Scene_Skyfall creates the skyfall dropping the player into the water </summary>
	IEnumerator Scene_Skyfall()
	{
		//
		// Set up the coordinates of the mask so it doesn't move to fast to slow the action
		//

		burlyMask.Position2D = maskHighWaypoint;
		burlyMask.Rotation = new Vector3(0.0f, 0.0f, -90.0f);
		burlyMask.MaskLeft.SetToMax();
		burlyMen.SetPositions(burlyMenHighWaypoints, false);
		steadyBeard.FaceDirection(Actor.Facing.Left);
		StartCoroutine(burlyMask.MoveTo(Vector2.zero, 1.125f));
		StartCoroutine(burlyMask.MaskLeft.ShrinkTo(Vector2.zero, 1.125f));
		yield return new WaitForSeconds(0.5f);

		//
		// Animate the burly men dropping into the water
		//

		// Move the burly men to their waypoints
		StartCoroutine(steadyBeard.MoveTo(burlyUnderwaterWaypoints[0], 0.5f / 0.8f, burlyCurves.EaseIn));
		// Staggered drop times: 0.625, 0.75 and 0.875 s.
		StartCoroutine(braveBeard.MoveTo(burlyUnderwaterWaypoints[1], 0.6f / 0.8f, burlyCurves.EaseIn));
		StartCoroutine(hastyBeard.MoveTo(burlyUnderwaterWaypoints[2], 0.7f / 0.8f, burlyCurves.EaseIn));

		yield return StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.2f / 1.5f));
		yield return new WaitForSeconds(0.2f / 0.75f);

		steadyBeard.PlayAudioClip(sfxBarrelsSplash);
		yield return StartCoroutine(steadyBeard.WaitForMoveToFinish());

		StartCoroutine(steadyBeard.MoveTo(burlyFloatingWaypoints[0], 0.25f));
		yield return new WaitForSeconds(0.125f);
		StartCoroutine(braveBeard.MoveTo(burlyFloatingWaypoints[1], 0.25f));
		yield return new WaitForSeconds(0.125f);
		yield return StartCoroutine(hastyBeard.MoveTo(burlyFloatingWaypoints[2], 0.25f));
		yield return new WaitForSeconds(0.3f);
		// hasLanded is written only after the fall completes, so leaving mid-fall replays it on
		// return.
		burlyMask.Rotation = Vector3.zero;

		// Set level state to reflect where the player is
		roomState["hasLanded"] = true;

		StartCoroutine(SwimForABit());
	}

	IEnumerator Scene_TimePassage()
	{
		inputMan.DisableInput();

		// Pan camera over to the barrels at sea for some geography
		StartCoroutine(burlyMask.PanCameraTo("Barrels at Sea"));
		
		string[] timePassageDX;
		if (hasPreviouslyVisitedDraug)
		{
			timePassageDX = new string[] {"TMPR_0001", "TMPR_0002", "TMPR_0003"};
		}
		else
		{
			timePassageDX = new string[] {"TIME_0001", "TIME_0002", "TIME_0003"};
		}

		StartCoroutine(mxMan.FadeOut(mxSwimming, 3.0f, true));

		// Slow down time with a drift
		steadyBeard.SetAnimatorBool("Walk", false, true);
		yield return StartCoroutine(steadyBeard.MoveTo(steadyTiredFloatingWaypoint, 2.8f / 1.5f, burlyCurves.EaseInOut));

		// Slow down the other two burly men once Steady is stopped
		braveBeard.SetAnimatorBool("Walk", false, true);
		yield return new WaitForSeconds(0.4f / 1.5f);
		hastyBeard.SetAnimatorBool("Walk", false, true);
		
		//If the mountain is moving, stop it
		if (ieMoveMountains != null)
		{
			StopCoroutine(ieMoveMountains);
			ieMoveMountains = null;
		}
		fog.LocalYScale = 1.0f;
		StartCoroutine(burlyMen.FaceRight(true));
		yield return StartCoroutine(EnterNarrative());
		burlyMask.Hide();
		mountain.Disable();

		// Watch the slow to a stop
		yield return StartCoroutine(dxMan.Say(timePassageDX[0]));

		// Hasty drifts at quarter speed; Steady's speed is copied back to him at the end of this
		// scene.
		hastyBeard.MoveSpeed *= 0.25f;
		yield return StartCoroutine(hastyBeard.WalkTo(new Vector2(hastyBeard.X + 45.375f / 1.5f, hastyBeard.Y), burlyCurves.EaseInOut));
		StartCoroutine(hastyBeard.MoveTo(burlyTimePassageFloatingWaypoints[2], 15.0f / 1.5f, burlyCurves.EaseInOut));

		braveBeard.SetAnimatorBool("IsSleeping", true);
		StartCoroutine(BobWhileSleeping());
		StartCoroutine(dxMan.Say(timePassageDX[1]));
		yield return StartCoroutine(dxMan.WaitForPause());
		braveBeard.PlayAudioClip(sfxSnoring, true);
		yield return StartCoroutine(dxMan.WaitForLineToFinish()); 

		StartCoroutine(steadyBeard.MoveTo(burlyTimePassageFloatingWaypoints[0], 6.0f / 1.5f, burlyCurves.EaseInOut));
		StartCoroutine(dxMan.Say(timePassageDX[2], true));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

		StartCoroutine(braveBeard.MoveTo(burlyTimePassageFloatingWaypoints[1], 4.5f / 1.5f, burlyCurves.EaseInOut));
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		
		while(burlyMen.IsMoving)
		{
			yield return null;
		}

		burlyMask.Show();
		yield return StartCoroutine(ExitNarrative());

		// Escape the camera from the mask and let Hasty bob in the Sea a little while longer
		floatingWithCurrent = true;
		hastyBeard.MoveSpeed = steadyBeard.MoveSpeed;
		// Written last, so leaving during the time passage replays it.
		roomState["timeHasPassed"] = true;
		StartCoroutine(PlayerLook());
	}

	IEnumerator Scene_DraugReveal()
	{
		inputMan.DisableInput();

		string[] draugRevealDX;
		if (hasPreviouslyVisitedDraug)
		{
			// Index 1 is spoken only on a first visit. The revisit list still has an entry there
			// so its later indices line up.
			draugRevealDX = new string[] { "DRRP_0001", "Unused", "DRRP_0002", "DRRP_0003", "DRRP_0004", "DRRP_0005", "DRRP_0006" };
		}
		else
		{
			draugRevealDX = new string[] { "DRAG_0001", "DRAG_0002", "DRAG_0003", "DRAG_0004", "DRAG_0005", "DRAG_0006", "DRAG_0007", "DRAG_0008", "DRAG_0009", "DRAG_0010", "DRAG_0011", "DRAG_0012", "DRAG_0013" };
		}

		burlyMask.canDrag = false;
		burlyMask.controllingCamera = false;
		burlyMask.ExpandToMax();

		//
		// Start the camera panning backwards for an establishing shot of the Draug
		//

		camera.ignoreBounds = true;
		StartCoroutine(camera.PanAndZoomTo(new Vector2(550.5f, 0.0f), camera.NormalZoomSize, 8.0f, burlyCurves.EaseInOut));
		// The narrative fade starts while the pan still has defaultFadeTime left, so the two
		// overlap.
		while(camera.RemainingTime > defaultFadeTime)
		{
			yield return null;
		}

		//
		// Enter the narrative state and pop open the mask
		//

		yield return StartCoroutine(EnterNarrative());
		burlyMask.Hide();

		// Let Steady know they have an audience and that they need to be on loop
		yield return StartCoroutine(dxMan.Say(draugRevealDX[0]));
		braveBeard.SetAnimatorBool("IsSleeping", false);
		braveBeard.PlayAudioClip(sfxWakeUp);
		steadyBeard.PlayAudioClip(sfxBarrelRoll);
		yield return new WaitForSeconds(0.2f);
		if (!hasPreviouslyVisitedDraug)
		{
			StartCoroutine(dxMan.Say(draugRevealDX[1]));
		}
		yield return StartCoroutine(braveBeard.RotateBy(-90.0f, 0.5f));
		yield return StartCoroutine(braveBeard.RotateBy(-180.0f, 0.75f));
		yield return StartCoroutine(braveBeard.RotateBy(-120.0f, 0.5f));
		yield return StartCoroutine(braveBeard.RotateBy(60.0f, 0.5f));
		yield return StartCoroutine(braveBeard.RotateBy(-45.0f, 0.5f));
		yield return StartCoroutine(braveBeard.RotateBy(15.0f, 0.25f));
		yield return StartCoroutine(dxMan.WaitForLineToFinish());

		// Let them get a reaction
		yield return new WaitForSeconds(0.2f); 

		// Normalize the x-coordinates for faster return character/camera movement
		if (hasPreviouslyVisitedDraug)
		{
			// Shifts everything left by the draug's distance from the conversation spot, keeping
			// their layout. A draug at 683 gives a delta of 500, and everything moves 500 left.
			float draugDeltaX = draug.X - draugConversationWaypoint.x;
			steadyBeard.X -= draugDeltaX;
			braveBeard.X -= draugDeltaX;
			hastyBeard.X -= draugDeltaX;
			draug.X = draugConversationWaypoint.x;
			camera.X -= draugDeltaX;
			cliffsLoop_01.X -= draugDeltaX;
			cliffsLoop_02.X -= draugDeltaX;

			// Swim back to the Draug
			StartCoroutine(braveBeard.WalkTo(burlyDraugWaypoints[1]));
			
			while (braveBeard.LeftBound.x < hastyBeard.RightBound.x)
			{
				yield return null;
			}
			yield return new WaitForSeconds(1.0f);

			StartCoroutine(hastyBeard.WalkTo(burlyTimePassageFloatingWaypoints[2]));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			StartCoroutine(steadyBeard.WalkTo(burlyTimePassageFloatingWaypoints[0]));
			StartCoroutine(camera.PanAndZoomTo(cameraDraugConversationWaypoint, camera.OrthographicSize * cameraCloseSizePercentage, 9.0f, burlyCurves.EaseInOut));

			float draugRevealLength = draug.GetAnimationLength("Draug-Reveal");
			// Music starts when Brave has the reveal length plus 6.1333 s left to swim, and the
			// reveal follows 2.1333 s later.
			while (braveBeard.RemainingTime > draugRevealLength + 6.1333f)
			{
				yield return null;
			}

			mxMan.Play(mxDraugReveal);

			yield return new WaitForSeconds(2.1333f);

			yield return StartCoroutine(draug.Reveal());
			draug.SetAnimatorTrigger("TurnBoat");

			StartCoroutine(dxMan.Say(draugRevealDX[2]));
			
			yield return new WaitForSeconds(3.5f);

			mxMan.Play(mxDraugConversation, true);
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
			yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		}
		else
		{
			StartCoroutine(braveBeard.WalkTo(new Vector2(burlyDraugWaypoints[1].x, braveBeard.Y)));

			float draugRevealLength = draug.GetAnimationLength("Draug-Reveal");
			// Here too the music leads the reveal by 2.1333 s; the reveal starts when only its own
			// length is left of Brave's swim.
			while (braveBeard.RemainingTime > draugRevealLength + 2.1333f)
			{
				yield return null;
			}

			mxMan.Play(mxDraugReveal);

			while(braveBeard.RemainingTime > draugRevealLength)
				yield return null;

			yield return StartCoroutine(draug.Reveal());

			yield return new WaitForSeconds(1.25f);

			draug.SetAnimatorBool("Paddle", true);
			StartCoroutine(draug.MoveTo(draugConversationWaypoint, 9.0f / 0.75f, burlyCurves.EaseInOut));

			StartCoroutine(dxMan.Say(draugRevealDX[2]));
			yield return StartCoroutine(dxMan.WaitForCompleteLine());

			mxMan.Play(mxDraugConversation, true);
			StartCoroutine(camera.PanAndZoomTo(cameraDraugConversationWaypoint, camera.OrthographicSize * cameraCloseSizePercentage, 9.0f, burlyCurves.EaseInOut));

			yield return new WaitForSeconds(camera.MoveTime * 0.5f);
			dxMan.Clear();

			while (draug.RemainingTime > 1.0f)
				yield return null;

			draug.SetAnimatorBool("Paddle", false);

			yield return StartCoroutine(camera.WaitForMoveToFinish());
		}
		yield return StartCoroutine(dxMan.Say(draugRevealDX[3]));
		yield return StartCoroutine(dxMan.Say(draugRevealDX[4]));

		if (!hasPreviouslyVisitedDraug)
		{
			StartCoroutine(dxMan.Say("DRAG_0006"));
			yield return StartCoroutine(dxMan.WaitForCompleteLine());
			draug.Sigh(true);

			yield return StartCoroutine(dxMan.WaitForLineToFinish());
			yield return StartCoroutine(dxMan.Say("DRAG_0007"));
			yield return StartCoroutine(dxMan.Say("DRAG_0008"));
			StartCoroutine(dxMan.Say("DRAG_0009"));
			yield return StartCoroutine(dxMan.WaitForCompleteLine());
			draug.Sigh(false);
			yield return StartCoroutine(dxMan.WaitForLineToFinish());

			yield return StartCoroutine(dxMan.Say("DRAG_0010"));
			yield return StartCoroutine(dxMan.Say("DRAG_0011"));
			yield return StartCoroutine(dxMan.Say("DRAG_0012"));
		}
		else
		{
			yield return StartCoroutine(dxMan.Say(draugRevealDX[5]));
		}
		// The last entry closes both paths, whatever the list's length.
		yield return StartCoroutine(dxMan.Say(draugRevealDX[draugRevealDX.Length - 1], true));
		
		burlyMask.Show();

		// Head back toward the start of the race.
		StartCoroutine(Swim(hastyBeard));
		StartCoroutine(hastyBeard.MoveTo(hastyBeardLeadWaypoint, 3.0f, burlyCurves.EaseIn));

		StartCoroutine(mxMan.FadeOut(mxDraugConversation, 1.15f, true));

		yield return new WaitForSeconds(1.5f);
		mxMan.Play(mxRaceIntroAndLoop);
		ieWatchRaceIntroMusic = WatchRaceIntroMusic();
		StartCoroutine(ieWatchRaceIntroMusic);
		
		yield return StartCoroutine(draug.Take());
		yield return new WaitForSeconds(0.5f);
		StartCoroutine(draug.TurnRight());

		// The camera pans over Hasty's remaining swim time so both reach the race start together.
		StartCoroutine(camera.PanTo(cameraRaceStartWaypoint, hastyBeard.RemainingTime));
		while (camera.RemainingTime > defaultFadeTime)
		{
			yield return null;
		}

		yield return StartCoroutine(ExitNarrative());
		mxMan.EmptyChannel(mxDraugReveal);
		StartCoroutine(Scene_TheRace());
	}

	IEnumerator Scene_TheRace()
	{
		burlyXExtent = hastyBeard.Extents.x;
		burlyWidth = 2.0f * burlyXExtent;
		draugXExtent = draug.Extents.x;
		draugRandomMaxWaypoint = new Vector2((hastyBeardLeadWaypoint.x - burlyXExtent - burlyXPadAmount) - draug.Extents.x, draugConversationWaypoint.y);
		
		EnableTouchEvents();
		raceActive = true;
		// Set when the race starts, so leaving mid-race resumes through StartAtRace.
		roomState["inRace"] = true;
		ieScrollBackground = ScrollBackground();
		StartCoroutine(ieScrollBackground);
		StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", true, 0.2f / 1.5f, true));

		// Get everythings swimming animations up to date
		burlyMen.UpdateAnimator();
		burlyMen.UpdateAnimator();
		draug.Paddle();
		inputMan.EnableInput();

		// EndRace clears raceActive once a result is reached.
		while (raceActive)
		{
			// Randomly have the still characters move to avoid the player from pushing them just far enough that they 
			// are considered the winner.
			RandomlyMoveRacers();

			yield return null;
		}
		DisableTouchEvents();
	}

	/// <summary> Scene_Losers transitions the Level to the Wisps Cave if the Draug has won </summary>
	IEnumerator Scene_Losers(Actor losingBurlyMan)
	{
		inputMan.DisableInput();

		string[] draugLosersDX;
		// lostDraugRace still reflects earlier runs here and is set only at the end of this scene,
		// so a first loss gets the longer dialogue.
		if ((bool)stateMan.VisitedPaths["lostDraugRace"])
		{
			draugLosersDX = new string[] { "DLRP_0001", "DLRP_0002", "DLRP_0003", "DLRP_0004" };
		}
		else
		{
			draugLosersDX = new string[] { "DRLO_0001", "DRLO_0002", "DRLO_0003", "DRLO_0004", "DRLO_0005", "DRLO_0006" };
		}

		// If the intro is still playing, its watcher is stopped and any loop it already scheduled
		// is emptied, so the lose cue fades in from the intro. Otherwise it fades from the loop.
		if (ieWatchRaceIntroMusic != null && !raceIntroMusicFinished)
		{
			StopCoroutine(ieWatchRaceIntroMusic);
			ieWatchRaceIntroMusic = null;
			mxMan.EmptyChannel(mxRaceLoop);
			StartCoroutine(mxMan.CrossFade(mxRaceIntroAndLoop, mxRaceLose, mxMan.DefaultVolume, false, 0.5f));
		}
		else
		{
			StartCoroutine(mxMan.CrossFade(mxRaceLoop, mxRaceLose, mxMan.DefaultVolume, false, 0.5f));
		}

		float normalBurlyMoveSpeed = burlyMen.MoveSpeed;
		// The brothers drift to their marks at 40% speed; normal speed is restored before the
		// dialogue.
		burlyMen.MoveSpeed *= 0.4f;
		for (int i = 0; i < 3; i++)
		{
			StartCoroutine(brothersBeard[i].MoveTo(burlyLoseWaypoints[i], brothersBeard[i].ComputeMoveTime(burlyLoseWaypoints[i]), burlyCurves.EaseInOut));
		}
		StartCoroutine(EndRace());
		// The draug's move reuses cliffsEnd.MoveTime so it settles as the scenery stops. EndRace
		// is started first, and it starts the cliffsEnd move before its first yield.
		StartCoroutine(draug.MoveTo(draugWinWaypoint, cliffsEnd.MoveTime, burlyCurves.EaseInOut));
		while (draug.RemainingTime > 5.0f)
			yield return null;
		StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", false, 0.2f / 1.5f, true));
		while (draug.RemainingTime > 3.0f)
			yield return null;
		draug.StopPaddling();
		while (draug.IsMoving)
			yield return null;
		yield return new WaitForSeconds(0.5f);
		draug.Flip();
		yield return StartCoroutine(draug.WaitForAnimationToFinish("TurnLeft"));
		StartCoroutine(burlyMen.FaceRight(false, true));
		yield return new WaitForSeconds(1.25f);

		//
		// Initiate losing scene and load room transition
		//
		yield return StartCoroutine(EnterNarrative());
		burlyMask.Hide();
		burlyMen.MoveSpeed = normalBurlyMoveSpeed;

		// Make out as if this was a last real challenge, there's no way they'll beat the Draug!
		if((bool)stateMan.VisitedPaths["lostDraugRace"])
        {
			draug.Sigh(true);
        }
		yield return StartCoroutine(dxMan.Say(draugLosersDX[0]));
		yield return StartCoroutine(dxMan.Say(draugLosersDX[1]));

		// Either gloat or go easy on the burly men if it's not the first time here
		if ((bool)stateMan.VisitedPaths["lostDraugRace"])
		{
			draug.Flip();
			yield return StartCoroutine(dxMan.Say(draugLosersDX[2]));
		}
		else
		{
			yield return StartCoroutine(dxMan.Say(draugLosersDX[2]));
			yield return StartCoroutine(dxMan.Say(draugLosersDX[3]));
			draug.Sigh(true);
			yield return StartCoroutine(dxMan.Say(draugLosersDX[4]));
		}
		yield return StartCoroutine(burlyMask.FadeInFullScreenColor());
		yield return StartCoroutine(dxMan.Say(draugLosersDX[draugLosersDX.Length-1]));
		yield return new WaitForSeconds(1.0f);
		mxMan.EmptyChannel(mxRaceLose);
		mxMan.EmptyChannel(mxRaceLoop);
		mxMan.EmptyChannel(mxRaceIntroAndLoop);

		// data recording
		SendAnalyticsEvent(true);

		// set visited paths and scenes
		stateMan.VisitedPaths["lostDraugRace"] = true;
		stateMan.VisitedScenes["TheDraug"] = true;

		// for the festival build, go to the credits instead... if we continue through the game we've had no other interesting choices or story stuff 
		if(burlyEngine.FestivalSubmission)
			yield return StartCoroutine(ExitToCredits());
		else
			yield return StartCoroutine(LoadRoom("Wisps Cave"));
	}

	/// <summary> Scene_Winners transitions the Level to the Maelstrom if the Burly Men have won </summary>
	IEnumerator Scene_Winners()
	{
		inputMan.DisableInput();

		draug.StopPaddling();

		if (ieWatchRaceIntroMusic != null && !raceIntroMusicFinished)
		{
			StopCoroutine(ieWatchRaceIntroMusic);
			ieWatchRaceIntroMusic = null;
			mxMan.EmptyChannel(mxRaceLoop);
			StartCoroutine(mxMan.CrossFade(mxRaceIntroAndLoop, mxRaceWin, mxMan.DefaultVolume, false, 0.5f));
		}
		else
		{
			StartCoroutine(mxMan.CrossFade(mxRaceLoop, mxRaceWin, mxMan.DefaultVolume, false, 0.5f));
		}
		StartCoroutine(EndRace());
		float normalBurlyMoveSpeed = burlyMen.MoveSpeed;
		burlyMen.MoveSpeed *= 0.4f;
		for (int i = 0; i < 3; i++)
			StartCoroutine(brothersBeard[i].MoveTo(burlyWinConversationWaypoints[i], brothersBeard[i].ComputeMoveTime(burlyWinConversationWaypoints[i]), burlyCurves.EaseInOut));
		StartCoroutine(draug.MoveTo(draugLoseConversationWaypoint, cliffsEnd.MoveTime, burlyCurves.EaseInOut));
		yield return new WaitForSeconds(2.0f);
		StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", false, 0.2f / 1.5f, false));
		// camLeftBound was refreshed by FurthestRightCliff inside EndRace. This waits until the
		// draug's left edge is back in view before panning.
		while (draug.LeftBound.x < camLeftBound)
			yield return null;
		StartCoroutine(burlyMask.PanCameraTo(cameraWinWaypoint, draug.RemainingTime));
		while (camera.RemainingTime > defaultFadeTime)
		{
			yield return null;
		}

		if ((bool)stateMan.VisitedPaths["wonDraugRace"])
		{
			burlyMen.MoveSpeed = normalBurlyMoveSpeed;
			draug.Flip();
			yield return StartCoroutine(EnterNarrative());
			burlyMask.Hide();
			StartCoroutine(dxMan.Say("DWRP_0001", true));

			StartCoroutine(hastyBeard.WalkTo(burlyWinEndWaypoints[2], burlyCurves.EaseInOut));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			StartCoroutine(braveBeard.WalkTo(burlyWinEndWaypoints[1], burlyCurves.EaseInOut));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			StartCoroutine(steadyBeard.WalkTo(burlyWinEndWaypoints[0], burlyCurves.EaseInOut));
			// Pans to x = 1303 - (-33.5 / 4) = 1311.375 at the current height, over the length of
			// Steady's walk.
			StartCoroutine(camera.PanTo(new Vector2(burlyWinEndWaypoints[1].x - burlyMaelstromWaypoints[1].x / 4.0f, camera.Y), steadyBeard.MoveTime, burlyCurves.EaseInOut));
			yield return new WaitForSeconds(3.75f / 1.5f);
			draug.DropPaddle();
			yield return StartCoroutine(camera.WaitForMoveToFinish());
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
			yield return new WaitForSeconds(1.0f);
		}
		else
		{
			burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);
			burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Right);
			burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left);
			burlyMen.MoveSpeed = normalBurlyMoveSpeed;
			draug.Flip();
			draug.DropPaddle();
			yield return StartCoroutine(draug.WaitForAnimationToFinish("Draug-PaddleDrop"));
			yield return StartCoroutine(EnterNarrative());
			burlyMask.Hide();
			yield return StartCoroutine(dxMan.Say("DRWI_0001"));
			draug.Sulk();
			yield return StartCoroutine(dxMan.Say("DRWI_0002"));
			yield return StartCoroutine(dxMan.Say("DRWI_0003"));
			StartCoroutine(dxMan.Say("DRWI_0004", true));

			yield return StartCoroutine(dxMan.WaitForPause());
			StartCoroutine(hastyBeard.WalkTo(burlyWinEndWaypoints[2], burlyCurves.EaseInOut));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
			StartCoroutine(braveBeard.WalkTo(burlyWinEndWaypoints[1], burlyCurves.EaseInOut));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			StartCoroutine(steadyBeard.WalkTo(burlyWinEndWaypoints[0], burlyCurves.EaseInOut));

			yield return StartCoroutine(camera.PanTo(new Vector2(burlyWinEndWaypoints[1].x - burlyMaelstromWaypoints[1].x / 4.0f, camera.Y), steadyBeard.MoveTime, burlyCurves.EaseInOut));
			yield return new WaitForSeconds(1.0f);
		}
		
		burlyMen.PartialReset = true;

		mxMan.EmptyChannel(mxRaceWin);
		mxMan.EmptyChannel(mxRaceLoop);
		mxMan.EmptyChannel(mxRaceIntroAndLoop);

		// data recording
		SendAnalyticsEvent(false);

		// set visited paths and scenes
		stateMan.VisitedPaths["wonDraugRace"] = true;
		stateMan.VisitedScenes["TheDraug"] = true;

		// for the festival build, go to the credits instead... if we continue through the game we've had no other interesting choices or story stuff 
		if (burlyEngine.FestivalSubmission)
			yield return StartCoroutine(ExitToCredits());
		else
			yield return StartCoroutine(LoadRoom("The Maelstrom"));
	}

	#endregion
}
