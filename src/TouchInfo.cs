/*
 * Per-touch record that holds the phase and the start, previous and current positions, plus the
 * listener and GameObject the touch is assigned to.
 */
using UnityEngine;

public class TouchInfo {
	TouchPhase   phase;
	TouchListener listener;
	Vector2      startPosition, prevPosition;
	float        deltaPosition;
	Vector2      position;
	GameObject   touchedObject;

	public TouchInfo (TouchPhase touchPhase, Vector2 newPosition) {
		this.phase        = touchPhase;
		this.startPosition   = newPosition;
		this.position        = newPosition;
		this.prevPosition    = newPosition;
	}
	
	public float DeltaPosition {
		get { return deltaPosition; }
	}
	
	public TouchListener Listener {
		get { return listener; }
	}
	
	public TouchPhase Phase {
		get { return phase; }
	}
	
	public Vector2 StartPosition {
		get { return startPosition; }
	}
	
	public Vector2 Position {
		get { return position; }
	}
	
	public Vector2 PrevPosition {
		get { return prevPosition; }
	}
	
	public GameObject TouchedObject { 
		get { return touchedObject; }
	}
	
	public void UpdateInfo(TouchPhase touchPhase, Vector2 newPosition) {
		this.phase            = touchPhase;
		// Stores a scalar distance, not a vector. It is measured before position moves into
		// prevPosition.
		this.deltaPosition    = Vector3.Distance(this.position, newPosition);
		this.prevPosition     = this.position;
		this.position         = newPosition;
	}
	
	public void SetListener(TouchListener newListener) {
		listener              = newListener;
		// The touched object is always the listener's own GameObject.
		touchedObject         = newListener.gameObject;
	}
}
