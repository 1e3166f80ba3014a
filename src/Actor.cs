using System.Collections;
using UnityEngine;

/// <summary>
/// A character: a prop that walks at its own speed, faces left or right, plays footsteps and
/// drives its Animator through named parameters.
/// </summary>
public class Actor : Prop {
	public enum Facing : byte {
		Left,
		Right,
	}
	
	// Assignments in Inspector
	[SerializeField] protected float  moveSpeed = 300.0f;
	[SerializeField] protected float  idleDelay = 5.0f;
	[SerializeField] protected Facing facing    = Facing.Right;
	
	protected Animator    animator;
	protected AudioClip[] footsteps;
	
	private   IEnumerator ieIdle;
	
	protected override void Awake() {
		base.Awake();
		animator = GetComponent<Animator>();
	}
	
	#region Movement
	public float MoveSpeed {
		get { return moveSpeed; }
		set { moveSpeed = value; }
	}
	
	/// <summary> Seconds to reach the destination at MoveSpeed. </summary>
	public float ComputeMoveTime(Vector2 destPosition) {
		return Vector2.Distance(Position2D, destPosition) / moveSpeed;
	}
	
	public IEnumerator WalkTo(Vector2 destPosition) {
		yield return StartCoroutine(WalkTo(destPosition, ComputeMoveTime(destPosition), null));
	}
	
	public IEnumerator WalkTo(Vector2 destPosition, float numSecs) {
		yield return StartCoroutine(WalkTo(destPosition, numSecs, null));
	}
	
	public IEnumerator WalkTo(Vector2 destPosition, AnimationCurve animCurve) {
		yield return StartCoroutine(WalkTo(destPosition, ComputeMoveTime(destPosition), animCurve));
	}
	
	/// <summary>
	/// Turns toward the destination and walks there; Rest stops the walk when the move completes.
	/// </summary>
	public IEnumerator WalkTo(Vector2 destPosition, float numSecs, AnimationCurve animCurve) {
		CancelIdle();
		if (destPosition.x < X) {
			FaceDirection(Facing.Left);
		} else if (destPosition.x > X) {
			FaceDirection(Facing.Right);
		}
		SetAnimatorBool("Walk", true);
		StartCoroutine(PlayFootsteps());
		yield return StartCoroutine(MoveTo(destPosition, numSecs, animCurve, true));
	}
	
	/// <summary> Plays a random footstep whenever the last one has finished, while moving. </summary>
	private IEnumerator PlayFootsteps() {
		yield return null;
		while (IsMoving && footsteps != null && footsteps.Length > 0 && audio != null) {
			if (!IsPlayingAudio) {
				PlayRandomSound(footsteps);
			}
			yield return null;
		}
	}
	
	public void SetFootsteps(AudioClip[] newFootsteps) {
		footsteps = newFootsteps;
	}
	
	public override void CancelMove() {
		base.CancelMove();
		SetAnimatorBool("Walk", false);
	}
	
	/// <summary> Stops walking and, after idleDelay, plays the idle animation. </summary>
	public override void Rest() {
		base.Rest();
		SetAnimatorBool("Walk", false);
		CancelIdle();
		ieIdle = Idle();
		StartCoroutine(ieIdle);
	}
	
	private IEnumerator Idle() {
		yield return new WaitForSeconds(idleDelay);
		SetAnimatorTrigger("Idle");
		ieIdle = null;
	}
	
	public void CancelIdle() {
		if (ieIdle != null) {
			StopCoroutine(ieIdle);
			ieIdle = null;
		}
	}
	
	/// <summary> The art faces right; facing left mirrors it. </summary>
	public void FaceDirection(Facing newFacing) {
		facing      = newFacing;
		LocalXScale = Mathf.Abs(LocalXScale) * (newFacing == Facing.Right ? 1.0f : -1.0f);
	}
	
	public Facing CurrentFacing {
		get { return facing; }
	}
	#endregion
	
	#region Animator
	/// <summary>
	/// Sets a bool parameter; with updateNow the animator steps by deltaTime at once, so the new
	/// state shows this frame.
	/// </summary>
	public void SetAnimatorBool(string parameter, bool value, bool updateNow = false, float deltaTime = 0.0f) {
		animator.SetBool(parameter, value);
		if (updateNow) {
			animator.Update(deltaTime);
		}
	}
	
	public bool GetAnimatorBool(string parameter) {
		return animator.GetBool(parameter);
	}
	
	public void SetAnimatorTrigger(string parameter) {
		animator.SetTrigger(parameter);
	}
	
	public void SetAnimatorSpeedMultiplier(float multiplier) {
		animator.SetFloat("SpeedMultiplier", multiplier);
	}
	
	public void UpdateAnimator() {
		animator.Update(0.0f);
	}
	
	/// <summary> Ramps a float parameter from its current value to the target over numSecs. </summary>
	public IEnumerator RampAnimatorFloat(string parameter, float target, float numSecs, AnimationCurve animCurve) {
		float start       = animator.GetFloat(parameter);
		float elapsedTime = 0.0f;
		float pct         = 0.0f;
		
		while (pct < 1.0f) {
			elapsedTime += DeltaTime;
			pct          = elapsedTime / numSecs;
			animator.SetFloat(parameter, Mathf.Lerp(start, target, animCurve != null ? animCurve.Evaluate(pct) : pct));
			yield return null;
		}
	}
	
	public bool IsAnimatorState(string stateName) {
		return animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
	}
	
	public IEnumerator WaitForAnimatorState(string stateName) {
		while (!IsAnimatorState(stateName)) {
			yield return null;
		}
	}
	#endregion
}
