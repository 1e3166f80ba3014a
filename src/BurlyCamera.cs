/*
 * Keeps one persistent main camera that letterboxes or pillarboxes the view to a target aspect
 * ratio, pans horizontally within room bounds and zooms over time. Awake registers the first
 * instance as the static Manager and runs AspectUpdate. Reset stops every coroutine and restarts
 * ResolutionUpdate, which reruns AspectUpdate whenever the screen size or fullscreen state changes
 * and then calls each registered UpdateEvent. Pan and zoom coroutines write target values into
 * newPosition and newSize every frame, and Update applies newSize through OrthographicSize, which
 * also rescales the pan speed to the zoom. Rest and CancelZoom stop the tracked coroutines and
 * clear the motion flags.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BurlyCamera : Prop {
	/// <summary>
	/// Pan speed per second of DeltaTime at the normal zoom size. Reset restores MoveSpeed to this
	/// value.
	/// </summary>
	private const    float  standardMoveSpeed = 400.0f;
	public delegate  void   UpdateEvent();
	
	[SerializeField] private  Camera    pillarboxCamera;
	[SerializeField] private  UICamera  uiCameraPrefab;
	
	private          Camera    camera;
	public           bool      ignoreBounds = false;
	
	/// <summary>
	/// These are static, so they outlive scene loads. burlyCamera is the single instance that Awake
	/// keeps, and screenCenter is refreshed by ResolutionUpdate.
	/// </summary>
	private          static    BurlyCamera   burlyCamera;
	private          static    UICamera      uiCamera;
	private          static    Vector2       screenCenter;
	
	private          Actor     targetActor;
	
	/// <summary>
	/// Only CheckBounds sets these flags. They are true only while the camera already sits on a
	/// bound and a target lies past it.
	/// </summary>
	private          bool      atLeftBound, atRightBound;
	private          bool      isFullscreen;
	private          bool      isLetterboxed  = false;
	private          bool      isPillarboxed  = false;
	/// <summary>
	/// While true, Update pushes newSize into the camera every frame and ResolutionUpdate holds off
	/// recalculating the aspect.
	/// </summary>
	private          bool      isZooming      = false;
	private          bool      movingToPoint  = false;
	
	private          IEnumerator  iePanTo, ieZoomTo;
	
	private          int       lastScreenWidth, lastScreenHeight;
	/// <summary>
	/// Ratio of the current orthographic size to the normal size. AspectUpdate carries it across a
	/// change of screen shape so that a zoomed view stays zoomed by the same amount.
	/// </summary>
	private          float     currentZoomFactor;
	private          float     defaultMoveSpeed, desktopAspect, effectiveMoveSpeed, moveSpeed;
	[SerializeField] private Vector2 targetAspectRatio = new Vector2(16.0f, 9.0f);
	/// <summary>
	/// normalZoomSize is the orthographic size at zoom factor 1 for the current screen shape. It is
	/// initialSize when pillarboxed and scaleFactor * initialSize when letterboxed.
	/// </summary>
	private			 float     newSize, normalZoomSize, targetAspect;
	[SerializeField] private float    initialSize = 768.0f;
	private          float     scaleFactor    = 1.0f;
	
	/// <summary>
	/// Callbacks invoked in list order at the end of every AspectUpdate. Callers add to and remove
	/// from the list through UpdateEvents.
	/// </summary>
	private          List<UpdateEvent> updateEvents = new List<UpdateEvent>();
	/// <summary>
	/// The camera rect as it was at Awake. It is restored when the view leaves pillarbox mode.
	/// </summary>
	private			 Rect      normalCameraRect;
	private          Vector2   moveDirection  = Vector2.zero;
	private          Vector3   leftBound;
	private          Vector3   rightBound;
	
	protected override void Awake() {
		// Only the first instance initialises and persists. A later instance that differs from it
		// destroys its own GameObject.
		if(burlyCamera == null) {
			DontDestroyOnLoad(gameObject);
			burlyCamera   = this;
			camera        = Camera.main;
			defaultMoveSpeed   = standardMoveSpeed;
			moveSpeed          = defaultMoveSpeed;
			effectiveMoveSpeed = moveSpeed;
			
			if (uiCamera == null) {
				uiCamera    = Instantiate(uiCameraPrefab);
			}
			if (BurlyEngine.Manager != null) {
				BurlyEngine.Manager.InputManager.Setup(camera, uiCamera.Camera, BurlyMask.Manager);
			}
			
			// Calculate target aspect ratio and set it as initial zoom level
			targetAspect  = targetAspectRatio.x / targetAspectRatio.y;
			// Captured before AspectUpdate, because AspectUpdate can narrow the rect when
			// pillarboxing.
			normalCameraRect = camera.rect;
			normalZoomSize = initialSize;
			// Needs targetAspect and normalZoomSize set first. A letterbox pass divides the
			// current size by normalZoomSize.
			AspectUpdate();
			
			base.Awake();
			
		} else if (burlyCamera != this) {
			Destroy(gameObject);
		}
	}
	
	protected override void Update() {
		base.Update();
		
		if(isZooming) {
			// Goes through the property rather than the camera, so moveSpeed follows the zoom on
			// every frame of the zoom.
			OrthographicSize = newSize;
		}
	}
	
	private IEnumerator RenderAt24FPS() {
		camera.enabled        = false;
		uiCamera.Camera.enabled = false;
		QualitySettings.vSyncCount = 1;
		
		int  frameNum = 1;
		
		while (true) {
			Debug.Log (Time.frameCount);
			yield return new WaitForEndOfFrame();
			Debug.Log (Time.frameCount);
			
			Debug.Log (Time.time + " Rendering frame number " + frameNum);
			camera.Render();
			uiCamera.Camera.Render();
			frameNum++;
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			Debug.Log (Time.time + " Rendering frame number " + frameNum);
			camera.Render();
			uiCamera.Camera.Render();
			frameNum++;
			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// In fullscreen it forces the height to match the desktop's aspect at the current width, then
	/// waits a frame for the change to apply. For example, width 1920 on a 2560x1440 desktop gives
	/// RoundToInt(1920 / 1.7778) = 1080.
	/// </summary>
	private IEnumerator ResolutionUpdate() {
		while (true) {
			// Check desktop resolution
			isFullscreen   = Screen.fullScreen;
			
			if (isFullscreen) {
				desktopAspect  = (float)Screen.currentResolution.width / (float)Screen.currentResolution.height;
				Screen.SetResolution(Screen.width, Mathf.RoundToInt(Screen.width * (1.0f / desktopAspect)), true);
				yield return new WaitForEndOfFrame();
			}
			
			// Update last width and height
			lastScreenWidth  = Screen.width;
			lastScreenHeight = Screen.height;
			
			// Save screen center
			screenCenter     = new Vector2(lastScreenWidth * 0.5f, lastScreenHeight * 0.5f);
			
			// Check resolution
			AspectUpdate();
			
			// Wait for next change in screen resolution
			while (isZooming || ((isFullscreen == Screen.fullScreen) && (Screen.width == lastScreenWidth) && (Screen.height == lastScreenHeight))) {
				// Polled once per frame. A resize that happens during a zoom is only handled after
				// the zoom ends.
				yield return new WaitForEndOfFrame();
			}
		}
	}
	
	/// <summary>
	/// Chooses a mode by comparing the screen aspect with the target. Example with a 16:9 target
	/// (1.778): a 21:9 screen (2.333) pillarboxes with rect width 1 / (2.333 / 1.778) = 0.762 at x
	/// = 0.119. A 4:3 screen (1.333) letterboxes with scaleFactor 1.33 and normal size 1.33 * 768 =
	/// 1021.44. An exactly equal aspect takes the letterbox branch with scaleFactor 1.
	/// </summary>
	private void AspectUpdate() {
		// Calculate aspect ratio of desktop
		float desktopAspect = (float)Screen.width /(float)Screen.height;
		
		// Check desktop aspect against target
		if (desktopAspect > targetAspect) {
			if (!isPillarboxed) {
				// The zoom factor is measured against the previous mode's normal size before that
				// size is replaced; on the first pass, in neither mode, it starts at 1.
				currentZoomFactor   = isLetterboxed ? camera.orthographicSize / normalZoomSize : 1.0f;
				pillarboxCamera.gameObject.SetActive(true);
				isLetterboxed   = false;
			} else {
				// Already pillarboxed, the normal size is initialSize, so the zoom ratio is
				// measured against it.
				currentZoomFactor   = camera.orthographicSize / initialSize;
			}
			
			normalZoomSize          = initialSize;
			camera.orthographicSize = initialSize * currentZoomFactor;
			// The UI camera always gets the unzoomed normal size. Only the main camera keeps the
			// zoom factor.
			uiCamera.OrthographicSize = initialSize;
			
			isPillarboxed   = true;
			float normScreenWidth = 1.0f / (desktopAspect / targetAspect);
			
			Rect tempRect   = camera.rect;
			tempRect.width  = normScreenWidth;
			tempRect.height = 1.0f;
			tempRect.x      = (1.0f - normScreenWidth) / 2.0f;
			tempRect.y      = 0.0f;
			
			camera.rect     = tempRect;
			uiCamera.Camera.rect = tempRect;
			
		} else {
			// In this branch desktopAspect <= targetAspect, so the factor is at least 1 after
			// rounding to two decimals. Shorter screens get a larger orthographic size.
			scaleFactor = (float)Math.Round(targetAspect / desktopAspect, 2);
			
			if (!isPillarboxed && !isLetterboxed) {
				currentZoomFactor = 1.0f;
			} else {
				// Read against the old normal size before the next line replaces it. This keeps
				// the zoom ratio intact across screen shapes.
				currentZoomFactor   = camera.orthographicSize / normalZoomSize;
			}
			
			normalZoomSize  = scaleFactor * initialSize;
			// Leaving pillarbox mode hides the pillarbox camera and gives both cameras back the
			// full original rect.
			if (isPillarboxed) {
				pillarboxCamera.gameObject.SetActive(false);
				camera.rect     = normalCameraRect;
				uiCamera.Camera.rect = normalCameraRect;
				isPillarboxed  = false;
			}
			
			isLetterboxed = true;
			camera.orthographicSize = normalZoomSize * currentZoomFactor;
			uiCamera.OrthographicSize = normalZoomSize;
		}
		// Dependent managers are told only after both cameras have their final sizes and rects.
		uiCamera.ResolutionUpdate();
		BurlyMask.Manager.ResolutionUpdate();
		DXMan.Manager.ResolutionUpdate();
		
		// Execute events in the update list
		for (int i = 0; i< updateEvents.Count; i++) {
			// Count is re-read on each pass, so an event added during the loop is also called in
			// this pass.
			updateEvents[i]();
		}
	}
	
	/// <summary>
	/// Rest drops the pan and zoom handles before StopAllCoroutines ends everything,
	/// ResolutionUpdate included. That is why ResolutionUpdate is started again last. Room.Start
	/// calls this before it sets its own orthographic size.
	/// </summary>
	public void Reset() {
		Rest ();
		StopColorTransition();
		StopRotating();
		StopShaking();
		
		StopAllCoroutines();
		
		// Clean up variables
		ignoreBounds   = false;
		atLeftBound    = false;
		atRightBound   = false;
		isZooming      = false;
		movingToPoint  = false;
		// The setter also resets defaultMoveSpeed and effectiveMoveSpeed to the same value.
		MoveSpeed      = standardMoveSpeed;
		moveDirection  = Vector2.zero;
		camera.backgroundColor = Color.white;
		Rotation = Vector3.zero;
		
		StartCoroutine(ResolutionUpdate());
	}
	
	// Zoom Management
	//
	public void SetNormalZoomLevel() {
		OrthographicSize = NormalZoomSize;
	}
	
	public override void SetColor(Color newColor, bool preserveAlpha = false) {
		if (preserveAlpha) {
			// Keeps the current background alpha and replaces only the RGB.
			newColor.a = camera.backgroundColor.a;
		}
		camera.backgroundColor = newColor;
	}
	
	// Destination tracking
	//
	public void SetPosition(Vector2 destPosition) {
		// Stops any motion first, then jumps straight to the clamped position with no animation.
		Rest ();
		Position2D = CheckBounds(destPosition);
	}
	
	/// <summary>
	/// Sets the clamped target and raises isMoving for exactly one frame.
	/// </summary>
	public IEnumerator CoSetPosition(Vector2 destPosition) {
		Rest ();
		isMoving        = true;
		newPosition     = CheckBounds (destPosition);
		yield return null;
		isMoving        = false;
	}
	
	public void Pan(Vector2 panDirection) {
		if (movingToPoint) {
			Rest ();
		}
		
		StartCoroutine(CoPan (panDirection));
	}
	
	/// <summary>
	/// Moves along x only. y is held each step, so only moveDirection.x matters. At speed 400 and a
	/// DeltaTime of 0.016, each frame advances 6.4 units. The loop runs until something clears
	/// isMoving, a point pan starts, or the camera reaches the bound in its direction.
	/// </summary>
	private IEnumerator CoPan(Vector2 panDirection) {
		moveDirection  = panDirection;
		newPosition    = Position2D;
		isMoving       = true;
		
		while (isMoving && !movingToPoint) {
			newPosition.x = X + moveSpeed * moveDirection.x * DeltaTime;
			newPosition.y = Y;
			
			newPosition   = CheckBounds(newPosition);
			yield return null;
			
			// Checked after the yield because CheckBounds raises a bound flag only once X already
			// equals that bound.
			if ((moveDirection == Vector2.left && atLeftBound) || (moveDirection == Vector2.right && atRightBound)) {
				isMoving   = false;
			}
		}
	}
	
	// Destination tracking after specified number of seconds
	//
	public IEnumerator PanTo(Vector2 destPosition) {
		// The duration is the distance divided by the zoom-scaled moveSpeed. For example, 1200
		// units at 400 takes 3 seconds.
		yield return StartCoroutine (PanTo (destPosition, CalculateTimeToDestination(destPosition), null));
	}
	
	public IEnumerator PanTo(Vector2 destPosition, AnimationCurve animCurve) {
		yield return StartCoroutine (PanTo (destPosition, CalculateTimeToDestination(destPosition), animCurve));
	}
	
	public IEnumerator PanTo(Vector2 destPosition, float panTime) {
		yield return StartCoroutine (PanTo (destPosition, panTime, null));
	}
	
	/// <summary>
	/// Stops any earlier point pan, so only one runs at a time. If the camera is already at the
	/// destination, it zeroes moveTime and finishes after one frame.
	/// </summary>
	public IEnumerator PanTo(Vector2 destPosition, float panTime, AnimationCurve animCurve) {
		if (iePanTo != null) {
			StopCoroutine(iePanTo);
			iePanTo = null;
		}
		
		if (!AtPosition(destPosition)) {
			// Publishes the speed this pan will actually use. For example, 800 units in 2 seconds
			// gives 400.
			CalculateEffectiveMoveSpeed(destPosition, panTime);
			
			iePanTo =    CoPanTo (destPosition, panTime, animCurve);
			yield return StartCoroutine(iePanTo);
			iePanTo = null;
		} else {
			moveTime   	= 0.0f;
			yield return null;
		}
	}
	
	public IEnumerator PanAndZoomTo(Vector2 destPosition, float destSize, float panZoomTime) {
		yield return StartCoroutine (PanAndZoomTo (destPosition, destSize, panZoomTime, null));
	}
	
	public IEnumerator PanAndZoomTo(Vector2 destPosition, float destSize, float panZoomTime, AnimationCurve animCurve) {
		// The pan is started without waiting on it. Both run for the same duration, and the zoom
		// decides when this returns.
		StartCoroutine (PanTo (destPosition, panZoomTime, animCurve));
		yield return StartCoroutine (ZoomTo (destSize, panZoomTime, animCurve));
	}
	
	// Private coroutine for moving along a moveTime period
	//
	private IEnumerator CoPanTo(Vector2 destPosition, float panTime, AnimationCurve animCurve) {
		moveTime    	  = panTime;
		// Converting to Vector2 drops z. Only the start's x and y are interpolated.
		Vector2 startPosition = transform.position;
		
		// Only horizontal direction is recorded. An equal x keeps the previous moveDirection.
		if (destPosition.x > startPosition.x) {
			moveDirection = Vector2.right;
		} else if (destPosition.x < startPosition.x) {
			moveDirection = Vector2.left;
		}
		
		float elapsedTime = 0.0f;
		remainingTime     = moveTime;
		float pctMove     = 0.0f;
		
		isMoving      = true;
		movingToPoint = true;
		
		while (pctMove < 1.0f) {
			elapsedTime     += DeltaTime;
			// The loop ends once the fraction, after any curve is applied, reaches 1. Vector2.Lerp
			// clamps t to the range 0 to 1, so an overshoot lands exactly on the destination,
			// bounds permitting.
			pctMove          = elapsedTime / moveTime;
			
			if (animCurve != null) {
				pctMove  = animCurve.Evaluate(pctMove);
			}
			
			newPosition      = CheckBounds(Vector2.Lerp(startPosition, destPosition, pctMove));
			yield return null;
			remainingTime    = moveTime - elapsedTime;
		}
		
		// The pan-specific speed set in PanTo only lasts for the duration of the pan.
		effectiveMoveSpeed = moveSpeed;
		
		isMoving      = false;
		movingToPoint = false;
	}
	
	// Zoom! Zoom! Zoom!
	//
	public IEnumerator ZoomTo(float destSize, float numSecs) {
		yield return StartCoroutine (ZoomTo (destSize, numSecs, null));
	}
	
	public IEnumerator ZoomTo(float destSize, float numSecs, AnimationCurve animCurve) {
		// Stops any running zoom first, so two zooms never write newSize at once.
		CancelZoom ();
		
		ieZoomTo      = CoZoomTo(destSize, numSecs, animCurve);
		yield return StartCoroutine(ieZoomTo);
		ieZoomTo      = null;
	}
	
	/// <summary>
	/// Interpolates newSize from the current camera size, and Update applies it. For example, 768
	/// to 384 over 2 seconds gives 576 at 1 second. Mathf.Lerp clamps, so the final value is
	/// exactly destSize.
	/// </summary>
	private IEnumerator CoZoomTo(float destSize, float numSecs, AnimationCurve animCurve) {
		moveTime  	   = numSecs;
		float startSize = camera.orthographicSize;
				
		float elapsedTime = 0.0f;
		remainingTime     = moveTime;
		float pctMove     = 0.0f;
		
		isZooming      = true;
		
		while (pctMove < 1.0f) {
			elapsedTime     += DeltaTime;
			pctMove          = elapsedTime / moveTime;
			
			if (animCurve != null) {
				pctMove = animCurve.Evaluate(pctMove);
			}
			
			newSize          = Mathf.Lerp(startSize, destSize, pctMove);
			yield return null;
			remainingTime    = moveTime - elapsedTime;
		}
		
		isZooming      = false;
	}
	
	public void CancelZoom() {
		if (ieZoomTo != null) {
			StopCoroutine (ieZoomTo);
			ieZoomTo = null;
		}
		// The flag is cleared even when no zoom is tracked. The camera keeps whatever size it
		// reached last.
		isZooming = false;
	}
	
	/// <summary>
	/// Waits until both the pan flag and the zoom flag are clear.
	/// </summary>
	public IEnumerator WaitForMoveToFinish() {
		while (isMoving || isZooming) {
			yield return null;
		}
	}
	
	// Stop moving
	public override  void Rest() {
		// Stops a point pan and any zoom, restores the speed and clears the timers and motion
		// flags. CoPan sees isMoving cleared at its next check and ends.
		if (iePanTo != null) {
			StopCoroutine(iePanTo);
			iePanTo        = null;
		}
		
		CancelZoom();
		
		effectiveMoveSpeed = moveSpeed;
		moveTime          = 0.0f;
		remainingTime     = 0.0f;
		movingToPoint     = false;
		isMoving          = false;
	}
	
	public float CalculateTimeToDestination(Vector2 destPosition) {
		return Vector2.Distance(Position, destPosition) / moveSpeed;
	}
	
	private void CalculateEffectiveMoveSpeed(Vector2 destPosition, float timeToDestination) {
		effectiveMoveSpeed = Vector2.Distance(Position, destPosition) / timeToDestination;
	}
	
	public void SetBounds(Vector3 roomLeftBound, Vector3 roomRightBound) {
		// Only x is taken from the room bounds. y and z come from the camera's own position at the
		// time of the call.
		leftBound  = new Vector3(roomLeftBound.x, Y, Z);
		rightBound = new Vector3(roomRightBound.x, Y, Z);
	}
	
	// Room bounds checking
	public Vector2 CheckBounds(Vector2 destPosition) {
		// Clamps x to the range [leftBound.x, rightBound.x] and never touches y. A target inside
		// the range, or ignoreBounds set, clears both flags. A target past a bound clamps it, but
		// sets a flag only if the camera already sits on that bound.
		if (!ignoreBounds) {
			if (destPosition.x < leftBound.x) {
				if (Mathf.Approximately(X, leftBound.x)) {
					atLeftBound   = true;
					atRightBound  = false;
				}
				destPosition.x    = leftBound.x;
			} else if (destPosition.x > rightBound.x) {
				if (Mathf.Approximately(X, rightBound.x)) {
					atLeftBound   = false;
					atRightBound  = true;
				}
				destPosition.x    = rightBound.x;
			} else {
				atLeftBound       = false;
				atRightBound      = false;
			}
		} else {
			atLeftBound       = false;
			atRightBound      = false;
		}
		
		return destPosition;
	}
	
	public Vector2 ConvertFromUIPoint(Vector2 uiPoint) {
		// Maps a point from UI-camera world space through screen space into main-camera world
		// space. The Vector3 result converts to Vector2 on return, which drops z.
		Vector3 screenPos = uiCamera.Camera.WorldToScreenPoint(uiPoint);
		return camera.ScreenToWorldPoint(screenPos);
	}
	
	// getters and setters
	
	public bool AtLeftBound {
		get { return atLeftBound; }
	}
	
	public bool AtRightBound {
		get { return atRightBound; }
	}
	
	public bool IsZooming {
		get { return isZooming; }
	}
	
	public bool MovingToPoint {
		get { return movingToPoint; }
	}
	
	public static BurlyCamera Manager {
		get { return burlyCamera; }
	}
	
	public Camera MainCamera {
		get { return camera; }
	}
	
	public override Color RendererColor {
		get { return camera.backgroundColor; }
	}
	
	public float CurrentZoomFactor {
		// Greater than 1 when zoomed in. For example, size 384 against a normal size of 768 gives
		// 2. ZoomScaleFactor is the reciprocal, 0.5.
		get { return (1.0f / (camera.orthographicSize / normalZoomSize)); }
	}
	
	public float DefaultMoveSpeed { 
		get { return defaultMoveSpeed; }
	}
	
	public float DeltaXPerFrame { 
		// let's make the target framerate 60
		get { return effectiveMoveSpeed / (60.0f / QualitySettings.vSyncCount); }
	}
	
	public float EffectiveMoveSpeed {
		get { return effectiveMoveSpeed; }
	}
	
	public float MoveSpeed {
		get { return moveSpeed; }
		set { moveSpeed = value; defaultMoveSpeed = value; effectiveMoveSpeed = value; }
	}
	
	public float NormalZoomSize { 
		get { return normalZoomSize; }
	}
	
	public float OrthographicSize { 
		get { return camera.orthographicSize; }
		set { camera.orthographicSize = value; 
			  // Speed scales with the visible area, so panning keeps the same on-screen pace. For
			  // example, a default of 400, a normal size of 768 and a size of 384 give 200.
			  moveSpeed = defaultMoveSpeed * (value / normalZoomSize);
			  effectiveMoveSpeed = moveSpeed;
		}
	}
	
	public float ZoomScaleFactor {
		get { return camera.orthographicSize / normalZoomSize; }
	}
	
	public float ScaleFactor {
		get { return scaleFactor; }
	}
	
	public List<UpdateEvent> UpdateEvents {
		get { return updateEvents; }
	}
	
	public Vector2 MoveDirection { 
		get { return moveDirection; }
	}
	
	public Vector2 ScreenCenter {
		get { return screenCenter; }
	}
	
	public float StandardMoveSpeed {
		get { return standardMoveSpeed; }
	}
	
	public override float Width {
		// Full world-space width of the view: twice the orthographic half-height times the camera
		// aspect.
		get { return 2.0f * camera.orthographicSize * camera.aspect; }
	}
	
	public override float Height {
		get { return 2.0f * camera.orthographicSize; }
	}
	
	public override Vector3 LeftBound { 
		get { return leftBound; }
	}
	
	public override Vector3 RightBound { 
		get { return rightBound; }
	}
	
	public Vector3 LeftViewportBound {
		get { 
			// The world point at the viewport's bottom-left corner. RightViewportBound gives the
			// top-right corner.
			return camera.ViewportToWorldPoint(new Vector3(0, 0, camera.nearClipPlane)); 
		}
	}
	
	public Vector3 RightViewportBound { 
		get {
			return camera.ViewportToWorldPoint(new Vector3(1, 1, camera.nearClipPlane)); 
		}
	}
}
