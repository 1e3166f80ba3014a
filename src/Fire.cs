using System.Collections;
using UnityEngine;

/// <summary> Manages Fire's auto-loop and player touch receiver </summary>
public class Fire : Prop {
    [SerializeField] private bool isBlue;

    [SerializeField] private AudioSource sfxFireIgnite;
    [SerializeField] private AudioClip sfxFireBurn;
    
    private bool beingTouched;

    // read-only accessors
    public bool BeingTouched {
        get { return beingTouched; }
    }

    protected override void Start() {
        base.Start();
        
        // FireBlue doesn't get poofed
        if (!isBlue) {
            // Blue fire gets no touch handler, but other code can still start Poof.
            GetComponent<TouchListener>().OnTouch = OnTouch;
        }
        // Registered here and removed in OnDestroy; these two calls must stay paired.
        SFXMan.Manager.RegisterChannel(sfxFireIgnite);
    }
    
    /// <summary> Poofs and then makes fire burns again </summary>
    private void OnTouch(TouchInfo touch) {
        // beingTouched blocks new poofs until the burn loop is back.
        if (!beingTouched) {
            StartCoroutine(Poof());
        }
    }

    private void OnDestroy() {
        SFXMan.Manager.RemoveChannel(sfxFireIgnite);
    }
    
    /// <summary> Play Poof animation, stop sizzle sound, play random fire sound </summary>
    public IEnumerator Poof() {
        // "being touched" by system because PlayPoofSound() will stop (then revert back) SFX
        beingTouched = true;
        // The burn sound fades out over 0.1 s before the ignite plays. It fades back in, looping,
        // after the poof clip.
        yield return StartCoroutine(FadeOutSound(0.1f));
        sfxFireIgnite.Play();
        // fire poof animation
        if (isBlue) {  yield return StartCoroutine(CoPlayAnimation("Fire-PoofBlue"));
        }
        else {  yield return StartCoroutine(CoPlayAnimation("Fire-Poof")); }
        // play sizzling sound and fire burn animation
        StartCoroutine(FadeInSound(sfxFireBurn, 0.1f, true));
        if (isBlue) {  PlayAnimation("Fire-BurnBlue"); }
        else {  PlayAnimation("Fire-Burn"); }
        
        // turning to the false makes Fire burns again
        beingTouched = false;
    }
}
