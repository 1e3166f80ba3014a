/*
 * Component on a GameObject with a 2D collider, exposing an OnTouch callback and a
 * focusWhenTouched flag.
 */
using UnityEngine;

[RequireComponent (typeof(Collider2D))]
public class TouchListener : MonoBehaviour {
	public delegate void TouchEvent(TouchInfo touch);
	
	[SerializeField]
	public  bool       focusWhenTouched;
	public  TouchEvent OnTouch;
}
