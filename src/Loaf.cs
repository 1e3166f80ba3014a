/*
 * On touch, plays a random crackle and the prop's animation, and ignores further touches until the
 * animation coroutine finishes so squishes never overlap.
 */
using UnityEngine;
using System.Collections;

public class Loaf : Prop {
	
	[SerializeField] private AudioClip[] breadCrackles;

	private bool isSquishing;

	protected override void Start () {
		base.Start();
		GetComponent<TouchListener>().OnTouch = OnTouch;
	}

	void OnTouch (TouchInfo touch) {
		if (!isSquishing) {
			StartCoroutine(SquishBread());
		}
	}

	IEnumerator SquishBread () {
		isSquishing = true;
		PlayRandomSound(breadCrackles);
		yield return StartCoroutine(CoPlayAnimation());
		isSquishing = false;
	}
}
