/*
 * Drives a pair of mirrored jaw props. OpenBy and CloseBy take drag amounts, turn the left jaw one
 * way and the right jaw the other, resist the turn near each limit, and snap to fully open or
 * fully shut with a sound. The left jaw's rotation is the reference: 0 is neutral, the open side
 * runs up to 45, and the shut side runs down from 360 to 345. Timed coroutines turn both jaws
 * together, and the sound channels registered in Start are removed in OnDestroy.
 */
using UnityEngine;
using System.Collections;

public class LeviathanJaws : Prop {

	private bool atMin;
	public bool AtMin { get { return atMin; } }
	private bool atMax;
	public bool AtMax { get { return atMax; } }
	public bool IsRotating { get { return leftJaw.IsRotating || rightJaw.IsRotating; } }

	[SerializeField] private Prop leftJaw;
	[SerializeField] private Prop rightJaw;
	[SerializeField] private AudioSource voxAudioSource;
	[SerializeField] private AudioSource sfxYelp;
	[SerializeField] private AudioClip sfxSnapping;
	[SerializeField] private AudioClip sfxSnaggingOnBranch;
	[SerializeField] private AudioClip sfxSnappingShut;
	[SerializeField] private AudioClip sfxSnappingToOpen;
	[SerializeField] private AudioClip[] sfxJawsForcedOpen;
	[SerializeField] private AudioClip[] sfxVocalizations;

	private BurlyCurves burlyCurves;
	private float closedRotation = 315f;
	private float distanceFromNeutralToMax;
	public float DistanceFromNeutralToMax { get { return distanceFromNeutralToMax; } }
	private float distanceFromNeutralToMin;
	/// <summary>
	/// Converts a drag, measured as a fraction of the UI width, into degrees: a drag across the
	/// full width turns the jaws 90 degrees in CloseBy.
	/// </summary>
	private float distanceFromOpenToClosed = 90f;
	private float minLeftRotation = 45f;
	private float minRightRotation = 315f;
	private float maxLeftRotation = 345f;
	private float maxRightRotation = 15f;
	private float openRotation = 45f;
	private float jawRotationSpeed = 150f;
	public float JawRotationSpeed { get { return jawRotationSpeed; } }
	public float MinRotation { get { return minLeftRotation; } }
	public float MaxRotation { get { return maxLeftRotation; } }
	public float Rotation2D { get { return leftJaw.Rotation2D; } }
	private float currentRotation;
	private float rotateBy;
	private float percentageFromNeutralToMax;

	private Vector2 leftJawDestination;
	private Vector2 rightJawDestination;

	protected override void Start () {
		burlyCurves = BurlyEngine.Manager.Curves;

		leftJaw.Rotation2D = 0f;
		rightJaw.Rotation2D = 0f;

		// With the defaults these are 45 and 15, and OpenBy multiplies its drag by their ratio of
		// 3.
		distanceFromNeutralToMin = minLeftRotation;
		distanceFromNeutralToMax = 360f - maxLeftRotation;

		// Both slide targets use the left jaw's local Y and sit 7 units to either side in local X;
		// the jaws slide there when they reach full open.
		leftJawDestination = new Vector2(-7f, leftJaw.LocalY);
		rightJawDestination = new Vector2(7f, leftJaw.LocalY);

		SFXMan.Manager.RegisterChannel(this.voxAudioSource);
		SFXMan.Manager.RegisterChannel(this.sfxYelp);
	}

	void OnDestroy () 
	{
		SFXMan.Manager.RemoveChannel(this.voxAudioSource);
		SFXMan.Manager.RemoveChannel(this.sfxYelp);
	}

	public void PlaySnappingSound () {
		PlayAudioClip(sfxSnapping);
	}

	public void PlaySnaggingOnBranchSound () {
		PlayAudioClip(sfxSnaggingOnBranch);
	}

	/// <summary>
	/// Plays the yelp and fades it over 4 seconds. Each frame the vocal source is set to 35 percent
	/// of the yelp's falling volume, so vocals stay ducked under it until it stops.
	/// </summary>
	public IEnumerator PlayYelpSound () {
		sfxYelp.Play();
		StartCoroutine(FadeOutSound(sfxYelp, 4f));
		while (sfxYelp.isPlaying) {
			voxAudioSource.volume = 0.35f * sfxYelp.volume;
			yield return null;
		}
	}

	public void SetNeutral () {
		leftJaw.Rotation2D = 0f;
		rightJaw.Rotation2D = 0f;
	}

	public void SetOpen () {
		leftJaw.Rotation2D = openRotation;
		rightJaw.Rotation2D = 360f - openRotation;
	}

	public void SetForcedOpen () {
		leftJaw.Rotation2D = openRotation;
		rightJaw.Rotation2D = 360f - openRotation;

		// Slides start only when the left jaw is idle and off its target, so repeated calls don't
		// stack moves; each takes its distance divided by 75 units per second.
		if (!leftJaw.IsMoving && !Mathf.Approximately(leftJaw.LocalX, leftJawDestination.x)) {
			StartCoroutine(leftJaw.MoveToLocal(leftJawDestination, Vector2.Distance(leftJaw.LocalPosition2D, leftJawDestination) / (.5f * jawRotationSpeed)));
			StartCoroutine(rightJaw.MoveToLocal(rightJawDestination, Vector2.Distance(rightJaw.LocalPosition2D, rightJawDestination) / (.5f * jawRotationSpeed)));
		}
	}

	void PlayLeviathanVocalization (AudioClip[] vox) {
		// A new random clip starts only while the vocal source is idle, so repeated drags don't
		// cut it off; the array needs at least one clip.
		if (!voxAudioSource.isPlaying) {
			voxAudioSource.clip = vox[Random.Range(0, vox.Length)];
			voxAudioSource.Play();
		}
	}

	public void FadeLeviathanVocalizations () {
		StartCoroutine(FadeOutSound(voxAudioSource, 1f));
	}

	public void OpenBy (float dragAmount) {
		// Example: with the 45:15 ratio and a drag of a tenth of the UI width, 3 × 0.1 × 0.6 × 90
		// gives 16.2 degrees.
		rotateBy = ((distanceFromNeutralToMin / distanceFromNeutralToMax) * dragAmount * .6f / UICamera.Manager.Width) * distanceFromOpenToClosed;

		// We're opening past neutral, time to play a forceful vox
		if (leftJaw.Rotation2D > 0f && leftJaw.Rotation2D < minLeftRotation) {
			// Resistance grows as the jaw opens: at 22.5 degrees the fraction is 0.5, which lerps
			// to 0.5 and halves the turn; just short of 45 only 35 percent is kept.
			percentageFromNeutralToMax = leftJaw.Rotation2D / distanceFromNeutralToMin;
			percentageFromNeutralToMax = Mathf.Lerp(0.35f, 0.65f, percentageFromNeutralToMax);
			rotateBy *= 1f - percentageFromNeutralToMax;
			PlayLeviathanVocalization(sfxJawsForcedOpen);
		}

		leftJaw.RotateAmount(-rotateBy);
		rightJaw.RotateAmount(rotateBy);

		// A left rotation from 45 up to just below 345 means full open was passed, so both jaws
		// snap to 45 and 315, slide out at 300 units per second, and report AtMin.
		currentRotation = leftJaw.Rotation2D;
		if (currentRotation < maxLeftRotation) {
			if (currentRotation > minLeftRotation || Mathf.Approximately(currentRotation, minLeftRotation)) {
				leftJaw.Rotation2D = minLeftRotation;
				rightJaw.Rotation2D = minRightRotation;
				if (!Mathf.Approximately(leftJaw.LocalX, leftJawDestination.x)) {
					StartCoroutine(leftJaw.MoveToLocal(leftJawDestination, Vector2.Distance(leftJaw.LocalPosition2D, leftJawDestination) / (2f * jawRotationSpeed)));
					StartCoroutine(rightJaw.MoveToLocal(rightJawDestination, Vector2.Distance(rightJaw.LocalPosition2D, rightJawDestination) / (2f * jawRotationSpeed)));
				}
				atMin = true;
				atMax = false;
				PlayAudioClip(sfxSnappingToOpen);
				return;
			}
		}

		atMin = false;
		atMax = false;
		if (!Mathf.Approximately(leftJaw.X, 0f)) {
			leftJaw.X = 0f;
			rightJaw.X = 0f;
		}
	}

	public void CloseBy (float dragAmount) {
		// This has no ratio or 0.6 factor, so a drag of a tenth of the width gives 9 degrees.
		rotateBy = (dragAmount / UICamera.Manager.Width) * distanceFromOpenToClosed;

		// We're closing past neutral, time to play a forceful vox
		if (leftJaw.Rotation2D > maxLeftRotation && leftJaw.Rotation2D < 360f) {
			// Example: at 352.5 degrees the fraction is 0.5 and lerps to 0.65, so about 3.15 of
			// the 9 degrees remain.
			percentageFromNeutralToMax = (360f - leftJaw.Rotation2D) / distanceFromNeutralToMax;
			percentageFromNeutralToMax = Mathf.Lerp(0.5f, 0.8f, percentageFromNeutralToMax);
			rotateBy *= 1f - percentageFromNeutralToMax;
			PlayLeviathanVocalization(sfxVocalizations);
		}

		leftJaw.RotateAmount(rotateBy);
		rightJaw.RotateAmount(-rotateBy);

		currentRotation = leftJaw.Rotation2D;
		// Landing above 45 and up to 345 means the shut limit was passed, so both jaws snap to 345
		// and 15 and report AtMax.
		if (currentRotation > minLeftRotation && (currentRotation < maxLeftRotation || Mathf.Approximately(currentRotation, maxLeftRotation))) {
			leftJaw.Rotation2D = maxLeftRotation;
			rightJaw.Rotation2D = maxRightRotation;
			atMax = true;
			atMin = false;
			PlayAudioClip(sfxSnappingShut);
		} else {
			atMax = false;
			atMin = false;
		}
		if (!Mathf.Approximately(leftJaw.X, 0f)) {
			leftJaw.X = 0f;
			rightJaw.X = 0f;
		}
	}

	public IEnumerator RotateToNeutral () {
		atMax = false;
		atMin = false;

		// The open side turns back by minus its angle; the shut side turns forward to 360, so 350
		// turns by +10. At 150 degrees per second, 45 degrees takes 0.3 seconds.
		if (leftJaw.Rotation2D < minLeftRotation || Mathf.Approximately(leftJaw.Rotation2D, minLeftRotation)) {
			rotateBy = -leftJaw.Rotation2D;
		} else {
			rotateBy = 360f - leftJaw.Rotation2D;
		}

		PlayAudioClip(sfxSnapping);
		yield return StartCoroutine(RotateBy(rotateBy, Mathf.Abs(rotateBy) / jawRotationSpeed, burlyCurves.EaseIn));
		SetNeutral();
	}

	public IEnumerator RotateToClosed (float rotateTime) {
		atMax = false;
		atMin = false;

		// This is the plain difference to 315 with no wrap-around: from 10 degrees it is +305, and
		// from 350 it is -35.
		rotateBy = -(leftJaw.Rotation2D - closedRotation);
		yield return StartCoroutine(RotateBy(rotateBy, rotateTime, burlyCurves.EaseOut));
	}

	public IEnumerator RandomChomp (float rotationAmount) {
		// Speed is random between 60 and 75 degrees per second, so a 30-degree chomp lasts 0.4 to
		// 0.5 seconds.
		yield return StartCoroutine(RotateBy(rotationAmount, Mathf.Abs(rotationAmount) / (UnityEngine.Random.Range(.4f, .5f) * jawRotationSpeed), burlyCurves.EaseIn));
	}

	/// <summary>
	/// The right jaw turns by the negated amount. Only its coroutine is awaited, which is enough
	/// because both jaws share one duration.
	/// </summary>
	public IEnumerator RotateBy (float rotationAmount, float numSecs) {
		atMax = false;
		atMin = false;

		StartCoroutine(leftJaw.RotateBy(rotationAmount, numSecs));
		yield return StartCoroutine(rightJaw.RotateBy(-rotationAmount, numSecs));
	}

	public IEnumerator RotateBy (float rotationAmount, float numSecs, AnimationCurve animCurve) {
		atMax = false;
		atMin = false;

		StartCoroutine(leftJaw.RotateBy(rotationAmount, numSecs, animCurve));
		yield return StartCoroutine(rightJaw.RotateBy(-rotationAmount, numSecs, animCurve));
	}
}
