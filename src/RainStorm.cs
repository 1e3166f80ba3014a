using UnityEngine;
using System.Collections;

/// <summary>
/// Drives a pooled set of falling rain lines, picks lines over the shield to splash, keeps the
/// gradient and mask texture sized to the screen, and crossfades between an open rain loop and a
/// shielded rain loop.
/// </summary>
public class RainStorm : Prop
{
	// Our pool size.
	const int numLines = 38;

	// The distance between lines.
	const float distanceBetweenLines = 50.0f;

	[SerializeField] Shield shield;

	// The rain lines.
	[SerializeField] RainLine[] rainLines;

	// The rain splashes.
	[SerializeField] RainSplash[] rainSplashes;

	// The rain lines that are currently above the shield;
	// if you were to shift down the index recorded in this
	// array, lineIsOverShield[lineIndex+1], you will get the line
	// lower than it, and vice versa.
	bool[] lineIsOverShield = new bool[numLines];

	// The rain gradient prop.
	[SerializeField] Prop rainGradient;
	[SerializeField] Sprite rainGradientSprite;
	[SerializeField] Sprite lightningGradientSprite;

	// The amount shields overlap above the furthest bound they can reach.
	const float shieldBoundPadding = 63;

	// The storm camera. This camera generates the mask.
	[SerializeField] Camera stormCamera;

	// The storm mask render texture
	[SerializeField] RenderTexture stormTexture;

	// The quad object
	[SerializeField] BurlyObject stormQuad;

	// The mask object
	[SerializeField] BurlyObject stormMask;
	
	// The dimensions of the rain gradient.
	float rainGradientWidth = 512; 			
	float rainGradientHeight = 1536;

	// The ui camera, used to set the height of the storm's elements.
	UICamera uiCamera;

	// SFX
	[SerializeField] AudioSource sfxRainStart;
	[SerializeField] AudioSource sfxRainLoop;
	[SerializeField] AudioSource sfxRainShieldLoop;

	// Does the System think we're fading one of the rain loops?
	bool fadingLoop = false;

	// Is the rain loop currently playing?
	bool rainLoopPlaying = false;

	float rainVolume;

	public override float Alpha {
		get {
			if (rainLines[0] != null) {
				return rainLines[0].Alpha;
			} else {
				return 1f;
			}
		}
		set {
			// Indexes up to numLines, so rainLines must hold at least 38 entries. The getter reads
			// only the first line.
			for (int ii = 0; ii < numLines; ii++) {
				rainLines[ii].Alpha = value;
			}

			for (int ii = 0; ii < rainSplashes.Length; ii++) {
				rainSplashes[ii].Alpha = value;
			}
		}
	}

	public bool RainLoopPlaying {
		get { return rainLoopPlaying; }
	}

	public Prop RainGradient{

		get{ return rainGradient; }
	}

	void Start() {
		// Get a reference to the ui camera.
		uiCamera = UICamera.Manager;	

		// Add the resolution update to the Burly update list.
		BurlyCamera.Manager.UpdateEvents.Add(ResolutionUpdate);

		// Run it.
		ResolutionUpdate();

		// Register audio channels
		SFXMan.Manager.RegisterChannel(sfxRainStart);
		SFXMan.Manager.RegisterChannel(sfxRainLoop);
		SFXMan.Manager.RegisterChannel(sfxRainShieldLoop);
	}

	// Fit the storm's elements to the current resolution.
	void ResolutionUpdate() {

		// Determine the width.
		float width = uiCamera.Height * uiCamera.Camera.aspect;

		// Ensure that the rain texture isn't currently being rendered.
		if (stormTexture.IsCreated()) {
			// A created render texture has to be released before its size or anti-aliasing can
			// change.
			stormTexture.DiscardContents();
			stormTexture.Release();
		} 
			
		// Set the aspect ratio of the camera.
		stormTexture.height = Screen.height;
		// Width follows height and aspect: a 1080 high screen at 16:9 gives 1920.
		stormTexture.width = Mathf.RoundToInt(stormTexture.height * uiCamera.Camera.aspect);

		// Set the same AA Count as the Render Texture.
		stormTexture.antiAliasing = QualitySettings.antiAliasing;

		// QualitySettings reports 0 when anti-aliasing is off, but a render texture needs at least
		// 1 sample.
		if (QualitySettings.antiAliasing == 0) {
			stormTexture.antiAliasing = 1;
		} else {
			stormTexture.antiAliasing = QualitySettings.antiAliasing;
		}

		// Recreate the texture.
		stormTexture.Create();

		// Set the rain gradient's position and scale to the ui camera.
		rainGradient.Y = uiCamera.OrthographicSize;
		rainGradient.LocalXScale = width / rainGradientWidth;
		rainGradient.LocalYScale = uiCamera.Height / rainGradientHeight;

		// Set the size of the quad and mask to the same dimensions
		// as the wiper's texture.
		stormQuad.LocalScale2D = new Vector2(width, uiCamera.Height);
		stormMask.LocalScale2D = stormQuad.LocalScale2D;

		// Set the wiper camera's render texture and orthographic size.
		stormCamera.targetTexture = stormTexture ;
		stormCamera.orthographicSize = uiCamera.OrthographicSize;

		// Render! Otherwise, we get a strange frame where the lines
		// appear around the shield in the proper manner. Not sure
		// why that happens, but this makes it go away!
		stormCamera.Render();
	}

	void OnDestroy() {
		SFXMan.Manager.RemoveChannel(sfxRainStart);
		SFXMan.Manager.RemoveChannel(sfxRainLoop);
		SFXMan.Manager.RemoveChannel(sfxRainShieldLoop);

		BurlyCamera.Manager.UpdateEvents.Remove(ResolutionUpdate);
	}

	public IEnumerator Splash() {

		while (!shield.IsCollapsed) {
			int numLinesOverShield = 0;

			// Starts at 1 and stops one short of the end because each line checks both neighbours.
			// The end lines never splash, and a line next to a splashing one is skipped.
			for(int ii = 1; ii < numLines-1; ii++) {			
				if(rainLines[ii].X > shield.LeftBound && 
					rainLines[ii].X < shield.RightBound && 
					!rainLines[ii].IsSplashing &&
					!rainLines[ii-1].IsSplashing &&
					!rainLines[ii+1].IsSplashing
					) {
					lineIsOverShield[ii] = true;
					numLinesOverShield++;

				} else {
					lineIsOverShield[ii] = false;
				}
			}

			// Which line will splash?
			int splashLine = Random.Range(1, numLinesOverShield+1);
			int splashLineCounter = splashLine;
			int lineIndex = -1;

			// Get the index of the line we're splashing on.
			for(int ii = 0; ii < numLines; ii++) {
				if(lineIsOverShield[ii]) {
					splashLineCounter--;

					if(splashLineCounter == 0) {
						lineIndex = ii;
						break;
					}
				}
			}
			
			// If we're actually splashing, let's go!
			if(lineIndex != -1) {

				// Find a free rain splash
				int rainSplashIndex = -1;

				for(int ii = 0; ii < rainSplashes.Length; ii++) {
					if(!rainSplashes[ii].IsSplashing) {
						rainSplashIndex = ii;
						break;
					}
				}
				
				// Do we have an available rain slash?
				if(rainSplashIndex != -1) {

					// Splash!
					rainLines[lineIndex].IsSplashing = true;
					rainSplashes[rainSplashIndex].X = rainLines[lineIndex].X;

					// Wait for the splash to finish.
					yield return StartCoroutine(
						rainSplashes[rainSplashIndex].Splash()
						);

					rainLines[lineIndex].IsSplashing = false;

					// Next splash in...
					yield return new WaitForSeconds(Random.Range(0.1333f, 0.2667f));

				// No free splash available.
				} else {
					yield return null;
				}

			// No splash currently needed.
			} else {
				yield return null;
			}
		} // While Not Splashing


		// We've been told to stop. Turn off all of the splashes.
		for(int ii = 0; ii < rainSplashes.Length; ii++) {
			rainSplashes[ii].Disable();
		}
	}

	public void StartRainfall(){

		// Start all lines falling.
		for(int ii = 0; ii < numLines; ii++) {
			StartCoroutine(rainLines[ii].Rainfall());
		}

		// Start all splashes splashing.
		for(int ii = 0; ii < rainSplashes.Length; ii++) {
			// One Splash coroutine per splash object, so no more splashes run at once than there
			// are splash objects.
			StartCoroutine(Splash());
		}
	}

	// Rain SFX:
	public IEnumerator StartRainAudio(bool playRainStart = true) {
		
		// rainVolume is only set here, and every fade and lerp below scales from it.
		rainVolume = sfxRainLoop.volume;
		
		if(playRainStart) {
			sfxRainStart.Play();
			
			float timeRemaining;
		
			do {
				yield return null;
				timeRemaining = sfxRainStart.clip.length - sfxRainStart.time;
				
			} while(timeRemaining > (4.0f * DeltaTime));
			
			double scheduleTime = AudioSettings.dspTime + timeRemaining;
			
			sfxRainLoop.PlayScheduled(scheduleTime);
			sfxRainShieldLoop.PlayScheduled(scheduleTime);
			
			// The shield loop starts silent and is brought up later by FadeInShieldLoop or
			// LerpShieldLoopVolume.
			sfxRainShieldLoop.volume = 0.0f;
			
			yield return new WaitForSeconds(timeRemaining);
			
		} else {
			sfxRainLoop.Play();
			sfxRainShieldLoop.Play();
			
			// Without the intro, both loops start as if the shield were fully up: the same volumes
			// LerpShieldLoopVolume gives at 1.
			sfxRainShieldLoop.volume = rainVolume+0.1f;
			sfxRainLoop.volume = 0.0f;
		}
		
		rainLoopPlaying = true;
	} // StartRainAudio

	public IEnumerator FadeInShieldLoop(float fadeTime) {
		float elapsedTime = 0;
		float pctTransition = 0;
		
		fadingLoop = true;
		
		while(pctTransition < 1.0f) {
			elapsedTime += DeltaTime;
			// Mathf.Lerp clamps, so the last step lands exactly on the end volumes. A fadeTime of
			// 0 finishes on the first frame.
			pctTransition = elapsedTime / fadeTime;
			
			sfxRainShieldLoop.volume = Mathf.Lerp(0.0f, rainVolume+0.1f, pctTransition);
			sfxRainLoop.volume = Mathf.Lerp(rainVolume, 0.0f, pctTransition);
			
			yield return null;
		}
		
		fadingLoop = false;
	} // FadeInShieldLoop

	public IEnumerator FadeOutShieldLoop(float fadeTime, bool fadeInRainLoop = true) {
		float startVolume = sfxRainShieldLoop.volume;
		
		float elapsedTime = 0;
		float pctTransition = 0;
		
		fadingLoop = true;
		
		while(pctTransition < 1.0f) {
			elapsedTime += DeltaTime;
			pctTransition = elapsedTime / fadeTime;
			
			sfxRainShieldLoop.volume = Mathf.Lerp(startVolume, 0.0f, pctTransition);
			
			if(fadeInRainLoop) {
				sfxRainLoop.volume = Mathf.Lerp(0.0f, rainVolume, pctTransition);
			}
			
			yield return null;
		}
		
		fadingLoop = false;
	} // FadeOutShieldLoop

	public IEnumerator FadeOutRainLoop(float fadeTime) {
		yield return StartCoroutine(
			FadeOutSound(sfxRainLoop, fadeTime, false)
			);
	} // FadeOutRainLoop

	public void LerpShieldLoopVolume(float lerpAmount) {
		// Skipped while a fade coroutine is running, so the two never write the loop volumes in
		// the same frame.
		if(rainLoopPlaying && !fadingLoop) {
			sfxRainShieldLoop.volume = Mathf.Lerp(0.0f, rainVolume + 0.1f, lerpAmount);
			sfxRainLoop.volume = Mathf.Lerp(rainVolume, 0.0f, lerpAmount);	
		}
	}
	
	public override IEnumerator FadeIn(float fadeTime, AnimationCurve animCurve) {
		StartCoroutine(rainGradient.FadeIn(fadeTime, animCurve));

		// Fade in 'till we hit our appropriate opacity.
		yield return StartCoroutine(FadeTo(0.75f, fadeTime, animCurve));
	}

	public override IEnumerator FadeOut(float fadeTime) {
		StartCoroutine(rainGradient.FadeOut(fadeTime));
		yield return StartCoroutine(base.FadeOut(fadeTime));
	}

	public void SetColor(Color newColor) {
		for(int ii =  0; ii < numLines; ii++) {
			rainLines[ii].SetColor(newColor);
		}

		for(int ii = 0; ii < rainSplashes.Length; ii++) {
			rainSplashes[ii].SetColor(newColor);
		}
	}

	public IEnumerator TransitionToColor(Color newColor, float transitionTime) {
		float elapsedTime = 0;
		float pctTransition = 0;

		// Only the first line's color is sampled, so all lines are taken to share one color.
		Color startColor = rainLines[0].RendererColor;

		while(pctTransition < 1.0f) {
			elapsedTime += DeltaTime;
			pctTransition = elapsedTime / transitionTime;

			SetColor(Color.Lerp(startColor, newColor, pctTransition));

			yield return null;
		}
	}

	public void SwitchToLightningGradient() {
		rainGradient.Sprite = lightningGradientSprite;
	}

	public void SwitchToRainGradient() {
		rainGradient.Sprite = rainGradientSprite;
	}

	public IEnumerator PartialFadeOut(float fadeTime) {
		for(int ii =  0; ii < numLines; ii++) {
			// Random.Range(0,2) returns 0 or 1, so about half the lines vanish and the rest dim to
			// 0.25.
			if(Random.Range(0,2) == 1)	StartCoroutine(rainLines[ii].FadeOut(fadeTime));
			else StartCoroutine(rainLines[ii].FadeTo(0.25f, fadeTime));
		}

		yield return new WaitForSeconds(fadeTime);
	}

	public IEnumerator PartialFadeOutTwo(float fadeTime) {

		bool fadedLastTime = false;

		// Fades every other visible line. Lines already at 0 alpha don't count toward the
		// alternation.
		for(int ii =  0; ii < numLines; ii++) {

			// We only want to fade those that are visible.
			if(rainLines[ii].Alpha > 0) {

				// If we faded last time, then set this back to false, since we 'finished'
				// the fade.
				if(fadedLastTime) {
					fadedLastTime = false;

				// We didn't fade last time; fade!	
				} else {
					fadedLastTime = true;
					StartCoroutine(rainLines[ii].FadeOut(fadeTime));
				}

			}
		}

		yield return new WaitForSeconds(fadeTime);
	}

	public IEnumerator FinishFadeOut(float fadeTime) {
		
		for(int ii =  0; ii < numLines; ii++) {

			// If it's visibile, go ahead and fade it out.
			if(rainLines[ii].Alpha > 0) {
				StartCoroutine(rainLines[ii].FadeOut(fadeTime));
			}
		}
		
		yield return new WaitForSeconds(fadeTime);
	}
}
