using System.Collections;
using UnityEngine;

/// <summary>
/// The sea ghost in his boat. Paddling and sighing are held Animator states; the reveal, the take,
/// the turns, the paddle drop and the sulk are named clips that play once.
/// </summary>
public class Draug : Actor {
	/// <summary> Turning around plays the turn clip toward the new side. </summary>
	public override void Flip() {
		FaceDirection(facing == Facing.Right ? Facing.Left : Facing.Right);
		PlayAnimation(facing == Facing.Left ? "TurnLeft" : "TurnRight");
	}
	
	/// <summary> Turns to face right and waits for the turn to end. </summary>
	public IEnumerator TurnRight() {
		FaceDirection(Facing.Right);
		yield return StartCoroutine(CoPlayAnimation("TurnRight"));
	}
	
	/// <summary> Rises into view and waits for the reveal to end. </summary>
	public IEnumerator Reveal() {
		yield return StartCoroutine(CoPlayAnimation("Draug-Reveal"));
	}
	
	/// <summary> Takes up the challenge and waits for the clip to end. </summary>
	public IEnumerator Take() {
		yield return StartCoroutine(CoPlayAnimation("Draug-Take"));
	}
	
	/// <summary> Set animator bool Paddle </summary>
	public void Paddle() {
		SetAnimatorBool("Paddle", true);
	}
	
	/// <summary> Clear animator bool Paddle </summary>
	public void StopPaddling() {
		SetAnimatorBool("Paddle", false);
	}
	
	/// <summary> Set animation to PaddleDrop </summary>
	public void DropPaddle() {
		PlayAnimation("Draug-PaddleDrop");
	}
	
	/// <summary> Set animator bool Sigh: true starts the sigh, false ends it. </summary>
	public void Sigh(bool sighing) {
		SetAnimatorBool("Sigh", sighing);
	}
	
	/// <summary> Set animation to Sulk </summary>
	public void Sulk() {
		PlayAnimation("Draug-Sulk");
	}
	
	/// <summary> Length in seconds of the named clip. </summary>
	public float GetAnimationLength(string animSequence) {
		return GetAnimClipLength(animSequence);
	}
	
	/// <summary> Waits while the named clip plays; returns at once when it is not playing. </summary>
	public IEnumerator WaitForAnimationToFinish(string animSequence) {
		while (animation.IsPlaying(animSequence)) {
			yield return null;
		}
	}
}
