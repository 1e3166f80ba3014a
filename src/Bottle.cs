using System.Collections;
using UnityEngine;

/// <summary>
/// The message in a bottle: it fades into view, loses its cork and gives up the rolled map inside.
/// Cork and map are parts of their own, moved along the bottle's neck.
/// </summary>
public class Bottle : Prop {
	[SerializeField] private Prop      cork;
	[SerializeField] private Prop      rolledMap;
	
	/// <summary> Local moves out of the neck for the cork and for the map. </summary>
	[SerializeField] private Vector2   corkPullOffset = new Vector2(0.0f, 60.0f);
	[SerializeField] private Vector2   mapPullOffset  = new Vector2(0.0f, 300.0f);
	[SerializeField] private float     uncorkTime     = 0.5f;
	[SerializeField] private float     extractTime    = 1.0f;
	[SerializeField] private float     fadeAwayTime   = 0.25f;
	
	[SerializeField] private AudioClip sfxUncork;
	[SerializeField] private AudioClip sfxExtractMap;
	
	/// <summary> Width at wake, before any spin changes the bounds. </summary>
	public float BottleWidth {
		get { return originalWidth; }
	}
	
	/// <summary> Fades the bottle, its cork and the map inside in from nothing. </summary>
	public IEnumerator Reveal(float fadeTime) {
		Alpha           = 0.0f;
		cork.Alpha      = 0.0f;
		rolledMap.Alpha = 0.0f;
		
		StartCoroutine(cork.FadeIn(fadeTime));
		StartCoroutine(rolledMap.FadeIn(fadeTime));
		yield return StartCoroutine(FadeIn(fadeTime));
	}
	
	/// <summary> Pulls the cork out of the neck, fading it away as it goes. </summary>
	public IEnumerator Uncork() {
		PlayAudioClip(sfxUncork);
		
		StartCoroutine(cork.FadeOut(uncorkTime));
		yield return StartCoroutine(cork.MoveToLocal(cork.LocalPosition2D + corkPullOffset, uncorkTime));
	}
	
	/// <summary> Slides the map out of the neck, then fades bottle and map away for the map to unroll. </summary>
	public IEnumerator ExtractMap() {
		PlayAudioClip(sfxExtractMap);
		
		yield return StartCoroutine(rolledMap.MoveToLocal(rolledMap.LocalPosition2D + mapPullOffset, extractTime));
		
		StartCoroutine(rolledMap.FadeOut(fadeAwayTime));
		yield return StartCoroutine(FadeOut(fadeAwayTime));
	}
}
