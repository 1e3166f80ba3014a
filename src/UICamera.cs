using UnityEngine;

/// <summary>
/// Persistent camera for the UI layer, made once by BurlyCamera. BurlyCamera sets its size and
/// rect and then calls ResolutionUpdate, which measures the view again.
/// </summary>
[RequireComponent (typeof(Camera))]
public class UICamera : MonoBehaviour {
	private          static   UICamera  uiCamera;
	
	private          Camera    camera;
	private          float     width, height;
	private          float     leftBound, rightBound;
	
	private void Awake() {
		uiCamera = this;
		DontDestroyOnLoad(gameObject);
		camera   = GetComponent<Camera>();
		ResolutionUpdate();
	}
	
	/// <summary>
	/// World width and height of the view, and the x of its left and right edges.
	/// </summary>
	public void ResolutionUpdate() {
		height     = 2.0f * camera.orthographicSize;
		width      = height * camera.aspect;
		leftBound  = transform.position.x - width * 0.5f;
		rightBound = transform.position.x + width * 0.5f;
	}
	
	// getters and setters
	
	public static UICamera Manager {
		get { return uiCamera; }
	}
	
	public Camera Camera {
		get { return camera; }
	}
	
	public float OrthographicSize {
		get { return camera.orthographicSize; }
		set { camera.orthographicSize = value; }
	}
	
	public float Width {
		get { return width; }
	}
	
	public float Height {
		get { return height; }
	}
	
	public float LeftBound {
		get { return leftBound; }
	}
	
	public float RightBound {
		get { return rightBound; }
	}
}
