using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base room: Awake finds or creates the shared managers and reads the room bounds; Start resets
/// the camera, mask, characters, waypoints and dialogue for this room.
/// </summary>
public class Room : Prop {
	// Cache reference to BurlyCamera instance
	protected BurlyCamera             camera;
	
	// Assignments in Inspector
	[SerializeField] protected      BurlyMen       burlyMen;
	[SerializeField] private        bool           hasDialogue = true;
	[SerializeField] private        bool           hasBurlyMen = true;
	[SerializeField] private        BurlyWaypoints.RoomWaypoints roomWaypoints;
	[SerializeField] protected      Vector3        initialBurlyPosition   = Vector3.zero;
	[SerializeField] protected      Vector3        initialBurlyScale      = Vector3.one;
	[SerializeField] protected      Vector2        initialCameraPosition;
	[SerializeField] protected      string         initialCameraWaypoint;
	[SerializeField] protected      float          initialCameraSize      = 768.0f;
	[SerializeField] protected      BurlyEngine    burlyEngine;
	[SerializeField] protected      Color          maskColor              = Color.white;
	[SerializeField] protected      Color          textColor              = Color.white;
	[SerializeField] protected      MXMan          mxMan;
	[SerializeField] protected      SFXMan         sfxMan;
	[SerializeField] protected      Prop           dxOverlay;
	[SerializeField] private        BurlyMask.MaskType maskType;
	[SerializeField] protected		AudioClip[]	   footsteps;
	
	// References to cached components
	protected BurlyParallax           burlyParallax;
	protected BurlyMask               burlyMask;
	protected Dictionary<string, object> roomState;
	protected Dictionary<string, object> analyticsEventData;
	protected DXMan                   dxMan;
	protected BurlyCurves             burlyCurves;
	protected InputMan                inputMan;
	protected StateMan                stateMan;
	protected UICamera                uiCamera;
	
	// Get room name from GameObject name
	private   string roomName;
	
	// Variables set at Awake
	protected Vector3 roomLeftBound;
	protected Vector3 roomRightBound;
	
	// Variables to determine entering room actions
	protected bool enterAtStart          = true;
	
	// UI textbox variables
	private   Color colorInvisible       = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	private   Color colorOpaque          = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	
	protected override void Awake() {
		// A full garbage collection runs on every room load, while the new scene is still being
		// set up.
		GC.Collect();
		
		// Base Prop awake function
		base.Awake();
		
		// Get room name from GameObject name
		roomName     = Name.Remove(0, 5);
		
		// mxManager
		if (MXMan.Manager != null) {
			// An existing manager is reused. The prefab in the field is instantiated only when
			// none exists yet, so the field ends up holding the live instance either way. SFX and
			// engine below follow the same pattern.
			mxMan    = MXMan.Manager;
		} else {
			mxMan    = Instantiate (mxMan);
		}
		
		// sfxManager
		if (SFXMan.Manager != null) {
			sfxMan   = SFXMan.Manager;
		} else {
			sfxMan   = Instantiate (sfxMan);
		}
		
		// BurlyEngine
		if (BurlyEngine.Manager != null) {
			burlyEngine = BurlyEngine.Manager;
		} else {
			burlyEngine = Instantiate(burlyEngine);
		}
		// These come from the engine, so the engine must be resolved first.
		burlyCurves  = burlyEngine.Curves;
		inputMan     = burlyEngine.InputManager;
		stateMan     = burlyEngine.StateManager;
		
		// RoomParallax component
		burlyParallax = GetComponent<BurlyParallax>();
		
		// Room left and right bounds
		roomLeftBound  = collider.bounds.min;
		// The bounds are read before the collider is disabled. They are world-space min and max,
		// and OnEnter passes them to the camera.
		roomRightBound = collider.bounds.max;
		 
		// Disable room's collider
		collider.enabled      = false;
		
		// Set this as the current room
		StartCoroutine(stateMan.SetCurrentRoom(gameObject));
	}
	
	protected override void Start() {
		// Base Prop Start function
		base.Start();
		
		// BurlyCamera
		camera                = BurlyCamera.Manager;
		// Reset stops the previous room's camera motion and restarts resolution tracking before
		// the new size is applied.
		camera.Reset();
		// The authored size is multiplied by the letterbox scale factor. For example, 768 on a 4:3
		// screen with a 16:9 target gives 768 × 1.33 ≈ 1021.4. A second Start on the same instance
		// would apply the factor twice.
		initialCameraSize    *= camera.ScaleFactor;
		// Setting through the property also rescales pan speed to this size.
		camera.OrthographicSize = initialCameraSize;
		
		// UICamera
		uiCamera              = UICamera.Manager;
		
		// BurlyMask
		burlyMask             = BurlyMask.Manager;
		burlyMask.Reset();
		
		// With MaskType.None the mask keeps whatever shape and colour its Reset leaves.
		if (maskType !=BurlyMask.MaskType.None) {
			burlyMask.SetShape(maskType);
			burlyMask.SetColor(maskColor, true, false);
		}
		
		burlyMask.Show();
		
		// BurlyInput set cameras
		if (!inputMan.SetupComplete) {
			// Input setup runs only once; BurlyCamera.Awake may already have done it.
			inputMan.Setup(camera.MainCamera, uiCamera.Camera, burlyMask);
		}
		
		// BurlyMen
		if (hasBurlyMen) {
			if (BurlyMen.Manager != null) {
				burlyMen = BurlyMen.Manager;
			} else {
				// The copy is renamed, because Instantiate would otherwise append "(Clone)" to the
				// name.
				burlyMen = Instantiate (burlyMen);
				burlyMen.Name = "actor_BurlyMen";
			}
			// Reset first, then apply this room's starting scale and position.
			burlyMen.Reset();
			burlyMen.LocalScale = initialBurlyScale;
			burlyMen.Position   = initialBurlyPosition;
			burlyMask.SetBurlyMen(burlyMen, true);
		} else {
			// Rooms without the characters remove any instance carried over from an earlier room.
			if (BurlyMen.Manager != null) {
				Destroy(BurlyMen.Manager.gameObject);
			}
		}
		
		// Initialize room waypoints
		if (roomWaypoints.NumWaypoints > 0) {
			// With waypoints, the mask places the camera by waypoint name. Without them,
			// initialCameraPosition is used directly.
			burlyMask.InitializeWaypoints(roomWaypoints);
			burlyMask.PlaceCameraAtWaypoint(initialCameraWaypoint);
		} else {
			burlyMask.ResetWaypointStatus();
			camera.Position2D  = initialCameraPosition;
		}
		
		// DXMan
		dxMan = DXMan.Manager;
		dxMan.Reset();
		
		// Load and display room text from file
		if (hasDialogue) {
			dxMan.SetColor(textColor);
			// The dialogue file is looked up by roomName, which is the name minus its first five
			// characters. A name shorter than five characters makes Remove throw in Awake.
			dxMan.LoadDXFile(roomName);
		}
		
		// Get room state from StateManager
		roomState = stateMan.GetRoomState(Name);
	}
	
	/// <summary>
	/// Input is still disabled when this returns; re-enabling it is left to the override or caller.
	/// </summary>
	protected virtual void OnEnter() {
		// Disable input until we're ready for it
		inputMan.DisableInput();
		
		// Tell BurlyInput to listen for the mask's touches
		inputMan.SetPlayer(burlyMask.TouchListener);
		
		// Set camera bounds
		camera.SetBounds(roomLeftBound, roomRightBound);
		
		if (burlyParallax!=null) {
			burlyParallax.StartParallax();
		}
	}
	
	/// <summary>
	/// StopAllCoroutines stops every coroutine started on this room, including any running here
	/// that has not finished.
	/// </summary>
	protected virtual void OnExit() {
		// Disable input to prevent interrupting the exit transition
		inputMan.DisableInput();
		
		// Set state of room
		stateMan.SetPreviousRoom (this.Name);
		
		// Stop all coroutines
		StopAllCoroutines();
	}
	
	/// <summary>
	/// dxOverlay must be assigned; it fades over Prop's default fade time.
	/// </summary>
	protected virtual IEnumerator EnterNarrative() {
		yield return StartCoroutine (dxOverlay.FadeIn (defaultFadeTime));
	}
	
	protected virtual IEnumerator ExitNarrative() {
		yield return StartCoroutine (dxOverlay.FadeOut (defaultFadeTime));
	}
	
	protected IEnumerator LoadRoom(string newRoom) {
		yield return StartCoroutine (LoadRoom(newRoom, null));
	}
	
	/// <summary>
	/// The order is: request the load, wait while the pause menu is open, run the optional step,
	/// then switch rooms once loading completes.
	/// </summary>
	protected IEnumerator LoadRoom(string newRoom, IEnumerator executeBeforeLoad) {
		
		stateMan.LoadRoom (newRoom, false);
		while (PauseMenu.Active) {
			yield return null;
		}
		if (executeBeforeLoad != null) {
			yield return StartCoroutine(executeBeforeLoad);
		}
		yield return StartCoroutine (stateMan.ActivateNextRoomWhenLoadComplete());
	}
}
