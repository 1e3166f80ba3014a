/*
 * Runs the smithy room. On entry it sets the music, starts an endless flicker on the barrel light,
 * and walks the three burly men in through the door, then enables input and closes it. Touching
 * the tongs or hammer plays their animation. Touching the blacksmith picks a dialogue scene from
 * the first-adventure flag and the roomState talk flags, walking the group to the "Blacksmith"
 * waypoint first if needed. Touching the closed door hands ExitRoom to LoadRoom. Each scene
 * disables input, is framed by EnterNarrative and ExitNarrative, and enables input again at its
 * end.
 */
using UnityEngine;
using System.Collections;

public class Blacksmithery : Room
{
	[SerializeField] private Prop tongs;
	[SerializeField] private Prop hammer;
	[SerializeField] private Blacksmith blacksmith;
	[SerializeField] private Prop barrelLighting;
	[SerializeField] private Door door;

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
		tongs.GetComponent<TouchListener>().OnTouch = OnTouch_Tongs;
		hammer.GetComponent<TouchListener>().OnTouch = OnTouch_Hammer;
		blacksmith.GetComponent<TouchListener>().OnTouch = OnTouch_Blacksmith;
		door.GetComponent<TouchListener>().OnTouch = OnTouch_Door;
		
		// Set defaults
		outsideBurlyZModifier = burlyMen.LocalZ - 100.0f;
		burlyMen.MoveSpeed = camera.MoveSpeed * 2.0f;
		burlyMen.SetFootsteps(footsteps);
	}
	
	protected override void OnEnter()
	{
		base.OnEnter();
		
		// From the fishing village this crossfades to mxRorbu with a 4.0f length. Otherwise it
		// loads all three tracks with only mxRorbu audible and plays them.
		if (stateMan.PreviousRoom == "FishingVillage") {
			StartCoroutine(mxMan.CrossFade(mxFishingVillage, mxRorbu, mxMan.DefaultVolume, true, 4.0f));
			
		} else {
			mxMan.Load(mxFishingVillage, 0.0f, true);
			mxMan.Load(mxFlute, 0.0f, true);
			mxMan.Load(mxRorbu, mxMan.DefaultVolume, true);
			mxMan.Play();		// Start playing song if transitioning from Vianna Shop
		}
		
		// BarrelFlicker never ends by itself and is started anew on each entry.
		StartCoroutine(BarrelFlicker());
		StartCoroutine(EnterRoom());
	}
	
	protected override void OnExit()
	{
		base.OnExit();
	}
	
	// TOUCH EVENT HANDLERS

	private void OnTouch_Door(TouchInfo touch)
	{
		// Taps are ignored while the door reports open, which covers the entrance walk before its
		// final Close and the whole exit walk.
		if (!door.IsOpen) {
			StartCoroutine(burlyMask.PanCameraTo("Door"));
			StartCoroutine(LoadRoom(door.Destination, ExitRoom()));
		}
	}

	private void OnTouch_Tongs(TouchInfo touch)
	{
		// Taps during a running animation are dropped instead of restarting it.
		if (!tongs.IsAnimating) {
			tongs.PlayAnimation();
		}
	}

	private void OnTouch_Hammer(TouchInfo touch)
	{
		if (!hammer.IsAnimating) {
			hammer.PlayAnimation();
		}
	}

	private void OnTouch_Blacksmith(TouchInfo touch)
	{
		// The first adventure gives the full narrative once, then the reprise. Later playthroughs
		// give the replay once, then the reprise.
		if (stateMan.FirstAdventure) {
			if (!(bool)roomState["talkedToBlacksmith"]) {
				coroutineToCall = Scene_BlacksmitheryNarrative();
			} else {
				coroutineToCall = Scene_BlacksmitheryNarrativeReprise();
			}
		} else if (!(bool)roomState["talkedToBlacksmithReplay"]) {
			coroutineToCall = Scene_BlacksmitheryReplay();
		} else {
			coroutineToCall = Scene_BlacksmitheryNarrativeReprise();
		}
		
		// The chosen scene runs either after the walk to the waypoint or at once.
		if (!burlyMask.AtWaypoint("Blacksmith")) {
			StartCoroutine(burlyMask.MoveToWaypoint("Blacksmith", coroutineToCall));
		} else {
			StartCoroutine(coroutineToCall);
		}
	}

	// HELPER METHODS

	protected override IEnumerator EnterNarrative()
	{
		StartCoroutine(burlyMask.TransitionMaskColor(Color.white, defaultFadeTime));
		yield return StartCoroutine(base.EnterNarrative());
	}
	
	protected override IEnumerator ExitNarrative()
	{
		StartCoroutine(burlyMask.TransitionMaskColor(burlyMask.InitialMaskColor, defaultFadeTime));
		yield return StartCoroutine(base.ExitNarrative());
	}
	
	// ROOM ENTRY

	IEnumerator BarrelFlicker()
	{
		while (true) {
			// Alternates the light's alpha between 0 and 0.25 every 0.1 seconds, a 0.2-second
			// flicker cycle.
			yield return new WaitForSeconds(0.1f);
			barrelLighting.Alpha = 0.0f;
			
			yield return new WaitForSeconds(0.1f);
			barrelLighting.Alpha = 0.25f;
		}
	}

	IEnumerator EnterRoom()
	{
		door.OpenState();
		burlyMen.MixUpCurrentPositions();	// Set up for onscreen order
		
		for (int i = 0; i < 3; i++) {
			// The first two walkers are staggered by PauseBetweenBurlyMen(0.5f). After the third,
			// the whole group's move is awaited before the tutorial and input.
			StartCoroutine(WalkInOutOfRoom(burlyMen.GetRightToLeft(i), burlyMen.BurlyOrder[i], false));
			if (i < 2) {
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			} else {
				yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
			}
		}

		burlyMask.StartTutorial("playerHasDraggedRorbu");
		
		inputMan.EnableInput();
		
		yield return new WaitForSeconds(0.25f);
		StartCoroutine(door.Close());
	}

	// ROOM EXIT

	IEnumerator ExitRoom()
	{
		inputMan.DisableInput();
		
		yield return StartCoroutine(door.Open());
		
		burlyMen.RandomizeBurlyOrder();		// Get a new entrance order for unlocked burly men
		
		// Same stagger as entry but at 1.25f and in current order. The last walker and then the
		// group move are awaited, so LoadRoom resumes only when all are outside.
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
		// The depth change at the door frame is subtracted on entry and added on exit, so the two
		// cancel out. index selects one of three slots and must stay between 0 and 2.
		yield return StartCoroutine(actor.WalkTo(doorFrameWaypoint));
		
		if (!exitingRoom) {
			actor.LocalZ -= outsideBurlyZModifier;
			yield return StartCoroutine(actor.WalkTo(burlyMask.BurlyWaypoints["Door"][index]));
		} else {
			actor.LocalZ += outsideBurlyZModifier;
			yield return StartCoroutine(actor.WalkTo(outsideBurlyWaypoints[index]));
		}
	}

	// SCRIPTED SCENES 

	private IEnumerator Scene_BlacksmitheryNarrative()
	{
		inputMan.DisableInput();
		
		string[] blacksmitheryNarrativeDX;
		
		// Quests
		if ((bool)stateMan.GetValue("CoffeeShop", "talkedToOldBeard")) {
			blacksmitheryNarrativeDX = new string[] { 
				"BLAT_0001", "BLAT_0002", "BLAT_0003", "BLAT_0004", "BLAT_0005" 
			};
		} else {
			blacksmitheryNarrativeDX = new string[] { 
				"BLAK_0001", "BLAK_0002", "BLAK_0003", "BLAK_0004", "BLAK_0005" 
			};
		}
		
		// Pre-conditions
		if (!burlyMen.FacingRight) {
			yield return StartCoroutine(burlyMen.FaceRight(true));
		}
		
		yield return StartCoroutine(EnterNarrative());
		
		// Blacksmith silhouette is to the right
		
		yield return StartCoroutine(blacksmith.PauseAtRestFrame());
		// Not awaited, so the blacksmith turns left while the first line plays.
		// WaitForLineToFinish then rejoins it before the next line.
		StartCoroutine(dxMan.Say(blacksmitheryNarrativeDX[0], false, true));
		yield return StartCoroutine(blacksmith.TurnLeft());
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		yield return StartCoroutine(dxMan.Say(blacksmitheryNarrativeDX[1], false, true));
		yield return StartCoroutine(dxMan.Say(blacksmitheryNarrativeDX[2], false, true));
		yield return StartCoroutine(dxMan.Say(blacksmitheryNarrativeDX[3], false, true));

		// Waits for the rest frame again before the final line starts.
		yield return StartCoroutine(blacksmith.PauseAtRestFrame());
		StartCoroutine(dxMan.Say(blacksmitheryNarrativeDX[4], true, true));
		yield return StartCoroutine(dxMan.WaitForPause());
		
		// Grunt
		yield return new WaitForSeconds(0.25f);
		blacksmith.PlayGrunt();
		
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		
		// Set before ExitNarrative, so the next tap in the first adventure picks the reprise.
		roomState["talkedToBlacksmith"] = true;
		// Called once the last line has finished, after the PauseAtRestFrame calls above.
		blacksmith.ContinueAnim();
		
		yield return StartCoroutine(ExitNarrative());
		
		inputMan.EnableInput();
	}
	
	private IEnumerator Scene_BlacksmitheryNarrativeReprise()
	{
		inputMan.DisableInput();
		
		// Pre-conditions
		if (!burlyMen.FacingRight) {
			yield return StartCoroutine(burlyMen.FaceRight(true));
		}
		
		yield return StartCoroutine(EnterNarrative());
		
		// Blacksmith silhouette is to the right
		
		yield return StartCoroutine(dxMan.Say("BLRP_0001", true, true));
		
		yield return StartCoroutine(ExitNarrative());
		
		inputMan.EnableInput();
	}
	
	private IEnumerator Scene_BlacksmitheryReplay()
	{
		inputMan.DisableInput();
		
		// Pre-conditions
		if (!burlyMen.FacingRight) {
			yield return StartCoroutine(burlyMen.FaceRight(true));
		}
		
		yield return StartCoroutine(EnterNarrative());

		yield return StartCoroutine(blacksmith.PauseAtRestFrame());
		
		yield return StartCoroutine(blacksmith.TurnLeft());
		yield return StartCoroutine(dxMan.Say("BLKR_0001", true, true));
		
		// Once this is set, later taps outside the first adventure go to the reprise.
		roomState["talkedToBlacksmithReplay"] = true;
		
		yield return StartCoroutine(ExitNarrative());
		
		inputMan.EnableInput();
	}
}
