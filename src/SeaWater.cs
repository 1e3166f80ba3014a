using UnityEngine;
using System.Collections;

/// <summary>
/// Background water plus a set of waves that cycle downward, with a normal and a "DX" color state.
/// </summary>
public class SeaWater : Prop {

	// The travel distance & scale behavior of the waves.
	[SerializeField] Vector2 travelDistance = new Vector2(0,-44.0f);
	[SerializeField] bool scaleWaves = true;
	[SerializeField] Vector2 scaleFactor = Vector2.one;

	// Animation behavior.
	[SerializeField] AnimationCurve movementCurve;

	// The alpha level the wave should end on.
	[SerializeField] float fadeToAlpha = 0.50f;

	// Fade values.
	[SerializeField] float fadeInTime = 1f;
	[SerializeField] float fadeOutTime = 0.5f;

	// How long each wave takes to move down to
	// its new location.
	[SerializeField] float waveMoveTime = 4f;

	// The color of the ocean's water. Generally, this is a slightly darker
	// blue than that of the sea spray.
	[SerializeField] Color defaultWaterColor;
	Color waterColor;

	// The color of the ocean water during final ship drowning.
	[SerializeField] Color waterDXColor = new Color(1f,1f,1f,0.75f);

	// The color of the ocean waves during final ship drowning.
	[SerializeField] Color waveDXColor = new Color(1f,1f,1f,0.75f);

	// The base "water" prop that acts as a background to the waves.
	[SerializeField] Prop water;

	// The set of waves.
	[SerializeField] Wave[] waves;
	/// <summary>
	/// Set only in Start. Loops bounded by it do nothing to the waves before Start has run.
	/// </summary>
	int numWaves;

	bool hasCalledStart = false;
	
	public float Alpha {
		set {
			if (water != null) {
				water.Alpha = value;
			}

			for(int ii = 0; ii < waves.Length; ii++) {
				waves[ii].Alpha = value;

				// Ensure waves don't do anything funny while our telling them to be
				// visible or not visible.
				waves[ii].FadeWave = false;
				// Stopping any running fades keeps them from overwriting the alpha set here.
				waves[ii].StopFading();
			}
		}
	}
	
	public Color DefaultWaterColor {
		get { return defaultWaterColor; }
	}
	
	public Color WaterColor {
		get {
			return waterColor;
		}
		set { waterColor = value; }
	}
	
	public Color WaterDXColor {
		get { return waterDXColor; }
		set { waterDXColor = value; }
	}
	
	public Color WaveDXColor {
		get { return waveDXColor; }
		set { waveDXColor = value; }
	}

	public Prop Water {
		get { return water; }
	}
	
	public Color WaveColor {
		get { return waves[0].WaveColor; }
	}
	
	protected override void Awake() {
		base.Awake();

		// We don't want our water to fade in in a weird way, so
		// cache our default values.
		if (water != null) {
			waterColor = defaultWaterColor;
		}
	}
	
	void Start () {
		hasCalledStart = true;

		// Replaces the Awake default with the water's current renderer color, so waterColor is the
		// color the water was placed with. Water placed hidden keeps the default, so it still fades
		// in to a visible color.
		if (water != null && water.RendererColor.a > 0f) {
			waterColor = water.RendererColor;
		}

		numWaves = waves.Length;
		
		StartWaves();
	}
	
	void OnEnable() {
		// OnEnable runs before Start on the first enable. Without this flag, waves would be placed
		// with numWaves still 0.
		if (hasCalledStart) {
			StartWaves();
		}
	}

	public void StartWaves() {
		for(int ii = 0; ii < waves.Length; ii++) {
			waves[ii].Setup(travelDistance,scaleWaves,scaleFactor,
				movementCurve,fadeToAlpha,fadeInTime, fadeOutTime, waveMoveTime);
			
			waves[ii].StartInPosition(numWaves,ii);
		}
	}
	
	public void SetWaveColor(Color newColor) {
		for(int ii = 0; ii < waves.Length; ii++) {
			waves[ii].SetColor(newColor);
		}
	}
	
	public void ResetWaveColor() {
		SetWaveColor(waves[0].WaveColor);
	}

	public override IEnumerator FadeIn() {
		yield return StartCoroutine(FadeIn(defaultFadeTime));
	}

	public override IEnumerator FadeIn(float fadeTime) {
		
		for(int ii = 0; ii < waves.Length; ii++) {
			waves[ii].FadeWave = true;
			StartCoroutine(waves[ii].FadeIn(waves[ii].WaveColor.a, fadeTime));
		}

		if (water != null) {
			// Only the water fade is awaited. With no water this returns at once while the waves
			// are still fading.
			yield return StartCoroutine(water.FadeIn(waterColor.a, fadeTime));
		}
	}

	public override IEnumerator FadeOut() {
		yield return StartCoroutine(FadeOut(defaultFadeTime,true));
	}

	public IEnumerator FadeOut(float fadeTime, bool fadeWater = true) {
		
		for(int ii = 0; ii < waves.Length; ii++) {
			waves[ii].FadeWave = false;
			StartCoroutine(waves[ii].FadeOut(fadeTime));
		}

		if (fadeWater && water != null) {
			yield return StartCoroutine(water.FadeOut(fadeTime));
		}
	}

	public void SetToNormalState() {

		// Needs water to be assigned, unlike TransitionToState.
		water.SetColor(waterColor, false);

		for(int ii = 0; ii < numWaves; ii++) {
			waves[ii].SetColor(waves[ii].WaveColor);
		}
	}

	public void SetToDXState() {
		water.SetColor(waterDXColor, false);

		for(int ii = 0; ii < numWaves; ii++) {
			waves[ii].SetColor(waveDXColor);
		}
	}

	public IEnumerator TransitionToDXState() {
		yield return StartCoroutine(
			TransitionToState(true, defaultFadeTime)
			);
	}

	public IEnumerator TransitionToDXState(float transTime) {
		yield return StartCoroutine(
			TransitionToState(true, transTime)
			);
	}

	public IEnumerator TransitionToNormalState() {
		yield return StartCoroutine(
			TransitionToState(false, defaultFadeTime)
			);
	}

	public IEnumerator TransitionToNormalState(float transTime) {
		yield return StartCoroutine(
			TransitionToState(false, transTime)
			);
	}

	public IEnumerator TransitionToState(bool enteringDXState, float transTime) {

		// With no water assigned, neither the water nor the waves change color.
		if (water != null) {
			Color waterStartColor, waterEndColor;
			Color waveStartColor, waveEndColor;

			if(enteringDXState) {
				waterStartColor = waterColor;
				waterEndColor = waterDXColor;
				
				waveStartColor = waves[0].WaveColor;
				waveEndColor = waveDXColor;
			} else {
				// Starts from the water's rendered color, so an interrupted transition continues
				// from where it stopped.
				waterStartColor = water.RendererColor;
				waterEndColor = waterColor;
				
				waveStartColor = waveDXColor;
				waveEndColor = waves[0].WaveColor;
			}
			
			// Both ends have alpha 0, so the lerp moves only the wave RGB.
			waveStartColor.a = 0;
			waveEndColor.a = 0;

			float elapsedTime = 0;
			float pctTransition = 0;

			while(pctTransition < 1.0f) {
				elapsedTime += DeltaTime;
				pctTransition = elapsedTime / transTime;

				// Adjust the water/waves color by the lerp.
				water.SetColor(Color.Lerp(waterStartColor, waterEndColor, pctTransition), false);

				for(int ii = 0; ii < numWaves; ii++) {
					waves[ii].SetColor(Color.Lerp(waveStartColor, waveEndColor, pctTransition));
				}

				yield return null;
			}
		}
	}

	public IEnumerator TransitionWaveColor(Color destColor, float transTime) {
		Color waveStartColor = waves[0].RendererColor;
		waveStartColor.a = 0;
		destColor.a = 0;

		float elapsedTime = 0;
		float pctTransition = 0;
		
		while(pctTransition < 1.0f) {
			elapsedTime += DeltaTime;
			pctTransition = elapsedTime / transTime;
			
			for(int ii = 0; ii < numWaves; ii++) {
				waves[ii].SetColor(Color.Lerp(waveStartColor, destColor, pctTransition));
			}
			
			yield return null;
		}
	}
}
