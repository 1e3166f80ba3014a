/*
 * Drives a whale prop through coroutines that callers can yield on. Swim shows the body and waits
 * for the swim clip. OpenMaw and CloseMaw play a mouth clip, hide the body one frame later and
 * wait for the clip to end. Fluke moves and rotates the whale together, then sends it far down.
 */
using UnityEngine;
using System.Collections;

public class Whale : Prop
{
	[SerializeField] private GameObject whaleBody;
	
	public IEnumerator Swim()
	{
		if (!whaleBody.activeSelf) {
			whaleBody.SetActive(true);
		}

		yield return StartCoroutine(CoPlayAnimation("Whale-Swim", false));
	}

	public IEnumerator OpenMaw()
	{
		PlayAnimation("Whale-OpenMouth", false);
		yield return null;		// Wait a frame
		
		if (whaleBody.activeSelf) {
			whaleBody.SetActive(false);
		}
		yield return StartCoroutine(WaitForAnimationToFinish());
	}

	public IEnumerator CloseMaw()
	{		
		PlayAnimation("Whale-CloseMouth", false);
		yield return null;		// Wait a frame
		
		if (whaleBody.activeSelf) {
			whaleBody.SetActive(false);
		}
		yield return StartCoroutine(WaitForAnimationToFinish());
	}

	public IEnumerator Fluke()
	{
		PlayAnimation("Whale-Fluke_01", false);
		StartCoroutine(MoveTo(new Vector2(X - 500, Y - 800), 1.5f, false));
		yield return StartCoroutine(RotateTo(90.0f, 1.5f));

		// Not yielded, so Fluke returns while this dive move is still running.
		StartCoroutine(MoveTo(new Vector2(X, -3000.0f), 2.0f, false));
		PlayAnimation("Whale-Fluke_02", false);
	}
}
