using System.Collections;
using UnityEngine;

/// <summary>
/// The crew's boat: its own patch of water, the waves rocking it, the sails, the details faded
/// away for narration, the dark silhouettes of the storm and the sounds of its sinking.
/// </summary>
public class Boat : Prop {
	[SerializeField] private Prop      water;
	/// <summary> The waves under the hull, run by their animator: forced, on their own or at rest. </summary>
	[SerializeField] private Actor     boatWaves;
	[SerializeField] private Prop[]    details;
	[SerializeField] private Prop      silhouette;
	[SerializeField] private Prop      lightningSilhouette;
	
	[SerializeField] private Color     defaultWaterColor          = Color.white;
	[SerializeField] private Color     defaultNarrativeWaterColor = Color.white;
	[SerializeField] private float     moveSpeed                  = 200.0f;
	
	/// <summary> Lowering clip of the sails; raising plays it backwards. </summary>
	[SerializeField] private string    lowerSailsAnimation        = "Boat-LowerSails";
	/// <summary> Still pose with the sails down. </summary>
	[SerializeField] private string    sailsDownAnimation         = "Boat-SailsDown";
	
	[SerializeField] private AudioClip sfxStartSinking;
	[SerializeField] private AudioClip sfxSinking;
	
	#region Properties
	public Prop Water {
		get { return water; }
	}
	
	public Actor BoatWaves {
		get { return boatWaves; }
	}
	
	public Color DefaultWaterColor {
		get { return defaultWaterColor; }
	}
	
	public Color DefaultNarrativeWaterColor {
		get { return defaultNarrativeWaterColor; }
	}
	
	public float MoveSpeed {
		get { return moveSpeed; }
		set { moveSpeed = value; }
	}
	#endregion
	
	#region Waves
	/// <summary> Keeps the waves rocking the boat until told otherwise. </summary>
	public void ForceWaveAnimation() {
		boatWaves.SetAnimatorBool("AutoWaves", false);
		boatWaves.SetAnimatorBool("ForceWaves", true);
	}
	
	/// <summary> Lets the waves come and settle to rest on their own. </summary>
	public void AutoWaveAnimation() {
		boatWaves.SetAnimatorBool("ForceWaves", false);
		boatWaves.SetAnimatorBool("AutoWaves", true);
	}
	
	public void DisableWaveAnimation() {
		boatWaves.SetAnimatorBool("ForceWaves", false);
		boatWaves.SetAnimatorBool("AutoWaves", false);
	}
	#endregion
	
	#region Sails
	public void SetSailsDown() {
		PlayAnimation(sailsDownAnimation);
	}
	
	public IEnumerator LowerSails() {
		yield return StartCoroutine(CoPlayAnimation(lowerSailsAnimation));
	}
	
	public IEnumerator RaiseSails() {
		yield return StartCoroutine(CoPlayAnimation(lowerSailsAnimation, true));
	}
	#endregion
	
	#region Details
	public void HideDetails() {
		for (int i = 0; i < details.Length; i++) {
			details[i].Alpha = 0.0f;
		}
	}
	
	public IEnumerator FadeInDetails(float fadeTime) {
		for (int i = 0; i < details.Length; i++) {
			StartCoroutine(details[i].FadeIn(fadeTime));
		}
		yield return new WaitForSeconds(fadeTime);
	}
	
	public IEnumerator FadeOutDetails(float fadeTime) {
		for (int i = 0; i < details.Length; i++) {
			StartCoroutine(details[i].FadeOut(fadeTime));
		}
		yield return new WaitForSeconds(fadeTime);
	}
	#endregion
	
	#region Silhouettes
	public void SetSilhouette() {
		silhouette.Alpha = 1.0f;
	}
	
	public IEnumerator FadeInSilhouette(float fadeTime) {
		yield return StartCoroutine(silhouette.FadeIn(fadeTime));
	}
	
	/// <summary> The silhouette a lightning flash lights up, over the dark one. </summary>
	public void SetLightningSilhouette() {
		lightningSilhouette.Alpha = 1.0f;
	}
	
	public void SetLightningSilhouetteColor(Color newColor) {
		lightningSilhouette.SetColor(newColor, true);
	}
	
	public IEnumerator FadeOutLightningSilhouette(float fadeTime) {
		yield return StartCoroutine(lightningSilhouette.FadeOut(fadeTime));
	}
	#endregion
	
	#region Sound
	public void PlayStartSinkingSound() {
		PlayAudioClip(sfxStartSinking);
	}
	
	/// <summary> Back at full volume, as the start of the sinking has been faded out. </summary>
	public void PlaySinkingSound() {
		ResetVolume();
		PlayAudioClip(sfxSinking);
	}
	#endregion
}
