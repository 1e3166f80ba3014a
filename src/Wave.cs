/*
 * Animates one wave of a repeating set. Awake captures the starting colour, position and scale.
 * Setup derives the end position, end scale and target alpha from them. LifeCycle then loops a
 * move from start to end, with an optional fade-in and scale-up, and fades out over the last
 * fadeOutTime. StartInPosition staggers a set of waves so wave i begins i/numWaves of the way
 * through a cycle in FinishLifeCycle, which then hands over to LifeCycle. Setup has to run before
 * StartInPosition, because both coroutines read the fields it fills.
 */
using UnityEngine;
using System.Collections;

public class Wave : Prop
{
	private AnimationCurve movementCurve;
	private bool fadeWave = true;
	private bool scaleWave;
	private Color waveColor;
	private float fadeToAlpha;
	private float fadeInTime;
	private float fadeOutTime;
	private float waveMoveTime;
	private int numWaves;
	private Vector2 finalPosition;
	private Vector2 initialPosition;
	private Vector3 finalScale;
	private Vector3 initialScale;

	public bool FadeWave {
		get { return fadeWave; }
		set {
			fadeWave = value;
			// Keeps the inherited isFading field in step with fadeWave.
			isFading = value;
		}
	}

	public Color WaveColor
	{ 
		get { return waveColor; }
	}

	public Vector2 InitialPosition {
		get { return initialPosition; }
	}

	protected override void Awake()
	{
		base.Awake();

		waveColor = RendererColor;
		initialPosition = LocalPosition2D;
		initialScale = LocalScale;
	}
	
	public void Setup(Vector2 travelDistance, bool scaleUp, Vector2 scaleFactor, 
	                  AnimationCurve animCurve, float destAlpha, float fadeInLength, float fadeOutLength, float newMoveTime)
	{
		finalPosition = initialPosition + travelDistance;

		if (scaleUp) {
			scaleWave = true;

			// A zero starting height can't be multiplied up, so scaleFactor.y is used as the
			// absolute final height instead; for example, initial y 0 with factor 2 ends at height
			// 2, while initial y 3 with factor 2 ends at 6.
			if (Mathf.Approximately(initialScale.y, 0)) {
				finalScale = new Vector3(initialScale.x * scaleFactor.x, scaleFactor.y, initialScale.z);
			} else {
				finalScale = new Vector3(initialScale.x * scaleFactor.x, initialScale.y * scaleFactor.y, initialScale.z);
			}
		}

		movementCurve = animCurve;
		waveColor.a = destAlpha;
		fadeToAlpha = destAlpha;
		fadeInTime = fadeInLength;
		fadeOutTime = fadeOutLength;
		waveMoveTime = newMoveTime;
	}

	public void StartInPosition(int numWaves, int index)
	{
		if (index == 0) {
			StartCoroutine(LifeCycle());
		} else {
			// If wave is fading, set it to the destination alpha
			if (fadeWave) {
				Alpha = fadeToAlpha;
			}

			// Offset into the cycle: with waveMoveTime 6 and 3 waves, index 1 starts 2 into its
			// move and index 2 starts 4 in.
			StartCoroutine(FinishLifeCycle(index * (waveMoveTime / numWaves)));
		}
	}
	
	public IEnumerator LifeCycle()
	{
		while (true) {
			LocalPosition2D = initialPosition;
			LocalScale = initialScale;

			if (fadeWave) {
				StartCoroutine(FadeIn(fadeToAlpha, fadeInTime));
			}

			if (scaleWave) {
				StartCoroutine(ScaleTo(finalScale, waveMoveTime));
			}

			StartCoroutine(MoveToLocal(finalPosition, waveMoveTime, movementCurve, false));

			// remainingTime is inherited and is polled each frame. Once it drops to fadeOutTime,
			// FadeOut is started over the time that is left, so the fade ends when the move does.
			while (remainingTime > fadeOutTime) {
				yield return null;
			}

			StartCoroutine(FadeOut(remainingTime));

			yield return StartCoroutine(WaitForMoveToFinish());
		}
	}
	
	private IEnumerator FinishLifeCycle(float currentLifecycleTime)
	{
		if (scaleWave) {
			StartCoroutine(ScaleTo(initialScale, finalScale, waveMoveTime, currentLifecycleTime));
		}

		StartCoroutine(MoveToLocal(initialPosition, finalPosition, waveMoveTime, currentLifecycleTime, 
		                           movementCurve, false));

		while (remainingTime > fadeOutTime) {
			yield return null;
		}
		
		StartCoroutine(FadeOut(remainingTime));

		yield return StartCoroutine(WaitForMoveToFinish());

		StartCoroutine(LifeCycle());
	}
}
