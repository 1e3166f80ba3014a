using UnityEngine;
using System.Collections;

/// <summary>
/// Persistent singleton: the window the player looks through. It lives in UI space, is coloured
/// around its two halves and can fill the whole screen with colour. Dragging the window moves it;
/// on release the camera pans to the spot under it and the burly men walk there, or to the
/// nearest room waypoint when the room has waypoints. Dragging a half widens or narrows the
/// window. Touches reach it as the input manager's player listener, in screen pixels.
/// </summary>
public class BurlyMask : Prop {
	public enum MaskType { None, Cave }
	
	public delegate void TouchEvent();
	
	private const    int     uiLayer            = 5;
	private const    float   waypointDragPct    = 0.1f;
	private const    float   tutorialIdleTime   = 4.0f;
	private const    float   tutorialNudge      = 40.0f;
	
	// Assignments in Inspector
	[SerializeField] private MaskShape  standardShape;
	[SerializeField] private MaskShape  caveShape;
	[SerializeField] private Prop       fullScreenColor;
	[SerializeField] private float      expandTime        = 0.5f;
	[SerializeField] private float      burlyMenSpacing   = 128.0f;
	
	private          static  BurlyMask  burlyMask;
	
	// Public flags set by rooms; Reset restores them
	public           bool       canDrag;
	public           bool       controllingBurlyMen;
	public           bool       controllingCamera;
	public           bool       peekPastBounds;
	public           bool       processTouchButDisableDrag;
	public           bool       disableLeftDrag;
	public           bool       moveMenWhenPrimaryAtMax;
	public           bool       randomizeBurlyMen;
	public           bool       returnToCurrentWaypoint;
	public           bool       snapBurlyMenToWaypoints;
	public           TouchEvent additionalTouchEvent;
	
	private          BurlyCamera     camera;
	private          UICamera        uiCamera;
	private          BurlyMen        burlyMen;
	private          BurlyWaypoints  burlyWaypoints;
	private          MaskShape       currentShape;
	private          TouchListener   touchListener;
	private          MaskHalf        touchedMask;
	
	private          bool       capturedTouch      = false;
	private          bool       draggingWindow     = false;
	private          bool       trackingPoint      = false;
	private          bool       hasMenWalkTargetY  = false;
	private          float      dragDistance       = 0.0f;
	private          float      totalDragDistance  = 0.0f;
	private          float      trackedPointX;
	private          float      menWalkTargetY;
	private          string     currentWaypoint;
	private          string     tutorialKey;
	private          Color      initialMaskColor   = Color.white;
	private          Vector3    restPosition;
	private          IEnumerator ieCameraMove, ieTutorial;
	
	protected override void Awake() {
		base.Awake();
		burlyMask    = this;
		restPosition = transform.localPosition;
		
		// The mask hears touches as the player listener, never through a raycast on itself.
		touchListener = GetComponent<TouchListener>();
		if (touchListener == null) {
			touchListener = gameObject.AddComponent<TouchListener>();
		}
		touchListener.OnTouch = OnTouch;
		if (collider != null) {
			collider.enabled = false;
		}
		
		// The halves read the cameras when they wake, and the cameras are made after the mask, so
		// the shapes wake only once SetShape turns one on.
		if (standardShape != null) {
			standardShape.gameObject.SetActive(false);
		}
		if (caveShape != null) {
			caveShape.gameObject.SetActive(false);
		}
		// The colour that fills the screen is a part of the mask; a mask without one makes its own.
		if (fullScreenColor == null) {
			GameObject fill = new GameObject("fullScreenColor");
			fill.transform.SetParent(transform, false);
			fill.AddComponent<SpriteRenderer>();
			fullScreenColor = fill.AddComponent<Prop>();
		}
		fullScreenColor.Hide();
		Layer = uiLayer;
		ResetFlags();
	}
	
	private void LateUpdate() {
		// After a release the window stays over the spot it was let go on while the camera pans
		// there, so it slides back toward the centre as the camera arrives.
		if (trackingPoint && !draggingWindow && camera != null) {
			X = WorldToUIX(trackedPointX);
			if (!camera.IsMoving) {
				trackingPoint = false;
			}
		}
		// A drag counts for the frame its touch event came in.
		dragDistance = 0.0f;
	}
	
	#region Reset and setup
	/// <summary>
	/// Back to the standard shape at rest in the centre, opaque, with every flag at its default and
	/// no touch, tutorial, fade or camera move running.
	/// </summary>
	public void Reset() {
		FindCameras();
		StopAllCoroutines();
		CancelMove();
		StopFading();
		StopColorTransition();
		
		ieCameraMove = null;
		ieTutorial   = null;
		tutorialKey  = null;
		trackingPoint = false;
		ClearTouch();
		ResetFlags();
		hasMenWalkTargetY = false;
		
		transform.localPosition = restPosition;
		Rotation = Vector3.zero;
		Alpha    = 1.0f;
		
		SetShape(MaskType.None);
		if (HasHalves) {
			MaskLeft.SetToMin();
			MaskRight.SetToMin();
		}
		
		fullScreenColor.StopFading();
		fullScreenColor.Hide();
	}
	
	private void ResetFlags() {
		canDrag                    = true;
		controllingBurlyMen        = true;
		controllingCamera          = true;
		peekPastBounds             = false;
		processTouchButDisableDrag = false;
		disableLeftDrag            = false;
		moveMenWhenPrimaryAtMax    = false;
		randomizeBurlyMen          = true;
		returnToCurrentWaypoint    = false;
		snapBurlyMenToWaypoints    = false;
		additionalTouchEvent       = null;
	}
	
	public void RemoveDelegates() {
		additionalTouchEvent = null;
	}
	
	/// <summary>
	/// None gives the standard window; Cave the cave-mouth one.
	/// </summary>
	public void SetShape(MaskType maskType) {
		FindCameras();
		MaskShape newShape = (maskType == MaskType.Cave && caveShape != null) ? caveShape : standardShape;
		
		if (currentShape != null && currentShape != newShape) {
			currentShape.gameObject.SetActive(false);
		}
		currentShape = newShape;
		if (currentShape == null) {
			return;
		}
		
		if (!currentShape.gameObject.activeSelf) {
			currentShape.gameObject.SetActive(true);
		}
		// The halves keep the mask's colour and visibility.
		RendererColor = RendererColor;
		if (isVisible) {
			Show();
		} else {
			Hide();
		}
	}
	
	/// <summary>
	/// Colours the mask and both halves. With setInitial the colour is also the one
	/// InitialMaskColor returns to.
	/// </summary>
	public void SetColor(Color newColor, bool setInitial, bool preserveAlpha) {
		SetColor(newColor, preserveAlpha);
		if (setInitial) {
			initialMaskColor = newColor;
		}
	}
	
	/// <summary>
	/// Colour, alpha, fades and colour transitions of the mask carry over to both halves.
	/// </summary>
	public override Color RendererColor {
		get { return base.RendererColor; }
		set {
			base.RendererColor = value;
			if (HasHalves) {
				MaskLeft.SetColor(value);
				MaskRight.SetColor(value);
			}
		}
	}
	
	public override void Show() {
		base.Show();
		if (HasHalves) {
			MaskLeft.Show();
			MaskRight.Show();
		}
	}
	
	public override void Hide() {
		base.Hide();
		if (HasHalves) {
			MaskLeft.Hide();
			MaskRight.Hide();
		}
	}
	
	public IEnumerator TransitionMaskColor(Color newColor, float transitionTime, bool preserveAlpha = true) {
		if (preserveAlpha) {
			newColor.a = Alpha;
		}
		yield return StartCoroutine(TransitionToColor(newColor, transitionTime));
	}
	
	/// <summary>
	/// The burly men the mask walks; controlMen says whether dragging walks them.
	/// </summary>
	public void SetBurlyMen(BurlyMen newBurlyMen, bool controlMen) {
		burlyMen            = newBurlyMen;
		controllingBurlyMen = controlMen;
	}
	
	public void SetMenWalkTargetY(float y) {
		menWalkTargetY    = y;
		hasMenWalkTargetY = true;
	}
	
	/// <summary>
	/// Called whenever the camera measures the screen again.
	/// </summary>
	public void ResolutionUpdate() {
		if (HasHalves && currentShape.gameObject.activeInHierarchy) {
			MaskLeft.ResolutionUpdate();
			MaskRight.ResolutionUpdate();
		}
	}
	
	private void FindCameras() {
		if (camera == null) {
			camera   = BurlyCamera.Manager;
		}
		if (uiCamera == null) {
			uiCamera = UICamera.Manager;
		}
	}
	#endregion
	
	#region Full screen colour
	public void FillScreenWithColor() {
		FillScreenWithColor(RendererColor);
	}
	
	public void FillScreenWithColor(Color color) {
		fullScreenColor.StopFading();
		color.a = 1.0f;
		fullScreenColor.SetColor(color);
		fullScreenColor.Show();
	}
	
	public IEnumerator FadeInFullScreenColor() {
		yield return StartCoroutine(FadeInFullScreenColor(RendererColor, defaultFadeTime));
	}
	
	public IEnumerator FadeInFullScreenColor(float fadeTime) {
		yield return StartCoroutine(FadeInFullScreenColor(RendererColor, fadeTime));
	}
	
	public IEnumerator FadeInFullScreenColor(Color color, float fadeTime) {
		color.a = 0.0f;
		fullScreenColor.StopFading();
		fullScreenColor.SetColor(color);
		fullScreenColor.Show();
		yield return StartCoroutine(fullScreenColor.FadeIn(fadeTime));
	}
	
	public IEnumerator FadeOutFullScreenColor() {
		yield return StartCoroutine(FadeOutFullScreenColor(defaultFadeTime));
	}
	
	public IEnumerator FadeOutFullScreenColor(float fadeTime) {
		yield return StartCoroutine(fullScreenColor.FadeOut(fadeTime));
		fullScreenColor.Hide();
	}
	#endregion
	
	#region Expanding and contracting
	public void SetToMax() {
		if (!HasHalves) {
			return;
		}
		MaskLeft.SetToMax();
		MaskRight.SetToMax();
	}
	
	public void ExpandToMax() {
		if (!HasHalves) {
			return;
		}
		StartCoroutine(MaskLeft.GrowOverTime(expandTime));
		StartCoroutine(MaskRight.GrowOverTime(expandTime));
	}
	
	public IEnumerator CoContractToMin() {
		if (!HasHalves) {
			yield break;
		}
		StartCoroutine(MaskLeft.ShrinkTo(new Vector2(MaskLeft.MinPosition.x, MaskLeft.Y), expandTime));
		yield return StartCoroutine(MaskRight.ShrinkTo(new Vector2(MaskRight.MinPosition.x, MaskRight.Y), expandTime));
		MaskLeft.SetToMin();
		MaskRight.SetToMin();
	}
	#endregion
	
	#region Touch
	/// <summary>
	/// A touch on a half drags that half; anywhere else it drags the window. The room's
	/// additionalTouchEvent hears every phase after the mask has, while input is on: the Canceled
	/// that ends a touch because input was switched off only resets the mask.
	/// </summary>
	private void OnTouch(TouchInfo touch) {
		FindCameras();
		Vector2 uiPoint = ScreenToUI(touch.Position);
		
		switch (touch.Phase) {
		case TouchPhase.Began:
			capturedTouch     = true;
			dragDistance      = 0.0f;
			totalDragDistance = 0.0f;
			touchedMask       = null;
			if (!HasHalves) {
				break;
			} else if (MaskLeft.ContainsPoint(uiPoint)) {
				touchedMask = MaskLeft;
			} else if (MaskRight.ContainsPoint(uiPoint)) {
				touchedMask = MaskRight;
			}
			break;
			
		case TouchPhase.Moved:
		case TouchPhase.Stationary:
			dragDistance       = uiPoint.x - ScreenToUI(touch.PrevPosition).x;
			totalDragDistance += dragDistance;
			if (canDrag && !processTouchButDisableDrag && dragDistance != 0.0f) {
				Drag(dragDistance);
			}
			break;
			
		case TouchPhase.Ended:
		case TouchPhase.Canceled:
			dragDistance = 0.0f;
			if (canDrag && !processTouchButDisableDrag) {
				Release();
			}
			capturedTouch  = false;
			draggingWindow = false;
			break;
		}
		
		if (additionalTouchEvent != null && BurlyEngine.Manager.InputManager.InputActive) {
			additionalTouchEvent();
		}
		if (touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled) {
			touchedMask = null;
		}
	}
	
	private void Drag(float distance) {
		if (touchedMask != null) {
			if (!(disableLeftDrag && touchedMask == MaskLeft)) {
				touchedMask.Drag(distance);
			}
			// A left half that cannot be dragged opens and closes with the right one.
			if (disableLeftDrag && touchedMask == MaskRight) {
				MaskLeft.Drag(-distance);
			}
			// Dragging the right half on past its max pans the camera right with the men alongside;
			// dragging it back stops the pan.
			if (moveMenWhenPrimaryAtMax && touchedMask == MaskRight && MaskRight.AtMax && controllingCamera) {
				if (distance > 0.0f && (!camera.IsMoving || camera.MovingToPoint)) {
					camera.Pan(Vector2.right);
				} else if (distance < 0.0f && camera.IsMoving && !camera.MovingToPoint) {
					camera.Rest();
				}
				if (distance > 0.0f && controllingBurlyMen && burlyMen != null && !burlyMen.IsMoving) {
					StartCoroutine(MoveMenTo(MaskRight.CenterPoint.x + uiCamera.Width, null, null));
				}
			}
			return;
		}
		
		if (!draggingWindow) {
			draggingWindow = true;
			trackingPoint  = false;
			CancelMove();
		}
		
		// The window's centre stays on screen.
		X = Mathf.Clamp(X + distance, uiCamera.LeftBound, uiCamera.RightBound);
		// Where the window keeps its waypoint, pushing it against a screen edge pans the camera
		// that way until the release sends it back.
		if (returnToCurrentWaypoint && controllingCamera && !camera.IsMoving && ((X <= uiCamera.LeftBound && !camera.AtLeftBound) || (X >= uiCamera.RightBound && !camera.AtRightBound))) {
			camera.Pan(distance > 0.0f ? Vector2.right : Vector2.left);
		}
	}
	
	private void Release() {
		if (touchedMask != null) {
			if (moveMenWhenPrimaryAtMax && camera.IsMoving && !camera.MovingToPoint) {
				camera.Rest();
			}
			if (moveMenWhenPrimaryAtMax && touchedMask == MaskRight && MaskRight.AtMax && controllingBurlyMen && burlyMen != null) {
				StartCoroutine(MoveMenTo(MaskRight.CenterPoint.x, null, null));
			}
			return;
		}
		if (!draggingWindow) {
			return;
		}
		
		CompleteTutorial();
		float worldX = UIToWorldX(X);
		
		if (burlyWaypoints != null && burlyWaypoints.Count > 0) {
			string target = currentWaypoint;
			if (!returnToCurrentWaypoint || target == null) {
				target = burlyWaypoints.Nearest(worldX);
				if (target == currentWaypoint && Mathf.Abs(totalDragDistance) > uiCamera.Width * waypointDragPct) {
					target = burlyWaypoints.Neighbour(currentWaypoint, totalDragDistance);
				}
			}
			StartCoroutine(MoveToWaypoint(target, null));
		} else {
			StartCoroutine(MoveToPoint(worldX, worldX, null, null));
		}
	}
	
	private void ClearTouch() {
		capturedTouch     = false;
		draggingWindow    = false;
		touchedMask       = null;
		dragDistance      = 0.0f;
		totalDragDistance = 0.0f;
	}
	#endregion
	
	#region Tutorial
	/// <summary>
	/// Until the player has dragged the window once (remembered under settingKey in the game
	/// settings), the window nudges sideways whenever it has been left alone for a while.
	/// </summary>
	public void StartTutorial(string settingKey) {
		object done;
		if (BurlyEngine.Manager.StateManager.GameSettings.TryGetValue(settingKey, out done) && done is bool && (bool)done) {
			return;
		}
		tutorialKey = settingKey;
		if (ieTutorial != null) {
			StopCoroutine(ieTutorial);
		}
		ieTutorial  = CoTutorial();
		StartCoroutine(ieTutorial);
	}
	
	private IEnumerator CoTutorial() {
		while (tutorialKey != null) {
			float idleTime = 0.0f;
			while (idleTime < tutorialIdleTime) {
				yield return null;
				idleTime = (capturedTouch || IsMoving || trackingPoint) ? 0.0f : idleTime + DeltaTime;
			}
			float startX = X;
			yield return StartCoroutine(MoveTo(new Vector2(startX + tutorialNudge, Y), 0.4f, true));
			yield return StartCoroutine(MoveTo(new Vector2(startX, Y), 0.4f, true));
		}
	}
	
	private void CompleteTutorial() {
		if (tutorialKey == null) {
			return;
		}
		BurlyEngine.Manager.StateManager.GameSettings[tutorialKey] = true;
		tutorialKey = null;
		if (ieTutorial != null) {
			StopCoroutine(ieTutorial);
			ieTutorial = null;
		}
	}
	#endregion
	
	#region Waypoints and moving
	public void InitializeWaypoints(BurlyWaypoints.RoomWaypoints roomWaypoints) {
		burlyWaypoints  = new BurlyWaypoints(roomWaypoints);
		currentWaypoint = null;
	}
	
	public void ResetWaypointStatus() {
		burlyWaypoints  = null;
		currentWaypoint = null;
	}
	
	/// <summary>
	/// Puts the camera on the named waypoint at once; an unknown name takes the leftmost one.
	/// </summary>
	public void PlaceCameraAtWaypoint(string waypointName) {
		FindCameras();
		if (burlyWaypoints == null || burlyWaypoints.Count == 0) {
			return;
		}
		if (string.IsNullOrEmpty(waypointName) || !burlyWaypoints.Contains(waypointName)) {
			waypointName = burlyWaypoints.First;
		}
		currentWaypoint    = waypointName;
		camera.Position2D  = burlyWaypoints.CameraPosition(waypointName);
	}
	
	/// <summary>
	/// True once the named waypoint is the one the mask has gone, or is going, to.
	/// </summary>
	public bool AtWaypoint(string waypointName) {
		return currentWaypoint != null && currentWaypoint == waypointName;
	}
	
	/// <summary>
	/// Pans to the waypoint and walks the men onto its places; OnComplete runs once they stand
	/// there (or once the camera arrives when the mask does not walk them).
	/// </summary>
	public IEnumerator MoveToWaypoint(string waypointName, IEnumerator OnComplete) {
		CancelPreviousWaypointMove();
		currentWaypoint = waypointName;
		
		Vector2 cameraPosition = burlyWaypoints.CameraPosition(waypointName);
		Vector2[] positions    = burlyWaypoints[waypointName];
		
		if (controllingCamera) {
			PanAndTrack(cameraPosition, true);
		}
		
		if (controllingBurlyMen && burlyMen != null && positions.Length >= 3) {
			yield return StartCoroutine(WalkMen(positions, OnComplete, null));
		} else {
			yield return StartCoroutine(WaitForCameraThen(OnComplete));
		}
	}
	
	/// <summary>
	/// Pans the camera to cameraX and walks the men to either side of menX. OnComplete runs once
	/// they arrive; OnCancel runs instead if another move takes over first.
	/// </summary>
	public IEnumerator MoveToPoint(float cameraX, float menX, IEnumerator OnComplete, IEnumerator OnCancel) {
		CancelPreviousWaypointMove();
		FindCameras();
		if (burlyWaypoints != null && burlyWaypoints.Count > 0) {
			currentWaypoint = burlyWaypoints.Nearest(cameraX);
		}
		
		if (controllingCamera) {
			PanAndTrack(new Vector2(cameraX, camera.Y), !peekPastBounds);
		}
		
		if (controllingBurlyMen && burlyMen != null) {
			yield return StartCoroutine(MoveMenTo(menX, OnComplete, OnCancel));
		} else {
			yield return StartCoroutine(WaitForCameraThen(OnComplete));
		}
	}
	
	/// <summary>
	/// Stops the camera pan and the men's walk the last move started; the walk's OnCancel runs.
	/// </summary>
	public void CancelPreviousWaypointMove() {
		FindCameras();
		if (!draggingWindow) {
			CancelMove();
		}
		if (ieCameraMove != null) {
			StopCoroutine(ieCameraMove);
			ieCameraMove = null;
			camera.Rest();
		}
		if (burlyMen != null && controllingBurlyMen) {
			burlyMen.CancelWalk();
		}
	}
	
	public IEnumerator WaitForMaskMove() {
		FindCameras();
		while (IsMoving || capturedTouch || trackingPoint || camera.IsMoving || (controllingBurlyMen && burlyMen != null && burlyMen.IsMoving)) {
			yield return null;
		}
	}
	
	public bool AtMin {
		get { return !HasHalves || (MaskLeft.AtStart && MaskRight.AtStart); }
	}
	
	private IEnumerator MoveMenTo(float menX, IEnumerator OnComplete, IEnumerator OnCancel) {
		if (snapBurlyMenToWaypoints && burlyWaypoints != null && burlyWaypoints.Count > 0) {
			Vector2[] snapped = burlyWaypoints[burlyWaypoints.Nearest(menX)];
			if (snapped.Length >= 3) {
				yield return StartCoroutine(WalkMen(snapped, OnComplete, OnCancel));
				yield break;
			}
		}
		
		float     y         = hasMenWalkTargetY ? menWalkTargetY : burlyMen.CenterBurlyMan.Y;
		Vector2[] positions = {
			new Vector2(menX - burlyMenSpacing, y),
			new Vector2(menX, y),
			new Vector2(menX + burlyMenSpacing, y)
		};
		yield return StartCoroutine(WalkMen(positions, OnComplete, OnCancel));
	}
	
	/// <summary>
	/// The men keep their left-to-right order: the leftmost takes the leftmost place. With
	/// randomizeBurlyMen the order they set off in is dealt anew.
	/// </summary>
	private IEnumerator WalkMen(Vector2[] positions, IEnumerator OnComplete, IEnumerator OnCancel) {
		Vector2[] sorted = (Vector2[])positions.Clone();
		System.Array.Sort(sorted, (a, b) => a.x.CompareTo(b.x));
		
		Vector2[] byMan = new Vector2[3];
		for (int i = 0; i < 3; i++) {
			Actor man = burlyMen.GetRightToLeft(2 - i);
			byMan[System.Array.IndexOf(burlyMen.BrothersBeard, man)] = sorted[i];
		}
		if (randomizeBurlyMen) {
			burlyMen.RandomizeBurlyOrder();
		}
		yield return StartCoroutine(burlyMen.WalkTo(byMan, OnComplete, OnCancel, true, true, false));
	}
	
	private IEnumerator WaitForCameraThen(IEnumerator OnComplete) {
		while (camera.IsMoving) {
			yield return null;
		}
		if (OnComplete != null) {
			yield return StartCoroutine(OnComplete);
		}
	}
	#endregion
	
	#region Camera
	public IEnumerator PanCameraTo(string waypointName) {
		yield return StartCoroutine(PanCameraTo(burlyWaypoints.CameraPosition(waypointName), true));
	}
	
	/// <summary>
	/// Pans at the camera's speed; with checkBounds false the camera may leave the room bounds.
	/// </summary>
	public IEnumerator PanCameraTo(Vector2 destPosition, bool checkBounds) {
		FindCameras();
		trackingPoint       = false;
		camera.ignoreBounds = !checkBounds;
		yield return StartCoroutine(camera.PanTo(destPosition));
		camera.ignoreBounds = false;
	}
	
	public IEnumerator PanCameraTo(Vector2 destPosition, float panTime) {
		FindCameras();
		trackingPoint = false;
		yield return StartCoroutine(camera.PanTo(destPosition, panTime));
	}
	
	public IEnumerator PanAndZoomCameraTo(Vector2 destPosition, float destSize, float panZoomTime) {
		FindCameras();
		trackingPoint = false;
		yield return StartCoroutine(camera.PanAndZoomTo(destPosition, destSize, panZoomTime));
	}
	
	/// <summary>
	/// Starts the camera pan of a move and keeps the window over the spot it was let go on.
	/// </summary>
	private void PanAndTrack(Vector2 destPosition, bool checkBounds) {
		trackedPointX = UIToWorldX(X);
		trackingPoint = !draggingWindow;
		if (checkBounds) {
			destPosition = camera.CheckBounds(destPosition);
		}
		ieCameraMove = CoPanCamera(destPosition, checkBounds);
		StartCoroutine(ieCameraMove);
	}
	
	private IEnumerator CoPanCamera(Vector2 destPosition, bool checkBounds) {
		camera.ignoreBounds = !checkBounds;
		yield return StartCoroutine(camera.PanTo(destPosition));
		camera.ignoreBounds = false;
		// A peek past the room's edge swings back inside it.
		if (!checkBounds) {
			yield return StartCoroutine(camera.PanTo(camera.CheckBounds(camera.Position2D)));
		}
		ieCameraMove        = null;
		// The window comes to rest in the centre once the camera is there.
		trackingPoint       = false;
		if (!draggingWindow) {
			yield return StartCoroutine(MoveToLocal(new Vector2(restPosition.x, LocalY), 0.25f, true));
		}
	}
	
	private Vector2 ScreenToUI(Vector2 screenPoint) {
		return uiCamera.Camera.ScreenToWorldPoint(screenPoint);
	}
	
	private float UIToWorldX(float uiX) {
		return camera.ConvertFromUIPoint(new Vector2(uiX, Y)).x;
	}
	
	private float WorldToUIX(float worldX) {
		Vector3 screenPoint = camera.MainCamera.WorldToScreenPoint(new Vector3(worldX, camera.Y, 0.0f));
		return uiCamera.Camera.ScreenToWorldPoint(screenPoint).x;
	}
	#endregion
	
	#region Getters and setters
	public static BurlyMask Manager {
		get { return burlyMask; }
	}
	
	public TouchListener TouchListener {
		get { return touchListener; }
	}
	
	public MaskHalf MaskLeft {
		get { return currentShape != null ? currentShape.MaskLeft : null; }
	}
	
	public MaskHalf MaskRight {
		get { return currentShape != null ? currentShape.MaskRight : null; }
	}
	
	/// <summary>
	/// False for a shape whose halves were never set up; the window then works without them.
	/// </summary>
	private bool HasHalves {
		get { return currentShape != null && currentShape.MaskLeft != null && currentShape.MaskRight != null; }
	}
	
	/// <summary>
	/// The half the current touch began on, or null for the window or no touch.
	/// </summary>
	public MaskHalf TouchedMask {
		get { return touchedMask; }
	}
	
	/// <summary>
	/// This frame's horizontal drag in UI units; negative is leftward.
	/// </summary>
	public float DragDistance {
		get { return dragDistance; }
	}
	
	public bool CapturedTouch {
		get { return capturedTouch; }
	}
	
	public Color InitialMaskColor {
		get { return initialMaskColor; }
	}
	
	public BurlyWaypoints BurlyWaypoints {
		get { return burlyWaypoints; }
	}
	#endregion
}
