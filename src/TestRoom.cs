/*
 * Room subclass that turns on input through inputMan after the base entry step; its other
 * overrides only call Room's versions.
 */
using UnityEngine;

public class TestRoom : Room {

	// Use this for initialization
	protected override void Start () {
		base.Start();
	}

	protected override void OnEnter() {
		base.OnEnter();
		inputMan.EnableInput();
	}

	protected override void OnExit() {
		base.OnExit();
	}
}
