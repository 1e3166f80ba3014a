/*
 * Runs the village exterior: it places the camera and party based on the room they came from,
 * plays the bottle-and-map opening on a first adventure, and turns taps on doors, the boat, the
 * cod rack and the musician into scripted coroutine scenes. Update keeps rescaling the camera zoom
 * by horizontal position while input is active, and only shows the boat near the dock. Doors load
 * their destination room in the background while the party walks over, and unload it if the
 * approach is interrupted. Departing by boat runs a long timed sequence that sends analytics,
 * frees the audio channels and loads the whale interior.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Fishing Village.
/// </summary>
/// <remarks>
/// Interactive exterior scene: the Fishing Village.
/// Loads boat and building interiors.
/// Contains top-level sequence invoking narrative calls to characters,
/// as well as some lower level component cues (like sending information to a Prop)
/// and analytics calls (ie, on leaving town)
/// Multiple exits: leave town via boat, or enter a building (bakery, blacksmithery, chicken shed, coffee shop).
/// </remarks>
public class FishingVillage : Room
{
	// Inspector fields
	// ----------------
	[SerializeField] private bool didMapNarrative;
	/// <summary>
	/// Debug toggles: DebugOptions copies them into saved state only in test builds, and only when
	/// they are set.
	/// </summary>
	[SerializeField] private bool talkedToOldBeard;
	/// <summary>
	/// Expects at least one; InstantiateSeabirds indexes element zero and element numSeabirds - 1
	/// directly.
	/// </summary>
	[SerializeField] private int numSeabirds;
	[SerializeField] private float seabirdZ;
	[SerializeField] private float seabirdScale;

	// Serialized objects.
	[SerializeField] private BoxCollider2D seabirdBoundsCollider;
	[SerializeField] private Bottle bottle;
	[SerializeField] private Map map;
	[SerializeField] private Boat boat;
	[SerializeField] private SeaWater dockWaves;
	[SerializeField] private GameObject texDXGradient;

	[SerializeField] private Prop codRack;
	[SerializeField] private Prop musician;

	[SerializeField] private Door bakeryDoor;
	[SerializeField] private Door blacksmitheryDoor;
	[SerializeField] private ShedDoor chickenShedDoor;
	[SerializeField] private Door coffeeShopDoor;

	[SerializeField] private Seabird seabirdPrefab;
	[SerializeField] private Prop seagullFlock;
	[SerializeField] private Prop whale;
	[SerializeField] private SeaWater water;
	[SerializeField] private Prop sun;

	[SerializeField] private GameObject fgCloudsArrival;
	[SerializeField] private GameObject fgCloudsDeparture;
	[SerializeField] private GameObject bgCloudsDeparture;

	// Inspector mx
	[SerializeField] private AudioClip sfxVillageAmbience;
	[SerializeField] private AudioClip mxBottle;
	[SerializeField] private AudioClip mxMapNarrative;
	[SerializeField] private AudioClip mxMapToVillage;
	[SerializeField] private AudioClip mxFishingVillage;
	[SerializeField] private AudioClip mxFlute;
	[SerializeField] private AudioClip mxRorbu;
	[SerializeField] private AudioClip mxSetSailForAdventure;
	[SerializeField] private AudioClip mxSetSailForAdventure_Full;
	[SerializeField] private AudioClip mxWhaleAttack;


	// Private fields and properties.
	// ------------------------------
	// Primitives and structs.
	private bool approachingDoor;
	private bool approachingMusician;
	private bool bottleMusicFinished;
	/// <summary>
	/// Read once in Start from the coffee shop's saved state, so a conversation there only takes
	/// effect the next time this room starts.
	/// </summary>
	private bool hasTalkedToOldBeard;
	private bool touchingCod;
	private Bounds seabirdBounds;
	private Door targetDoor;
	private float initialSunX;
	private float originalBoatZ;
	private float originalDockWavesZ;
	private float originalWaterZ;
	/// <summary>
	/// Spawn X of each seabird, filled by InstantiateSeabirds before the birds are created.
	/// </summary>
	private float[] seabirdXPositions;

	// Calculation/size control, used in linear interpolations.
	private float innerToOuterDistance;
	/// <summary>
	/// Derived in Start from zoneCenter and the two extents; with the defaults the inner zone spans
	/// -79 to 521 and the outer zone -629 to 1071.
	/// </summary>
	private float innerZoneLeftBound;
	private float innerZoneRightBound;
	private float outerZoneLeftBound;
	private float outerZoneRightBound;
	private float closeSize;
	private float wideSize;
	private float sizeChange;
	/// <summary>
	/// Fraction from 0 at the outer zone edge to 1 at the inner zone edge, written every frame by
	/// Update.
	/// </summary>
	private float pctTraveled;

	// Other objects.
	private IEnumerator coWatchBottleMusic;
	private Seabird[] seabirds;

	// Waypoints and positions.
	private Vector2 camMusicianPositionWide;
	private Vector2 originalCameraPos;
	private Vector2 originalDockColliderOffset;
	private Vector2 originalDockColliderSize;
	private Vector2 shortDockColliderSize;

	private float burlyMusicianApproachWaypoint = 1165;

	/// <summary>
	/// Zoom factors, each multiplied by camera.NormalZoomSize; 1.63 zooms out past normal for the
	/// sea departure.
	/// </summary>
	private float camBoatCheckSizePercentage = 0.15f;
	private float camCloseSizePercentage = 0.4f;
	private float camDepartureSizePercentage = 1.63f;
	private float camMusicianSizePercentage = 0.375f;
	private float camDockApproachSizePercentage = 0.53f;

	/// <summary>
	/// The dock's X; the camera is fully zoomed to the dock size within 300 units of it and fully
	/// close beyond 850.
	/// </summary>
	private float zoneCenter = 221;
	private float innerZoneExtent = 300;
	private float outerZoneExtent = 850;

	private Vector2 camBoatCheckPosition = new Vector2(79f, -256);
	private Vector2 camNarrativePosition = new Vector2(-1810, -459.5f);
	private Vector2 camWidePosition = Vector2.zero;
	private Vector2 camClosePosition = new Vector2(221f, -121f);
	private Vector2 camBurlyMenDockZoomPosition = new Vector2(165.5f, -342);
	private Vector2 camBurlyMenDockPosition = new Vector2(165.5f, -318);
	private Vector2 camMusicianPositionCloseHigh = new Vector2(1098, -192);
	private Vector2 camMusicianPositionCloseLow = new Vector2(1098, -144f);

	private Vector2 dockLowerWaypoint = new Vector2(221f, -364);
	private Vector2 dockUpperWaypoint = new Vector2(221f, -200.4f);
	/// <summary>
	/// Final slots at the top of the dock, indexed by entries of burlyMen.BurlyOrder.
	/// </summary>
	private Vector2[] startingUpperDockWaypoints = { new Vector2(165.5f, -200.4f), new Vector2(221f, -200.4f), new Vector2(280.7f, -200.4f) };
	/// <summary>
	/// Index 2 is also where HastyBeard always ends up, whatever the order.
	/// </summary>
	private Vector2[] lowerDockWaypoints = { new Vector2(175.5f, -364), new Vector2(117.9f, -364), new Vector2(233.1f, -364) };
	private Vector2[] burlyMusicianWaypoints = { new Vector2(1100, -200.4f), new Vector2(1139.75f, -197.4f), new Vector2(1174.25f, -200.4f) };
	/// <summary>
	/// Paired by index with boatDepartureCameraWaypoints: each leg moves the boat and the camera
	/// for the same duration.
	/// </summary>
	private Vector2[] boatDepartureWaypoints = { new Vector2(1625, -313), new Vector2(3250, -130.75f), new Vector2(4000, -130.75f) };
	private Vector2[] boatDepartureCameraWaypoints = { new Vector2(1625, 0), new Vector2(3250, 0), new Vector2(4640, 0) };


	// Properties.
	// -----------
	private float CloseZoomSize
	{
		// With the factor 0.4 and a normal size of 100 this is 40.
		get { return camera.NormalZoomSize * camCloseSizePercentage; }
	}


	// MonoBehaviour methods.
	// ----------------------
	// Use this for initialization.
	protected override void Start()
	{
		base.Start();

		// Set here and not in the field initializer because C# field initializers cannot read
		// another instance field such as camClosePosition.
		camMusicianPositionWide = new Vector2(1098, camClosePosition.y);
		initialSunX = sun.X;
		
		// Seabirds.
		seabirdBounds = seabirdBoundsCollider.bounds;
		seabirdBoundsCollider.enabled = false;
		InstantiateSeabirds();

		if (burlyEngine.TestBuild)
		{
			DebugOptions();
		}

		// The cast assumes the coffee shop state already holds a boolean for this key.
		hasTalkedToOldBeard = (bool)stateMan.GetValue("CoffeeShop", "talkedToOldBeard");

		// A first-time party that has not met OldBeard sees only arrival clouds; otherwise the
		// flock and whale are cloned into the scene for the departure, the sun is raised 120 units
		// and the arrival clouds are hidden.
		if (!hasTalkedToOldBeard && stateMan.FirstAdventure)
		{
			fgCloudsDeparture.SetActive(false);
			bgCloudsDeparture.SetActive(false);
		}
		else
		{
			// The fields are replaced by the clones, so later calls reach the scene instances
			// rather than the serialized originals.
			seagullFlock = Instantiate(seagullFlock);
			whale = Instantiate(whale);
			sun.Y += 120;
			fgCloudsArrival.SetActive(false);
		}
	
		innerToOuterDistance = outerZoneExtent - innerZoneExtent;
		innerZoneLeftBound = zoneCenter - innerZoneExtent;
		innerZoneRightBound = zoneCenter + innerZoneExtent;
		outerZoneLeftBound = zoneCenter - outerZoneExtent;
		outerZoneRightBound = zoneCenter + outerZoneExtent;

		// Each assignment replaces whatever handler the listener held before.
		boat.GetComponent<TouchListener>().OnTouch = OnTouch_Boat;
		bakeryDoor.GetComponent<TouchListener>().OnTouch = OnTouch_BakeryDoor;
		blacksmitheryDoor.GetComponent<TouchListener>().OnTouch = OnTouch_BlacksmitheryDoor;
		chickenShedDoor.GetComponent<TouchListener>().OnTouch = OnTouch_ChickenShedDoor;
		coffeeShopDoor.GetComponent<TouchListener>().OnTouch = OnTouch_CoffeeShopDoor;
		codRack.GetComponent<TouchListener>().OnTouch = OnTouch_CodRack;
		musician.GetComponent<TouchListener>().OnTouch = OnTouch_Musician;

		// The party walks at the close-zoom fraction of the camera's pan speed, matching the speed
		// Update sets on the camera.
		burlyMen.MoveSpeed = camera.MoveSpeed * camCloseSizePercentage;
		burlyMen.SetFootsteps(footsteps);

		burlyMask.peekPastBounds = true;
	}

	// Perform narrative sequence and/or enter interactive mode.
	protected override void OnEnter()
	{
		base.OnEnter();
		
		// Have the burly men and the camera in their intended positions.
		// From a building.
		if (stateMan.PreviousRoom != null &&
			(stateMan.PreviousRoom == "Bakery" ||
			stateMan.PreviousRoom == "Blacksmithery" ||
			stateMan.PreviousRoom == "ChickenShed" ||
			stateMan.PreviousRoom == "CoffeeShop" ||
			stateMan.PreviousRoom == "Credits")
		   )
		{	
			boat.SetSailsDown();
			camera.OrthographicSize = CloseZoomSize;
			camera.Y = camClosePosition.y;
			burlyMen.Y = dockUpperWaypoint.y;
			
			// Coming from the credits, the layered village music has to be loaded again before it
			// can be crossfaded.
			if (stateMan.PreviousRoom == "Credits")
			{
				StartMusic();
			}

			StartCoroutine(mxMan.CrossFade(mxRorbu, mxFishingVillage, mxMan.DefaultVolume, true, 4, false));

			StartCoroutine(musician.FadeInSound(4));
			// Keeps the musician's clip aligned with the flute layer's playback position, so the
			// two stay in step.
			musician.AudioSource.time = mxMan.GetChannel(mxFlute).time;
			audio.Play();

			mxMan.Play(sfxVillageAmbience, 0.3f, true, true);

			if (stateMan.PreviousRoom == "Bakery")
			{
				EnterFromBakery();
			}
			else if (stateMan.PreviousRoom == "Blacksmithery")
			{
				EnterFromBlacksmithery();
			}
			else if (stateMan.PreviousRoom == "ChickenShed")
			{
				EnterFromChickenShed();
			}
			else if (stateMan.PreviousRoom == "CoffeeShop")
			{
				EnterFromCoffeeShop();
			}
			else if (stateMan.PreviousRoom == "Credits")
			{
				StartCoroutine(EnterFromCredits());
			}
		}
		else
		{
			// The opening runs only on the first adventure and only until roomState records it as
			// done.
			if(stateMan.FirstAdventure && !(bool)roomState["didMapNarrative"])
			{
				// Bottle, map and gradient exist only for this sequence, so they are cloned on
				// demand.
				bottle = Instantiate(bottle);
				map = Instantiate(map);
				texDXGradient = Instantiate(texDXGradient);
				StartCoroutine(Scene_MapNarrative());
			}
			else
			{
				boat.SetSailsDown();
				// Normal entry puts the camera at the dock zoom, which matches the wide size
				// Update applies in the inner zone.
				camera.OrthographicSize = camera.NormalZoomSize * camDockApproachSizePercentage;
				camera.Position2D = camClosePosition;
				burlyMen.Position2D = dockUpperWaypoint;
				StartCoroutine(mxMan.FadeIn(sfxVillageAmbience, 0.3f, defaultFadeTime, true));
				StartMusic();
				EnterFromMainMenu();
			}
		}
	}

	// Every frame update, call if we're on an interactive screen.
	protected override void Update()
	{
		base.Update();
		// Zoom is left to the running coroutine while the camera is zooming or input is disabled.
		if (!camera.IsZooming && inputMan.InputActive)
		{
			closeSize = camera.NormalZoomSize * camCloseSizePercentage;
			wideSize = camera.NormalZoomSize * camDockApproachSizePercentage;

			// Inner zone: constant dock zoom with the boat shown.
			if (camera.X > innerZoneLeftBound && camera.X < innerZoneRightBound)
			{
				if (!boat.IsVisible)
				{
					boat.Show();
				}

				// Mathf.Approximately avoids rewriting the size every frame over float noise.
				if (!Mathf.Approximately(camera.OrthographicSize, wideSize))
				{
					camera.MainCamera.orthographicSize = wideSize;
				}
			}
			else if (camera.X > outerZoneLeftBound && camera.X < outerZoneRightBound)
			{
				if (!boat.IsVisible)
				{
					boat.Show();
				}

				// Example with the defaults, normal size 100 and camera X 700: distance from 221
				// is 479, (850 - 479) / 550 = 0.675, so size = 40 + 13 * 0.675, about 48.8.
				pctTraveled = (outerZoneExtent - Mathf.Abs(zoneCenter - camera.X)) / innerToOuterDistance;
				sizeChange = wideSize - closeSize;
				camera.MainCamera.orthographicSize = closeSize + sizeChange * pctTraveled;
			}
			else
			{
				// Outside both zones the boat is hidden and the close size is held.
				if (boat.IsVisible)
				{
					boat.Hide();
				}

				if (!Mathf.Approximately(camera.OrthographicSize, closeSize))
				{
					camera.MainCamera.orthographicSize = closeSize;
				}
			}

			// Adjust X pan proportional to current scaling.
			camera.MoveSpeed = camera.StandardMoveSpeed * (closeSize / camera.NormalZoomSize);
		}
	}

	// OnExit.
	protected override void OnExit()
	{
		base.OnExit();
		// Restores the pan speed that Update scaled down.
		camera.MoveSpeed = camera.StandardMoveSpeed;
	}


	// Input events handlers.
	// ----------------------
	private void OnTouch_BakeryDoor(TouchInfo touch)
	{
		OnTouch_Door(bakeryDoor);
	}

	private void OnTouch_BlacksmitheryDoor(TouchInfo touch)
	{
		OnTouch_Door(blacksmitheryDoor);
	}

	private void OnTouch_Boat(TouchInfo touch)
	{
		// The whale departure needs either a first adventure with OldBeard already met or a later
		// adventure; otherwise the boat check dialogue runs instead.
		if((stateMan.FirstAdventure && hasTalkedToOldBeard) || stateMan.NumAdventures > 1)
		{
			// Whale attack!
			StartCoroutine(Scene_WhaleAttack());
		}
		else
		{
			StartCoroutine(Scene_BoatCheckNarrative());
		}
	}

	private void OnTouch_ChickenShedDoor(TouchInfo touch)
	{
		OnTouch_Door(chickenShedDoor);
	}

	private void OnTouch_CodRack(TouchInfo touch)
	{
		// Ignored while the rack is still animating, so repeated taps do not restart it.
		if (!codRack.IsAnimating)
		{
			codRack.PlayAnimation(false);
		}
	}

	private void OnTouch_Musician(TouchInfo touch)
	{
		// Trigger the musician acknowledgment sequence.
		if (!approachingMusician)
		{
			approachingMusician = true;

			// The full scene plays once; Scene_MusicianNarrative sets the flag, so later taps get
			// the reprise.
			if (!(bool)roomState["talkedToMusician"])
			{
				StartCoroutine(burlyMen.WalkTo(burlyMusicianWaypoints, Scene_MusicianNarrative(), StopApproachingMusician(), true, true, false));
			}
			else
			{
				StartCoroutine(burlyMen.WalkTo(burlyMusicianWaypoints, Scene_MusicianNarrativeReprise(), StopApproachingMusician(), true, true, false));
			}

			if (approachingMusician)
			{
				StartCoroutine(burlyMask.PanCameraTo(camMusicianPositionWide, true));
			}
		}
	}

	private void OnTouch_CoffeeShopDoor(TouchInfo touch)
	{
		OnTouch_Door(coffeeShopDoor);
	}
	
	private void OnTouch_Door(Door newTargetDoor)
	{
		// Taps on an already open door do nothing.
		if (!newTargetDoor.IsOpen)
		{
			// StopApproachingDoor clears approachingDoor before its first yield, so the check
			// below passes in the same tap and the new door is approached at once.
			if (approachingDoor && targetDoor != newTargetDoor)
			{
				// If another door is open or in the process of opening,
				// we need to close that door before opening this one.
				StartCoroutine(StopApproachingDoor(targetDoor));
			}

			if (!approachingDoor)
			{
				approachingDoor = true;
				targetDoor = newTargetDoor;
				// EnterRorbu loads the door's destination and StopApproachingDoor unloads it and
				// closes the door, so the two undo each other.
				StartCoroutine(burlyMask.MoveToPoint(targetDoor.X, targetDoor.X, EnterRorbu(), StopApproachingDoor(targetDoor)));

				if (targetDoor != chickenShedDoor)
				{
					StartCoroutine(targetDoor.Open());
				}
				else
				{
					StartCoroutine(chickenShedDoor.Open());
				}
			}
		}
	}


	private void DebugOptions()
	{
		// Instantly turn on things that take many clicks to enable.
		if (didMapNarrative)
		{
			// Only true values are written, so unticked toggles never overwrite saved progress.
			roomState["didMapNarrative"] = didMapNarrative;
		}
		if (talkedToOldBeard)
		{
			stateMan.SetValue("CoffeeShop", "talkedToOldBeard", talkedToOldBeard);
		}
	}

	private void SendAnalyticsEvent()
	{
		// Gathers choices from this room, the interiors and the visited paths into one event, sent
		// just before the whale interior loads.
		analyticsEventData = new Dictionary<string, object>
		{
			{ "talkedToMusician", roomState["talkedToMusician"] },
			{ "talkedToBaker", stateMan.GetValue("Bakery", "talkedToBaker") },
			{ "talkedToBlacksmith", stateMan.GetValue("Blacksmithery", "talkedToBlacksmith") },
			{ "numEggs", stateMan.VisitedPaths["numEggs"] },
			{ "numChicks", stateMan.VisitedPaths["numChicks"] },
			{ "talkedToCow", stateMan.VisitedPaths["talkedToCow"] },
			{ "bookOneLeaningLeft", stateMan.GetValue("CoffeeShop", "bookOneLeaningLeft") },
			{ "bookTwoLeaningLeft", stateMan.GetValue("CoffeeShop", "bookTwoLeaningLeft") },
			{ "bookThreeLeaningLeft", stateMan.GetValue("CoffeeShop", "bookThreeLeaningLeft") }
		};
		stateMan.AnalyticsEvent("departedVillage", analyticsEventData);
	}

	private int PositionModifier()
	{
		// Integer Random.Range excludes its maximum, so this returns -100 to 100 inclusive.
		return Random.Range(-100, 101);
	}

	private float RandomSeabirdY()
	{
		return Random.Range(seabirdBounds.min.y, seabirdBounds.max.y);
	}

	private void InstantiateSeabirds()
	{
		// Example: bounds 1000 wide with 5 birds gives 200-unit segments; the first bird sits 100
		// to 200 units in from the left edge, the middle ones follow at 200-unit steps, the last
		// sits 100 to 200 in from the right edge.
		float currentWidthSegment = seabirdBounds.size.x / numSeabirds;
		seabirdXPositions = new float[numSeabirds];
		
		seabirdXPositions[0] = seabirdBounds.min.x + currentWidthSegment * 0.5f + Mathf.Abs(PositionModifier());
		for (int i = 1; i < numSeabirds - 1; i++)
		{
			seabirdXPositions[i] = seabirdXPositions[i - 1] + currentWidthSegment;
		}
		// With exactly one bird this overwrites element zero, leaving it near the right edge.
		seabirdXPositions[numSeabirds - 1] = seabirdBounds.max.x - currentWidthSegment * 0.5f - Mathf.Abs(PositionModifier());

		// Only the inner birds get the signed jitter of up to 100 units; the ends are nudged
		// inward only.
		for (int i = 1; i < numSeabirds - 1; i++)
		{
			seabirdXPositions[i] += PositionModifier();
		}

		seabirds = new Seabird[numSeabirds];

		for (int i = 0; i < numSeabirds; i++)
		{
			if (i == 0)
			{
				seabirds[i] = Instantiate(seabirdPrefab,
												   new Vector3(seabirdXPositions[i], RandomSeabirdY(), seabirdZ),
												   Quaternion.identity);
			}
			else
			{
				// Each later bird sits 10 units deeper than the previous one, so the flock layers
				// in a fixed depth order.
				seabirds[i] = Instantiate(seabirdPrefab,
												   new Vector3(seabirdXPositions[i], RandomSeabirdY(), seabirds[i - 1].Z + 10),
												   Quaternion.identity);
			}
			
			seabirds[i].SetMovementBounds(seabirdBounds);
			seabirds[i].LocalScale = new Vector3(seabirdScale, seabirdScale, 1);
			
			// Integer range 0 to 1, so about half the birds face the other way.
			if (Random.Range(0, 2) == 1)
			{
				seabirds[i].Flip();
			}
		}
	}

	private IEnumerator StopApproachingDoor(Door door)
    {
		// A door left for another keeps the new door's approach flagged.
		if (door == targetDoor)
		{
			approachingDoor = false;
		}
		// Drops the room that EnterRorbu started loading for this door.
		SceneManager.UnloadScene(door.Destination);

        // Closing is deferred until the opening animation finishes.
        while (door.IsAnimating)
        {
            yield return null;
        }

		if (door != chickenShedDoor)
		{
			StartCoroutine(door.Close());
		}
		else
		{
			StartCoroutine(chickenShedDoor.Close());
		}
		yield return null;
	}

	private IEnumerator EnterRorbu()
	{
		// Input stays disabled until the next room takes over.
		inputMan.DisableInput();
		// Loading starts while the door opens and the party walks, so activation can follow right
		// after both finish.
		stateMan.LoadRoom(targetDoor.Destination, false);

		while (!targetDoor.IsOpen || burlyMen.IsMoving)
		{
			yield return null;
		}

		yield return StartCoroutine(stateMan.ActivateNextRoomAtEndOfFrame());
		// The ambience channel is released only after the new room is active.
		mxMan.EmptyChannel(sfxVillageAmbience);
	}

	private IEnumerator ApproachBoat(bool setupForWhaleAttack = false)
	{
		StartCoroutine(WalkBurlyMenDownDock());
		// Cancels any earlier waypoint move so it does not fight the dock walk.
		burlyMask.CancelPreviousWaypointMove();
		
		// The whale departure frames the whole harbour at normal zoom; the boat check stays close
		// on the boat.
		if (setupForWhaleAttack)
		{
			StartCoroutine(burlyMask.PanAndZoomCameraTo(camWidePosition, camera.NormalZoomSize, 2.5f));
		}
		else
		{
			StartCoroutine(burlyMask.PanAndZoomCameraTo(camBoatCheckPosition, camera.NormalZoomSize * camCloseSizePercentage, 2.5f));
		}
			
		// Returns only once both the camera and all three men have stopped.
		while (camera.IsMoving || burlyMen.IsMoving)
		{
			yield return null;
		}
	}

	private IEnumerator WalkBurlyMenUpDock()
	{
		StartCoroutine(camera.PanAndZoomTo(camClosePosition, camera.NormalZoomSize * camDockApproachSizePercentage, 3f));
		burlyMen.CancelWalk();

		// Staggered starts, each man heading to the upper slot picked by his BurlyOrder entry.
		StartCoroutine(WalkUpDock(burlyMen.RightBurlyMan, startingUpperDockWaypoints[burlyMen.BurlyOrder[0]]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(WalkUpDock(burlyMen.CenterBurlyMan, startingUpperDockWaypoints[burlyMen.BurlyOrder[1]]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(WalkUpDock(burlyMen.LeftBurlyMan, startingUpperDockWaypoints[burlyMen.BurlyOrder[2]]));

		while (camera.IsMoving || burlyMen.IsMoving)
		{
			yield return null;
		}
	}

	private IEnumerator WalkBurlyMenDownDock()
	{
		burlyMen.CancelWalk();
		// A fresh random order each time decides who walks first and which lower slot each man
		// takes.
		burlyMen.RandomizeBurlyOrder();

		for (int i = 0; i < 3; i++)
		{
			StartCoroutine(WalkDownDock(burlyMen.GetInCurrentOrder(i), lowerDockWaypoints[burlyMen.BurlyOrder[i]]));
			
			if (i < 2)
			{
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			}
			else
			{
				// After the third man starts, this waits for all moves rather than a fixed pause.
				yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
			}
		}
    }
	
	private IEnumerator WalkUpDock(Actor actor, Vector2 finalWaypoint)
	{
		actor.FaceDirection(Actor.Facing.Left);
		
		// First, all the way down the dock.
		yield return StartCoroutine(actor.WalkTo(dockLowerWaypoint));

		// Then back up to the upper deck, respectively.
		yield return StartCoroutine(actor.WalkTo(dockUpperWaypoint));
		yield return StartCoroutine(actor.WalkTo(finalWaypoint));
	}

	private IEnumerator WalkDownDock(Actor actor, Vector2 finalWaypoint)
	{
		// Gather at the top of the dock first.
		yield return StartCoroutine(actor.WalkTo(dockUpperWaypoint));
		actor.FaceDirection(Actor.Facing.Left);

		// HastyBeard skips the shared lower waypoint and heads straight to the last lower slot.
		if (actor == burlyMen.HastyBeard)
		{
			yield return StartCoroutine(actor.WalkTo(lowerDockWaypoints[2]));
			actor.FaceDirection(Actor.Facing.Left);
		}
		else
		{
			yield return StartCoroutine(actor.WalkTo(dockLowerWaypoint));
			yield return StartCoroutine(actor.WalkTo(finalWaypoint));
			actor.FaceDirection(Actor.Facing.Left);
		}
	}

	private IEnumerator StopApproachingMusician()
	{
		approachingMusician = false;
		yield return null;
	}

    private IEnumerator EnterMusicianNarrative()
	{
		inputMan.DisableInput();
		// Cleared here as well, because this scene is reached by a completed walk and another tap
		// must be able to start a new one later.
		approachingMusician = false;

		if (!burlyMask.AtMin)
		{
			yield return StartCoroutine(burlyMask.CoContractToMin());
		}

		// Adjust sorting layers.
		originalWaterZ = water.Z;
		// Water moves one unit past the dialogue overlay's depth for the scene; originalWaterZ
		// restores it in ExitMusicianNarrative.
		water.Z = dxOverlay.Z + 1;

		// Have characters face left (burly men already should, but it can't hurt).
		StartCoroutine(burlyMen.FaceLeft(true, true));
		
		// Pan and zoom the camera.
		yield return StartCoroutine(burlyMask.PanAndZoomCameraTo(camMusicianPositionCloseHigh, camMusicianSizePercentage * CloseZoomSize, 1f));

		// Fade in the UI, theatric scrims, begin narrative.
		StartCoroutine(burlyMask.FadeOut(defaultFadeTime));
		yield return StartCoroutine(EnterNarrative());

		// Now pan around to adjust the view.
		yield return StartCoroutine(camera.PanTo(camMusicianPositionCloseLow, 0.5f));
	}

	private IEnumerator ExitMusicianNarrative()
	{
		yield return StartCoroutine(camera.PanTo(camMusicianPositionCloseHigh, 0.5f));

		// Fade out the UI, theatric scrims.
		StartCoroutine(burlyMask.FadeIn(defaultFadeTime));

		// Resume gameplay.
		yield return StartCoroutine(ExitNarrative());

		// Set water back to its default sorting layer.
		water.Z = originalWaterZ;

		// Return to the dock.
		yield return StartCoroutine(camera.PanAndZoomTo(camMusicianPositionWide, CloseZoomSize, 1f));

		// Reset the burly men.
		burlyMask.SetMenWalkTargetY(dockUpperWaypoint.y);
		inputMan.EnableInput();
    }

	private void EnterFromMainMenu()
	{
		inputMan.EnableInput();
	}

	private void EnterFromBakery()
	{		
		camera.X = bakeryDoor.X;
		burlyMen.X = bakeryDoor.X;

		// The door is snapped open and then animated shut, so the party appears to have just
		// stepped out.
		bakeryDoor.OpenState();
		StartCoroutine(bakeryDoor.Close());

		inputMan.EnableInput();
	}

	private void EnterFromBlacksmithery()
	{
		camera.X = blacksmitheryDoor.X;
		burlyMen.X = blacksmitheryDoor.X;

		blacksmitheryDoor.OpenState();
		StartCoroutine(blacksmitheryDoor.Close());

		inputMan.EnableInput();
	}

	private void EnterFromChickenShed()
	{
		camera.X = chickenShedDoor.X;
		burlyMen.X = chickenShedDoor.X;
		
		chickenShedDoor.OpenState();
		StartCoroutine(chickenShedDoor.Close());

		inputMan.EnableInput();
	}

	private void EnterFromCoffeeShop()
	{
		camera.X = coffeeShopDoor.X;
		burlyMen.X = coffeeShopDoor.X;

		coffeeShopDoor.OpenState();
		StartCoroutine(coffeeShopDoor.Close());

		// Input is enabled here except after credits, where EnterFromCredits enables it once its
		// fade ends.
		if (stateMan.PreviousRoom != "Credits")
		{
			inputMan.EnableInput();
		}
	}

	private IEnumerator EnterFromCredits()
	{
		camera.X = coffeeShopDoor.X;
		burlyMen.X = coffeeShopDoor.X;
		StartCoroutine(burlyMen.FaceDirection(Actor.Facing.Left, false, false)); // Jump cut!
		// Screen starts filled with colour and fades away, hiding the jump cut.
		burlyMask.FillScreenWithColor();

		StartCoroutine(mxMan.FadeIn(sfxVillageAmbience, 0.3f, defaultFadeTime, true));

		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(defaultFadeTime));
		inputMan.EnableInput();
	}


	private IEnumerator WatchBottleMusic()
	{
		// Null when the bottle track is not loaded; the map track then simply plays at once.
		AudioSource bottleMusicChannel = mxMan.GetChannel(mxBottle);

		if (bottleMusicChannel != null)
		{
			// Time at which the music will stop.
			float timeRemaining;

			do
			{
				yield return null;
				timeRemaining = mxBottle.length - bottleMusicChannel.time;
			} 
			while (timeRemaining > 4 * DeltaTime);	// We can't fully control the audio stop point
													// relative to the visuals in the scene, so this
													// leaves just enough time for the next scheduled
													// cue to kick in.

			mxMan.PlayScheduled(mxMapNarrative, (float)AudioSettings.dspTime + timeRemaining, true);
			yield return new WaitForSeconds(timeRemaining);
		}
		else
		{
			mxMan.Play(mxMapNarrative, true);
		}

		// Scene_MapNarrative reads this flag to decide which track to crossfade from.
		bottleMusicFinished = true;
		yield return null;
	}

	private void StartMusic()
	{
		// Three layers are loaded together; only the village theme is audible, the flute and rorbu
		// layers sit at volume 0 for later crossfades.
		mxMan.Load(mxFishingVillage, mxMan.DefaultVolume, true);
		mxMan.Load(mxFlute, 0, true);
		mxMan.Load(mxRorbu, 0, true);
		mxMan.Play();

		musician.PlayAudio();
	}

	// Coroutines.
	// -----------
	private IEnumerator Scene_MapNarrative()
	{
		// Set-up.
		if (stateMan.PreviousRoom != "MainMenu")
		{
			mxMan.Play(mxMapNarrative, true);
			bottleMusicFinished = true;
		}
		else
		{
			// Begin the bottle music immediately.
			coWatchBottleMusic = WatchBottleMusic();
			StartCoroutine(coWatchBottleMusic);
			mxMan.Load(mxMapNarrative, true);
		}

		bottle.Disable();

		// Disable characters.
		burlyMen.Disable();

		// And the art.
		burlyMask.FillScreenWithColor();
		texDXGradient.SetActive(false);

		// Ignore camera bounds, as waypoints are offscreen for this sequence.
		camera.ignoreBounds = true;
		// The opening starts far to the left of the village, outside the normal camera bounds.
		camera.Position2D = camNarrativePosition;

		// Reposition the boat.
		originalBoatZ = boat.Z;
		// Layer 5 is Unity's built-in UI layer, so the boat is drawn in the UI view during the map
		// sequence.
		boat.Layer = 5;
		boat.Position = new Vector3(0, 146.5f, 100);
		boat.Water.SetColor(Color.white, false);
		boat.Water.Alpha = 0.5f;
		boat.HideDetails();
		boat.Disable();

		yield return StartCoroutine(dxMan.Say("MAPN_0001", false, true));
		
		// Bottle materializes.
		bottle.Enable();
		yield return StartCoroutine(bottle.Reveal(1f));
		yield return new WaitForSeconds(0.25f);

		// Pull cork.
		yield return StartCoroutine(bottle.Uncork());
		yield return new WaitForSeconds(0.25f);

		// Map extracts and unrolls.
		yield return StartCoroutine(bottle.ExtractMap());
		yield return StartCoroutine(map.Unroll());
		bottle.Disable();

		// Pause and take in contents.
		yield return new WaitForSeconds(2);
		yield return StartCoroutine(map.MoveTo(new Vector2(map.X, -638), 0.75f));

		yield return StartCoroutine(dxMan.Say("MAPN_0002", false, true));
		yield return StartCoroutine(dxMan.Say("MAPN_0003", false, true));
		yield return StartCoroutine(dxMan.Say("MAPN_0004", false, true));

		// Move back to center.
		yield return StartCoroutine(map.MoveTo(new Vector2(map.X, 0), 0.75f));

		// Roll up map.
		boat.Enable();
		yield return StartCoroutine(map.RollUp());
		map.Disable();

		// Aw yeah go outside.
		yield return StartCoroutine(dxMan.Say("MAPN_0005", true, false));
		yield return new WaitForSeconds(0.4f);

		// Start other music.
		if (bottleMusicFinished)
		{
			StartCoroutine(mxMan.CrossFade(mxMapNarrative, mxMapToVillage, mxMan.DefaultVolume, false, 0.5f, true));
		}
		else
		{
			// Stop bottle music.
			if (coWatchBottleMusic != null)
			{
				StopCoroutine(coWatchBottleMusic);
				coWatchBottleMusic = null;
			}
			mxMan.Stop(mxMapNarrative, false);

			StartCoroutine(mxMan.CrossFade(mxBottle, mxMapToVillage, mxMan.DefaultVolume, false, 0.5f, true));
		}

		// Rush outside.
		boat.ForceWaveAnimation();
		StartCoroutine(boat.MoveTo(new Vector2(boat.X + 100, boat.Y), 0.5f));
		yield return new WaitForSeconds(0.1f);

		// Move the dialogue away behind the gradient.
		texDXGradient.SetActive(true);
		yield return StartCoroutine(dxMan.MoveTo(new Vector2(-2400, dxMan.Y - 313), 4));
		texDXGradient.SetActive(false);
		dxMan.Clear();

		// Rock out to the boat!
		boat.AutoWaveAnimation();
		StartCoroutine(boat.FadeInDetails(4));

		// Dissolve to village.
		StartCoroutine(boat.Water.TransitionToColor(boat.DefaultWaterColor, 4));
		StartCoroutine(burlyMask.FadeOutFullScreenColor(4));

		// Fade in village ambience and pan the camera over.
		StartCoroutine(mxMan.FadeIn(sfxVillageAmbience, 0.3f, 4, true));
		StartCoroutine(boat.MoveTo(new Vector2(0, -313), 4));
		StartCoroutine(camera.PanTo(new Vector2(-958, 0), 4));
		yield return StartCoroutine(camera.WaitForMoveToFinish());

		// Convert boat so it's world space (to avoid ortho size trickery).
		Vector3 newBoatPosition = BurlyCamera.Manager.MainCamera.ScreenToWorldPoint(UICamera.Manager.Camera.WorldToScreenPoint(boat.Position));
		boat.Layer = 0;
		boat.Position = newBoatPosition;
		// The converted Z comes from screen depth, so the saved Z is restored.
		boat.Z = originalBoatZ;

		// Move boat into loading area.
		StartCoroutine(boat.MoveTo(new Vector2(30, -313), 4.25f));
		
		yield return StartCoroutine(camera.PanTo(camWidePosition, 4.25f));

		// Pause.
		yield return new WaitForSeconds(0.7f);

		// Lower sails, complete scene.
		yield return StartCoroutine(boat.LowerSails());
		yield return new WaitForSeconds(0.3f);

		// Show the burly men.
		burlyMen.Enable();
		yield return new WaitForSeconds(0.25f);

		// Things are complete: release our direct handle to mxBottle and mxMapNarrative so the
		// multichannel object can free them from memory.
		mxMan.EmptyChannel(mxBottle);
		mxMan.EmptyChannel(mxMapNarrative);
		mxMan.EmptyChannel(mxMapToVillage);

		StartMusic();

		yield return StartCoroutine(WalkBurlyMenUpDock());

		camera.ignoreBounds = false;
		// Saved so OnEnter skips the opening on later visits.
		roomState["didMapNarrative"] = true;
		stateMan.SaveState();
		inputMan.EnableInput();
	}

	private IEnumerator Scene_BoatCheckNarrative()
	{
		inputMan.DisableInput();

		yield return StartCoroutine(boat.RaiseSails());
		yield return new WaitForSeconds(0.1f);

		yield return StartCoroutine(ApproachBoat());

		// Dock.
		StartCoroutine(boat.Water.TransitionToColor(boat.DefaultNarrativeWaterColor, defaultFadeTime));
		StartCoroutine(boat.FadeOutDetails(defaultFadeTime));
		StartCoroutine(dockWaves.FadeOut(defaultFadeTime, true));
		yield return StartCoroutine(EnterNarrative());

		// Left man turns right for the dialogue and back afterward.
		if (stateMan.FirstAdventure)
		{
			// First adventure.
			burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);
			yield return StartCoroutine(dxMan.SayScene("Boat Check Narrative"));
			burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Left);
		}
		else
		{
			// Back for adventures.
			yield return StartCoroutine(dxMan.SayScene("Boat Check Replay"));
		}
		
		// Undock.
		StartCoroutine(boat.Water.TransitionToColor(boat.DefaultWaterColor, defaultFadeTime));
		StartCoroutine(boat.FadeInDetails(defaultFadeTime));
		StartCoroutine(dockWaves.FadeIn(defaultFadeTime));
		yield return StartCoroutine(ExitNarrative());

		// Returning adventurers set sail straight away.
		if (!stateMan.FirstAdventure)
		{
			StartCoroutine(Scene_WhaleAttack(false));
		}
		else
		{
			yield return StartCoroutine(boat.LowerSails());
			yield return new WaitForSeconds(0.1f);
			
			yield return StartCoroutine(WalkBurlyMenUpDock());
			inputMan.EnableInput();
		}
	}

	private IEnumerator Scene_MusicianNarrative()
	{
		// Set before the scene plays, so an interrupted scene still counts and the reprise runs
		// next time.
		roomState["talkedToMusician"] = true;

		// Standard opening.
		yield return StartCoroutine(EnterMusicianNarrative());

		yield return StartCoroutine(musician.WaitForAnimationToFinish());

		// Pause accordion, say words.
		StartCoroutine(musician.FadeOutSound(0.1333f, false));
		yield return StartCoroutine(musician.CoPlayAnimation("Musician-Pause", false));
		yield return new WaitForSeconds(0.5f);
		
		if (stateMan.FirstAdventure)
		{
			if (!hasTalkedToOldBeard)
			{
				yield return StartCoroutine(dxMan.SayScene("Musician Narrative"));
			}
			else
			{
				yield return StartCoroutine(dxMan.Say("MUSA_0001", true, true));
			}
		}
		else
		{
			yield return StartCoroutine(dxMan.Say("MUSR_0001", true, true));
		}

		// Resume playing.
		yield return StartCoroutine(musician.CoPlayAnimation("Musician-Pause_Reverse", false));

		musician.Volume = musician.DefaultVolume;
		musician.PlayAnimation("Musician-Play", false);

		yield return StartCoroutine(ExitMusicianNarrative());
	}
	
	private IEnumerator Scene_MusicianNarrativeReprise()
	{
		yield return StartCoroutine(EnterMusicianNarrative());
		yield return StartCoroutine(dxMan.Say("MURP_0001", true, true));
		yield return StartCoroutine(ExitMusicianNarrative());
	}

	private IEnumerator Scene_WhaleAttack(bool approachBoat = true)
	{
        // Setup.
        inputMan.DisableInput();
		// Departure waypoints reach X 4640, well beyond the normal camera bounds.
		camera.ignoreBounds = true;
		seagullFlock.Enable();
		
		if (approachBoat)
		{
			yield return StartCoroutine(boat.RaiseSails());
			yield return new WaitForSeconds(0.1f);

			yield return StartCoroutine(ApproachBoat(true));
			yield return new WaitForSeconds(0.3f);

			burlyMen.Disable();
			yield return new WaitForSeconds(0.1f);
		}
		else
		{
			StartCoroutine(camera.PanAndZoomTo(camWidePosition, camera.NormalZoomSize, 2.5f));
			yield return new WaitForSeconds(0.3f);
			burlyMen.Disable();
			yield return new WaitForSeconds(0.1f);
			
			while (camera.IsMoving)
			{
				yield return null;
			}
		}
		
		musician.StopSound();

		// Change Music.
		if (stateMan.FirstAdventure)
		{
			StartCoroutine(mxMan.CrossFade(mxFishingVillage, mxSetSailForAdventure, mxMan.DefaultVolume, false, 1f, true));
		}
		else
		{
			StartCoroutine(mxMan.CrossFade(mxFishingVillage, mxSetSailForAdventure_Full, mxMan.DefaultVolume, false, 1f, true));
		}

		yield return new WaitForSeconds(0.5f);

		// Sail away, and get ready in case of whale attack!
		float panTime = 6;
		// Returning players get shorter legs for the longer departure track.
		if (!stateMan.FirstAdventure)
		{
			panTime = 5.2000003f;
		}

		StartCoroutine(camera.PanTo(boatDepartureCameraWaypoints[0], panTime));
		// Each leg waits on the boat only; the camera pan started alongside it uses the same
		// duration, so both arrive together.
		yield return StartCoroutine(boat.MoveTo(boatDepartureWaypoints[0], panTime));

		// The middle leg also zooms out to 1.63 times the normal size.
		StartCoroutine(camera.PanAndZoomTo(boatDepartureCameraWaypoints[1], camDepartureSizePercentage * camera.NormalZoomSize, panTime));
		yield return StartCoroutine(boat.MoveTo(boatDepartureWaypoints[1], panTime));

		StartCoroutine(camera.PanTo(boatDepartureCameraWaypoints[2], panTime));
		yield return StartCoroutine(boat.MoveTo(boatDepartureWaypoints[2], panTime));

		if (stateMan.FirstAdventure)
		{
			// Enter narrative.
			StartCoroutine(boat.Water.FadeOut(defaultFadeTime));
			StartCoroutine(boat.FadeOutDetails(defaultFadeTime));
			yield return StartCoroutine(EnterNarrative());

			// Pan and adjust a little so the important stuff is in frame.
			yield return StartCoroutine(camera.PanTo(new Vector2(camera.X, -257)));

			// First time? The seagulls.
			yield return StartCoroutine(dxMan.SayScene("The Birds"));

			// Stop bobbing.
			boat.DisableWaveAnimation();
			StartCoroutine(boat.MoveTo(new Vector2(boat.X + 50, boat.Y), 2.9f));
			
			// Resume normal water activity.
			StartCoroutine(boat.Water.FadeIn(1f, defaultFadeTime));
			StartCoroutine(boat.FadeInDetails(defaultFadeTime));

			// Exit narrative.
			yield return StartCoroutine(ExitNarrative());
		}

		// WHALE HELLO THERE
		seagullFlock.Z = 800;
		boat.Z = 800;
		boat.Water.Disable();
		whale.PlayAnimation("Whale-Attack", false);
		yield return new WaitForSeconds(0.4f);

		if (stateMan.FirstAdventure)
		{
			// Whale attack music only on the first departure.
			mxMan.Play(mxWhaleAttack, false);
		}

		yield return new WaitForSeconds(1.5f);

		// Vroom vroom bye bye!
		boat.DisableWaveAnimation();
		StartCoroutine(boat.MoveTo(new Vector2(boat.X - 75, boat.Y), 2.8f));
		yield return new WaitForSeconds(2.5f);

		// Whooooosh cut to black!
		StartCoroutine(camera.PanAndZoomTo(new Vector2(4140, camera.Y), camera.NormalZoomSize, 0.3f));
		yield return new WaitForSeconds(0.2333f);

		// Quickly fade out final SFX.
		StartCoroutine(seagullFlock.FadeOutSound(0.0667f, false));

		// Fill the screen with colour.
		yield return StartCoroutine(burlyMask.FadeInFullScreenColor(new Color(0.5f, 0.431f, 0.349f), 0.0667f));

		camera.ignoreBounds = false;

		// Clean-up: release references to the music and ambience tracks used here.
		yield return StartCoroutine(mxMan.FadeOut(sfxVillageAmbience, 2, true, true));
		mxMan.EmptyChannel(mxFishingVillage);
		mxMan.EmptyChannel(mxRorbu);
		mxMan.EmptyChannel(mxFlute);
		mxMan.EmptyChannel(mxSetSailForAdventure);

		// Analytics and the room load wait until the whale's audio has finished.
		while(whale.IsPlayingAudio)
		{
			yield return null;
		}

		SendAnalyticsEvent();
		yield return StartCoroutine(LoadRoom("Whale Interior"));
    }
}
