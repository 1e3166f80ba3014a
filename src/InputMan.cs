using UnityEngine;

/// <summary>
/// Reads the first touch (or the mouse) each frame and hands it to a TouchListener. A touch that
/// begins on a listener's collider belongs to that listener, which hears it as one tap when it
/// begins, or for the rest of the touch if it takes focus (after ReleaseFocus, while the touch
/// stays over it). A touch that begins on no listener belongs to the player (the mask) for the
/// whole touch. Positions are screen pixels.
/// </summary>
public class InputMan : MonoBehaviour {
	private const    int    defaultLayerMask = 1 << 0;
	private const    int    uiLayerMask      = 1 << 5;
	
	private          Camera         mainCamera;
	private          Camera         uiCamera;
	private          BurlyMask      burlyMask;
	private          TouchListener  player;
	private          TouchListener  focus;
	private          TouchInfo      touchInfo;
	
	private          bool           inputActive    = false;
	private          bool           setupComplete  = false;
	private          bool           cancelTouch    = false;
	private          int            raycastLayerMask = defaultLayerMask;
	private          TouchPhase     inputPhase     = TouchPhase.Ended;
	private          Vector3        inputPosition;
	
	public void Setup(Camera mainCamera, Camera uiCamera, BurlyMask burlyMask) {
		this.mainCamera  = mainCamera;
		this.uiCamera    = uiCamera;
		this.burlyMask   = burlyMask;
		setupComplete    = true;
	}
	
	private void Update() {
		bool touching = ReadInput();
		
		// A touch held by the player or a focused listener when input was disabled ends for it
		// here, with Canceled, so it is not left waiting for an end that never comes.
		if (cancelTouch) {
			TouchInfo cancelled = touchInfo;
			cancelTouch = false;
			touchInfo   = null;
			focus       = null;
			cancelled.UpdateInfo(TouchPhase.Canceled, cancelled.Position);
			Send(cancelled.Listener, cancelled);
		}
		
		if (!touching || !inputActive || !setupComplete) {
			return;
		}
		
		if (inputPhase == TouchPhase.Began) {
			touchInfo = new TouchInfo(inputPhase, inputPosition);
			
			TouchListener listener = Raycast();
			if (listener != null) {
				touchInfo.SetListener(listener);
				if (listener.focusWhenTouched) {
					focus = listener;
				}
			} else {
				if (player == null && burlyMask != null) {
					player = burlyMask.TouchListener;
				}
				if (player == null) {
					touchInfo = null;
					return;
				}
				touchInfo.SetListener(player);
			}
		} else if (touchInfo != null) {
			touchInfo.UpdateInfo(inputPhase, inputPosition);
		} else {
			// The touch began while input was off; it is ignored until the next one.
			return;
		}
		
		TouchInfo     touch  = touchInfo;
		TouchListener holder = touch.Listener;
		bool          hears  = focus != null || holder == player || inputPhase == TouchPhase.Began ||
		                       (holder.focusWhenTouched && Raycast() == holder);
		
		if (inputPhase == TouchPhase.Ended || inputPhase == TouchPhase.Canceled) {
			touchInfo = null;
			focus     = null;
		}
		if (hears) {
			Send(holder, touch);
		}
	}
	
	/// <summary>
	/// Reads this frame's phase and screen position. Returns false when nothing is pressed or
	/// released, leaving the last phase in place.
	/// </summary>
	private bool ReadInput() {
		if (Input.touchCount > 0) {
			Touch touch   = Input.GetTouch(0);
			inputPhase    = touch.phase;
			inputPosition = touch.position;
			return true;
		}
		
		Vector3 lastPosition = inputPosition;
		inputPosition        = Input.mousePosition;
		
		if (Input.GetMouseButtonDown(0)) {
			inputPhase = TouchPhase.Began;
		} else if (Input.GetMouseButton(0)) {
			inputPhase = (inputPosition == lastPosition) ? TouchPhase.Stationary : TouchPhase.Moved;
		} else if (Input.GetMouseButtonUp(0)) {
			inputPhase = TouchPhase.Ended;
		} else {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// The enabled listener under the input position. UI objects are hit through the UI camera
	/// first, when the mask includes the UI layer; the rest through the main camera.
	/// </summary>
	private TouchListener Raycast() {
		RaycastHit2D hit = new RaycastHit2D();
		
		if ((raycastLayerMask & uiLayerMask) != 0) {
			hit = Physics2D.Raycast(uiCamera.ScreenToWorldPoint(inputPosition), Vector2.zero, Mathf.Infinity, uiLayerMask);
		}
		if (hit.collider == null) {
			hit = Physics2D.Raycast(mainCamera.ScreenToWorldPoint(inputPosition), Vector2.zero, Mathf.Infinity, raycastLayerMask & ~uiLayerMask);
		}
		if (hit.collider == null) {
			return null;
		}
		
		TouchListener listener = hit.collider.GetComponent<TouchListener>();
		if (listener != null && listener.enabled) {
			return listener;
		}
		return null;
	}
	
	private void Send(TouchListener listener, TouchInfo touch) {
		if (listener != null && listener.OnTouch != null) {
			listener.OnTouch(touch);
		}
	}
	
	public void EnableInput() {
		inputActive = true;
	}
	
	public void DisableInput() {
		inputActive = false;
		
		if (touchInfo != null) {
			if (focus != null || touchInfo.Listener == player) {
				cancelTouch = true;
			} else {
				touchInfo = null;
			}
		}
	}
	
	public void SetPlayer(TouchListener newPlayer) {
		player = newPlayer;
	}
	
	/// <summary>
	/// The focused listener lets go: from now on it hears the touch only while the touch is over
	/// it.
	/// </summary>
	public void ReleaseFocus() {
		focus = null;
	}
	
	public void SetLayerMaskToDefault() {
		raycastLayerMask = defaultLayerMask;
	}
	
	public void SetLayerMaskToDefaultPlusUI() {
		raycastLayerMask = defaultLayerMask | uiLayerMask;
	}
	
	// getters and setters
	
	public bool SetupComplete {
		get { return setupComplete; }
	}
	
	public bool InputActive {
		get { return inputActive; }
	}
	
	public TouchPhase InputPhase {
		get { return inputPhase; }
	}
	
	public Vector3 InputPosition {
		get { return inputPosition; }
	}
	
	public int RaycastLayerMask {
		get { return raycastLayerMask; }
	}
}
