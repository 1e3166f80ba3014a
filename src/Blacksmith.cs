using System.Collections;
using UnityEngine;

/// <summary>
/// The smith at his anvil. His work clip loops from the start; a talk pauses it on the rest frame
/// that begins each cycle, turns him toward the crew through the Animator, and ContinueAnim lets
/// the work go on.
/// </summary>
public class Blacksmith : Actor {
	// Assignments in Inspector
	[SerializeField] private AudioClip sfxGrunt;
	
	protected override void Start() {
		base.Start();
		// The default clip is the work cycle, repeated for as long as the room runs.
		PlayAnimation();
		animState.wrapMode = WrapMode.Loop;
	}
	
	/// <summary>
	/// Waits for the work cycle to come round to its first frame and pauses there. Nothing to wait
	/// for when the clip is already paused or not playing.
	/// </summary>
	public IEnumerator PauseAtRestFrame() {
		if (IsAnimating && !IsPaused) {
			int cycle = (int)animState.normalizedTime;
			while (IsAnimating && (int)animState.normalizedTime == cycle) {
				yield return null;
			}
			if (IsAnimating) {
				animState.normalizedTime = (int)animState.normalizedTime;
				PauseAnim();
			}
		}
	}
	
	/// <summary> Set animator trigger TurnLeft and wait until he rests facing left. </summary>
	public IEnumerator TurnLeft() {
		SetAnimatorTrigger("TurnLeft");
		yield return StartCoroutine(WaitForAnimatorState("Rest-Left"));
	}
	
	/// <summary> Play grunt sound </summary>
	public void PlayGrunt() {
		PlayAudioClip(sfxGrunt);
	}
}
