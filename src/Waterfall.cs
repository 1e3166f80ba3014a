using System.Collections;
using UnityEngine;

/// <summary>
/// The falls in front of the spirit's cave: two halves that the player parts by dragging them
/// outward. The falls count as open once the halves have parted by openDistance in all, so one
/// half pulled all the way is enough. Released, they close again. Alpha carries to both halves.
/// </summary>
public class Waterfall : Prop {
	[SerializeField] private Prop        leftHalf;
	[SerializeField] private Prop        rightHalf;
	
	/// <summary> How far the halves must part, together, for the falls to be open. </summary>
	[SerializeField] private float       openDistance = 300.0f;
	/// <summary> Seconds for fully parted falls to close. </summary>
	[SerializeField] private float       closeTime    = 0.5f;
	
	private                  float       leftClosedX, rightClosedX;
	private                  float       leftOpening, rightOpening;
	private                  IEnumerator ieCloseFalls;
	private                  IEnumerator ieFadeSoundTo;
	
	#region Properties
	public override float Alpha {
		get { return base.Alpha; }
		set {
			base.Alpha      = value;
			leftHalf.Alpha  = value;
			rightHalf.Alpha = value;
		}
	}
	
	/// <summary> How far the halves have parted, from 0 closed to 1 open. </summary>
	public float PctOpen {
		get { return Mathf.Clamp01((leftOpening + rightOpening) / openDistance); }
	}
	
	public bool IsOpen {
		get { return PctOpen >= 1.0f; }
	}
	#endregion
	
	protected override void Awake() {
		base.Awake();
		
		// The halves are children, so their closed places hold wherever the falls are moved.
		leftClosedX  = leftHalf.LocalX;
		rightClosedX = rightHalf.LocalX;
	}
	
	#region Opening
	/// <summary>
	/// Moves one half by a drag; a negative amount parts it outward, for either half. A half
	/// parts no further than openDistance and closes no further than its closed place.
	/// </summary>
	public void MoveBy(float dragDistance, bool leftSide) {
		StopClosing();
		
		if (leftSide) {
			leftOpening  = Mathf.Clamp(leftOpening - dragDistance, 0.0f, openDistance);
		} else {
			rightOpening = Mathf.Clamp(rightOpening - dragDistance, 0.0f, openDistance);
		}
		PlaceHalves();
	}
	
	public void SetToOpen() {
		StopClosing();
		
		leftOpening  = openDistance * 0.5f;
		rightOpening = openDistance * 0.5f;
		PlaceHalves();
	}
	
	/// <summary> Closes the falls at the close rate. </summary>
	public IEnumerator CloseFalls() {
		yield return StartCoroutine(CloseFalls(closeTime * PctOpen));
	}
	
	public IEnumerator CloseFalls(float closeFallsTime) {
		StopClosing();
		
		// Polled rather than awaited, so a drag or a later close that stops this one ends the wait.
		IEnumerator closing = CoCloseFalls(closeFallsTime);
		ieCloseFalls = closing;
		StartCoroutine(closing);
		while (ieCloseFalls == closing) {
			yield return null;
		}
	}
	
	private IEnumerator CoCloseFalls(float closeFallsTime) {
		float leftStart   = leftOpening;
		float rightStart  = rightOpening;
		float elapsedTime = 0.0f;
		float pctClosed   = 0.0f;
		
		while (pctClosed < 1.0f) {
			elapsedTime  += DeltaTime;
			pctClosed     = closeFallsTime > 0.0f ? elapsedTime / closeFallsTime : 1.0f;
			leftOpening   = Mathf.Lerp(leftStart, 0.0f, pctClosed);
			rightOpening  = Mathf.Lerp(rightStart, 0.0f, pctClosed);
			PlaceHalves();
			yield return null;
		}
		
		ieCloseFalls = null;
	}
	
	private void StopClosing() {
		if (ieCloseFalls != null) {
			StopCoroutine(ieCloseFalls);
			ieCloseFalls = null;
		}
	}
	
	private void PlaceHalves() {
		leftHalf.LocalX  = leftClosedX - leftOpening;
		rightHalf.LocalX = rightClosedX + rightOpening;
	}
	#endregion
	
	#region Sound
	/// <summary> Loops the falls' own sound. </summary>
	public void PlayWaterfallSound() {
		audio.loop = true;
		PlayAudio();
	}
	
	/// <summary> Takes the falls' sound from its volume now to destVolume over fadeTime. </summary>
	public IEnumerator FadeSoundTo(float destVolume, float fadeTime) {
		if (ieFadeSoundTo != null) {
			StopCoroutine(ieFadeSoundTo);
		}
		
		IEnumerator fading = CoFadeSoundTo(destVolume, fadeTime);
		ieFadeSoundTo = fading;
		StartCoroutine(fading);
		while (ieFadeSoundTo == fading) {
			yield return null;
		}
	}
	
	private IEnumerator CoFadeSoundTo(float destVolume, float fadeTime) {
		float startVolume   = Volume;
		float elapsedTime   = 0.0f;
		float pctTransition = 0.0f;
		
		while (pctTransition < 1.0f) {
			elapsedTime   += DeltaTime;
			pctTransition  = fadeTime > 0.0f ? elapsedTime / fadeTime : 1.0f;
			Volume         = Mathf.Lerp(startVolume, destVolume, pctTransition);
			yield return null;
		}
		
		ieFadeSoundTo = null;
	}
	#endregion
}
