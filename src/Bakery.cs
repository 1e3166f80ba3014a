/*
 * Runs the bakery room. On entry it sets the music, opens the door and walks the three burly men
 * in one after another, then enables input and closes the door. Touching the baker picks a
 * dialogue scene from the first-adventure flag and the roomState talk flags, and walks the group
 * to the "Baker" waypoint first if it isn't already there. Touching the closed door pans the
 * camera there and hands ExitRoom to LoadRoom. Each scene disables input, is framed by
 * EnterNarrative and ExitNarrative, and enables input again at its end.
 */
using UnityEngine;
using System.Collections;

public class Bakery : Room
{
	[SerializeField] private Door door;
	[SerializeField] private Baker baker;

	// Music
	[SerializeField] private AudioClip mxFishingVillage;
	[SerializeField] private AudioClip mxFlute;
	[SerializeField] private AudioClip mxRorbu;

	// Defaults 
	private float outsideBurlyZModifier;
	
	// Scripting
	private IEnumerator coroutineToCall;
	
	// Waypoints
	private Vector2[] outsideBurlyWaypoints = { 
		new Vector2(-1804.0f, -233.0f), 
		new Vector2(-1420.0f, -233.0f), 
		new Vector2(-1036.0f, -233.0f)
	};
	private Vector2 doorFrameWaypoint = new Vector2(-550.0f, -233.0f); // Just outside door when closed


	protected override void Start()
	{
		base.Start();
		
		// Set Touch Event Handlers
		baker.GetComponent<TouchListener>().OnTouch = OnTouch_Baker;
		door.GetComponent<TouchListener>().OnTouch = OnTouch_Door;
		
		// Set defaults
		outsideBurlyZModifier = burlyMen.LocalZ - 100.0f;
		burlyMen.MoveSpeed = camera.MoveSpeed * 2.0f;
		burlyMen.SetFootsteps(footsteps);
	}
	
	protected override void OnEnter()
	{
		base.OnEnter();
		
		// Arriving from the fishing village, this starts a crossfade from that track to mxRorbu
		// with a 4.0f length. Otherwise all three tracks are loaded, only mxRorbu at audible
		// volume, and played.
		if (stateMan.PreviousRoom == "FishingVillage") {
			StartCoroutine(mxMan.CrossFade(mxFishingVillage, mxRorbu, mxMan.DefaultVolume, true, 4.0f));
			
		} else {
			mxMan.Load(mxFishingVillage, 0.0f, true);
			mxMan.Load(mxFlute, 0.0f, true);
			mxMan.Load(mxRorbu, mxMan.DefaultVolume, true);
			mxMan.Play();		// Start playing song if transitioning from Vianna Shop
		}
		
		StartCoroutine(EnterRoom());
	}
	
	protected override void OnExit()
	{
		base.OnExit();
	}
	
	// TOUCH EVENT HANDLERS

	private void OnTouch_Door(TouchInfo touch)
	{
		// Taps are ignored while the door reports open. EnterRoom only starts closing the door at
		// its very end, and ExitRoom opens it first, so taps during either walk don't start a
		// second exit.
		if (!door.IsOpen) {
			StartCoroutine(burlyMask.PanCameraTo("Door"));
			StartCoroutine(LoadRoom(door.Destination, ExitRoom()));
		}
	}

	private void OnTouch_Baker(TouchInfo touch)
	{
		// The first adventure plays the full narrative once and then the reprise. Later
		// playthroughs play the replay once and then the reprise. Each scene sets its roomState
		// flag near its end.
		if (stateMan.FirstAdventure) {
			if (!(bool)roomState["talkedToBaker"]) {
				coroutineToCall = Scene_BakeryNarrative();
			} else {
				coroutineToCall = Scene_BakeryNarrativeReprise();
			}
		} else if (!(bool)roomState["talkedToBakerReplay"]) {
			coroutineToCall = Scene_BakeryReplay();
		} else {
			coroutineToCall = Scene_BakeryNarrativeReprise();
		}
		
		// The chosen coroutine is only created above. It runs after the walk when passed to
		// MoveToWaypoint, or at once if the group is already at the waypoint.
		if (!burlyMask.AtWaypoint("Baker")) {
			StartCoroutine(burlyMask.MoveToWaypoint("Baker", coroutineToCall));
		} else {
			StartCoroutine(coroutineToCall);
		}
	}

	// HELPER METHODS

	protected override IEnumerator EnterNarrative()
	{
		// Not awaited, so the mask colour change runs alongside the base narrative transition.
		StartCoroutine(burlyMask.TransitionMaskColor(Color.white, defaultFadeTime));
		yield return StartCoroutine(base.EnterNarrative());
	}
	
	protected override IEnumerator ExitNarrative()
	{
		StartCoroutine(burlyMask.TransitionMaskColor(burlyMask.InitialMaskColor, defaultFadeTime));
		yield return StartCoroutine(base.ExitNarrative());
	}
	
	// ROOM ENTRY

	IEnumerator EnterRoom()
	{
		door.OpenState();
		burlyMen.MixUpCurrentPositions();	// Set up for onscreen order
		
		// The walkers start staggered. The first two each wait PauseBetweenBurlyMen(0.5f) before
		// the next one starts. The third waits for the whole group's move, so input is enabled
		// only once all three have arrived.
		for (int i = 0; i < 3; i++) {
			StartCoroutine(WalkInOutOfRoom(burlyMen.GetRightToLeft(i), burlyMen.BurlyOrder[i], false));
			if (i < 2) {
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			} else {
				yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
			}
		}

		burlyMask.StartTutorial("playerHasDraggedRorbu");
		
		inputMan.EnableInput();
		
		// The door closes a quarter second after input returns, and this call isn't awaited.
		yield return new WaitForSeconds(0.25f);
		StartCoroutine(door.Close());
	}

	// ROOM EXIT

	public IEnumerator ExitRoom()
	{
		inputMan.DisableInput();
		
		yield return StartCoroutine(door.Open());
		
		burlyMen.RandomizeBurlyOrder();		// Get a new entrance order for unlocked burly men
		
		// Mirrors entry, but in the current order and with a longer 1.25f stagger. The last walker
		// is awaited, then the group's move as a whole, so LoadRoom resumes only after everyone is
		// outside.
		for (int i = 0; i < 3; i++) {
			if (i < 2) {
				StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true));
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.25f));
			} else {
				yield return StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true));
			}
		}
		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
	}
	
	private IEnumerator WalkInOutOfRoom(Actor actor, int index, bool exitingRoom)
	{
		// Every walker first reaches the door frame. The depth change there moves it between
		// inside and outside before the second leg. Entering subtracts outsideBurlyZModifier and
		// exiting adds it back, so an entry followed by an exit leaves LocalZ where it began.
		yield return StartCoroutine(actor.WalkTo(doorFrameWaypoint));
		
		if (!exitingRoom) {
			actor.LocalZ -= outsideBurlyZModifier;
			// index picks this walker's slot among the "Door" waypoints. On exit the same index
			// picks one of the three outsideBurlyWaypoints, so it has to stay between 0 and 2.
			yield return StartCoroutine(actor.WalkTo(burlyMask.BurlyWaypoints["Door"][index]));
		} else {
			actor.LocalZ += outsideBurlyZModifier;
			yield return StartCoroutine(actor.WalkTo(outsideBurlyWaypoints[index]));
		}

	}

	/// <summary>
	/// The baker telling the player she doesn't have anything to do.
	/// </summary>
	private IEnumerator BakerShakesHead()
	{
		yield return StartCoroutine(baker.CoPlayAnimation("Baker-Turn", false));
		yield return StartCoroutine(baker.CoPlayAnimation("Baker-TurnBack", false));
		baker.PlayAnimation("Baker-Roll", false);
	}
	
	// SCRIPTED SCENES 

	private IEnumerator Scene_BakeryNarrative()
	{
		inputMan.DisableInput();
		
		string[] bakeryNarrativeDX;
		
		// Quests
		if ((bool)stateMan.GetValue("CoffeeShop", "talkedToOldBeard")) {
			bakeryNarrativeDX = new string[] { 
				"BKAT_0001", "BKAT_0002", "BKAT_0003", "BKAT_0004", "BKAT_0005" 
			};
		} else {
			bakeryNarrativeDX = new string[] { 
				"BAKE_0001", "BAKE_0002", "BAKE_0003", "BAKE_0004", "BAKE_0005" 
			};
		}
		
		// Pre-conditions
		if (!burlyMen.FacingRight) {
			yield return StartCoroutine(burlyMen.FaceRight(true));
		}
		
		yield return StartCoroutine(EnterNarrative());
		
		// Baker silhouette is to the right
		
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		baker.PlayAnimation("Baker-Turn", false);
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		
		// Turn
		yield return new WaitForSeconds(0.25f);
		yield return StartCoroutine(dxMan.Say(bakeryNarrativeDX[0], false, true));
		yield return StartCoroutine(baker.CoPlayAnimation("Baker-TurnBack", false));
		baker.PlayAnimation("Baker-Roll", false);
		// Tilt
		yield return StartCoroutine(dxMan.Say(bakeryNarrativeDX[1], false, true));
		yield return StartCoroutine(dxMan.Say(bakeryNarrativeDX[2], false, true));

		// Not awaited. WaitForPause resumes at the line's pause so the baker can turn while the
		// line is still playing, and WaitForLineToFinish below rejoins it before the last line.
		StartCoroutine(dxMan.Say(bakeryNarrativeDX[3], false, true));
		yield return StartCoroutine(dxMan.WaitForPause());
		
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		
		// Tilt-turn back
		yield return StartCoroutine(baker.CoPlayAnimation("Baker-Turn", false));
		
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		StartCoroutine(dxMan.Say(bakeryNarrativeDX[4], true, true));
		yield return StartCoroutine(dxMan.WaitForPause());
		
		// Normalize at pause
		if (baker.CurrAnim != "Baker-Roll") {
			yield return StartCoroutine(baker.CoPlayAnimation("Baker-TurnBack", false));
			baker.PlayAnimation("Baker-Roll", false);
		}
		
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		
		// Set before ExitNarrative, so the next tap during the first adventure picks the reprise.
		roomState["talkedToBaker"] = true;
		yield return StartCoroutine(ExitNarrative());
		
		// Counter is already under Baker
		baker.PlayAnimation("Baker-Roll", false);
		inputMan.EnableInput();
	}
	
	private IEnumerator Scene_BakeryNarrativeReprise()
	{
		inputMan.DisableInput();
		
		// Pre-conditions
		if (!burlyMen.FacingRight) {
			yield return StartCoroutine(burlyMen.FaceRight(true));
		}
		
		yield return StartCoroutine(EnterNarrative());
		
		// Baker silhouette is to the right
		
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		baker.PlayAnimation("Baker-Turn", false);
		
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		
		yield return new WaitForSeconds(0.25f);
		yield return StartCoroutine(dxMan.Say("BKRP_0001", true, true));
		// TurnBack isn't awaited. It plays while ExitNarrative runs, and Roll is started once that
		// finishes.
		baker.PlayAnimation("Baker-TurnBack", false);
		
		yield return StartCoroutine(ExitNarrative());
		
		// Counter is already under Baker
		baker.PlayAnimation("Baker-Roll", false);
		inputMan.EnableInput();
	}
	
	private IEnumerator Scene_BakeryReplay()
	{
		inputMan.DisableInput();
		
		// Pre-conditions
		if (!burlyMen.FacingRight) {
			yield return StartCoroutine(burlyMen.FaceRight(true));
		}
		
		yield return StartCoroutine(EnterNarrative());
		
		// Baker silhouette is to the right
		
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		baker.PlayAnimation("Baker-Turn", false);
		
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		
		// Turn
		yield return new WaitForSeconds(0.25f);
		
		yield return StartCoroutine(dxMan.Say("BAKR_0001", false, true));
		// Started without waiting, so the baker's turn-back begins at this line's pause while the
		// line carries on.
		StartCoroutine(dxMan.Say("BAKR_0002", false, true));
		yield return StartCoroutine(dxMan.WaitForPause());
		
		// Tilt-turn back
		yield return StartCoroutine(baker.CoPlayAnimation("Baker-TurnBack", false));
		baker.PlayAnimation("Baker-Roll", false);
		
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		yield return StartCoroutine(dxMan.Say("BAKR_0003", true, true));
		
		roomState["talkedToBakerReplay"] = true;
		
		yield return StartCoroutine(ExitNarrative());
		
		inputMan.EnableInput();
	}
}
