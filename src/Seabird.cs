using UnityEngine;
using System.Collections;
using SVGImporter;

/// <summary>
/// A bird that crosses between horizontal extents, flaps with random glides, and squawks when
/// touched unless it is a silhouette.
/// </summary>
public class Seabird : Prop {

	// The X extents we can move between. Y can move between anywhere.
	[SerializeField] Vector2 horizontalExtents;

	// The Y extents.
	[SerializeField] Vector2 verticalExtents;

	// The speed at which the seabird flies.
	[SerializeField] float moveSpeed = 200.0f;

	// The current glide and post-glide frames.
	[SerializeField] SVGAsset glideFrame;
	[SerializeField] SVGAsset postGlideFrame;

	[SerializeField] bool flyAutomatically = true;

	// Is this seabird a silhouette/animated in-game or on the menu?
	[SerializeField] bool isSilhouette = false;

	// Is the seabird on the light or dark background?
	[SerializeField] bool isDark = false;

	// If we're a silhouette, the assets to switch to depending on if we're dark or light.
	[SerializeField] SVGAsset lightGlideFrame;
	[SerializeField] SVGAsset lightPostGlideFrame;
	[SerializeField] SVGAsset darkGlideFrame;
	[SerializeField] SVGAsset darkPostGlideFrame;

	// Audio.
	[SerializeField] AudioClip[] sfxChirp;
	[SerializeField] AudioClip[] sfxFlap;
	[SerializeField] AudioClip[] sfxSquawk;

	[SerializeField] AudioSource sfxStartledFlapping;

	string flapAnimation = "Seabird-Flap";
	string lightFlapAnimation = "SilhouetteSeabird-Flap_Light";
	string darkFlapAnimation = "SilhouetteSeabird-Flap_Dark";
	string squawkAnimation = "Seabird-Squawk";

	Vector2 xModifierExtents = new Vector2(-50f, 50f);
	
	bool isSquawking = false;

	// Cached coroutine.
	IEnumerator ieSeabird;

	protected override void Awake() {
		base.Awake();

		// Set the vertical bound high to the local position's Y offset to get 
		// appropriate flight.
		verticalExtents.x += Y;
		verticalExtents.y += Y;
	}

	protected override void Start() {
		base.Start();

		// Set the touch event if this wasn't a silhouette.
		if(!isSilhouette) {
			// Non-silhouette birds need a TouchListener component.
			this.GetComponent<TouchListener>().OnTouch = OnTouch;
		} else {
			// Make sure we have the right assets if we're flying across
			// a light or dark background.

			if(isDark) {
				SetDarkSeabird();
			} else {
				SetLightSeabird();
			}
		}

		// Fly across the screen.
		if(flyAutomatically) StartCoroutine(Fly());
		
		// Alright, time flap!
		ieSeabird = Flap();
		StartCoroutine(ieSeabird);

		// Start animating
		SampleAnim();

		// Add the audio channels
		SFXMan.Manager.RegisterChannel(sfxStartledFlapping);
	}

	void OnDestroy() {
		SFXMan.Manager.RemoveChannel(sfxStartledFlapping);
	}

	// If we recieved a touch from the player.
	void OnTouch(TouchInfo touch) {
		// If we aren't currently squawking, stop our flapping, and kick in another tap.
		if(!isSquawking) {
			if(ieSeabird != null) StopCoroutine(ieSeabird);
			
			ieSeabird = Squawk();
			StartCoroutine(ieSeabird);
		}
	}

	IEnumerator Fly() {

		// Are we flying towards the right or left?
		Vector2 destPosition;

		// Facing right (positive x scale) flies to the low X extent, otherwise the high one, each
		// shifted by up to 50 either way.
		if(LocalScale.x > 0) {
			destPosition = new Vector2(horizontalExtents.x + 
				XModifier(), RandomY());
		} else {
			destPosition = new Vector2(horizontalExtents.y + 
				XModifier(), RandomY());
		}

		// Fly there in a linear motion!
		yield return StartCoroutine(
			MoveToLocal(destPosition, 
			Vector2.Distance(LocalPosition, destPosition)/moveSpeed,
			false));

		// And then do it again, except other way.
		if(isSilhouette) {

			// Switch our sprites
			if(isDark) {
				// Silhouettes alternate between the dark and light artwork on each crossing.
				SetLightSeabird();
			} else {
				SetDarkSeabird();
			}

			// Set back our flap animation.
			PlayAnimation(flapAnimation);
		}

		Flip();
		// Each leg starts a new coroutine, so flight never ends while the bird is active.
		StartCoroutine(Fly());
	}

	IEnumerator Flap() {

		// Start flapping!
		PlayAnimation(flapAnimation);

		// Keep doing this as long as we're still animating,
		// and the flapping animation is playing.
		while(IsAnimating && CurrAnim == flapAnimation) {

			// Wait for the glide frame to tick in.
			while(SVGFile != glideFrame) {
				yield return null;
			}

			// There's a 1/4 chance we will stop.
			if(Random.Range(0,4) == 0) {

				// Turn off our flap animation.
				PauseAnim();

				// Wait for a bit.
				yield return new WaitForSeconds(Random.Range(1.0f,2.0f));

				// Start flapping again.
				ContinueAnim();
			}

			// Wait for the post-glide frame to tick in.
			while(SVGFile != postGlideFrame) {
				yield return null;
			}
		}
	}

	IEnumerator Squawk() {

		// We're squawking, check point!
		isSquawking = true;

		// Squawk sound!
		// You may be wondering why this is named sfxSquawk when
		// it's not a squawking, it's a chirping! 
		// Hey, the seabirds start "squawking" when you touch them, so...
		PlayRandomSound(sfxSquawk);

		// Start flapping SUPER QUICK, LIKE HOLY CRAP.
		PlayStartledFlap();

		yield return StartCoroutine(CoPlayAnimation(squawkAnimation));

		// After we're done, resume our previously scheduled flapping.
		ieSeabird = Flap();
		StartCoroutine(ieSeabird);

		// Check point!
		isSquawking = false;
	}

	float XModifier() {
		return Random.Range(xModifierExtents.x,xModifierExtents.y);
	}

	float RandomY() {
		return Random.Range(verticalExtents.x,verticalExtents.y);
	}

	void SetDarkSeabird() {
		isDark = true;
		flapAnimation = darkFlapAnimation;
		glideFrame = darkGlideFrame;
		postGlideFrame = darkPostGlideFrame;
	}

	void SetLightSeabird() {
		isDark = false;
		flapAnimation = lightFlapAnimation;
		glideFrame = lightGlideFrame;
		postGlideFrame = lightPostGlideFrame;
	}

	public void SetMovementBounds(Bounds movementBounds) {
		horizontalExtents.x = movementBounds.min.x;
		horizontalExtents.y = movementBounds.max.x;
		verticalExtents.x = movementBounds.min.y;
		verticalExtents.y = movementBounds.max.y;
	}

	public void PlayRandomChirp() {
		PlayRandomSound(sfxChirp);
	}

	public void PlayRandomFlap() {
		PlayRandomSound(sfxFlap);
	}

	public void PlayStartledFlap() {
		sfxStartledFlapping.Play();
	}
}
