using System.Collections;
using UnityEngine;

public class Fossegrim : Actor {
    // hide fiddle in the beginning
    [SerializeField] private Prop fiddleGroup;
    [SerializeField] private Prop fiddle;
    [SerializeField] private Prop fiddleMask;

    // fossegrim SFX
    [SerializeField] private AudioClip sfxRaiseArms;
    [SerializeField] private AudioClip sfxLowerArms;
    [SerializeField] private AudioClip sfxViolinReveal;
    [SerializeField] private AudioClip sfxViolinDisappear;
    [SerializeField] private AudioClip sfxFingerSnap;

    // fossegrim state
    private bool willRevealFiddle;

    // read-only accessors
    public bool FiddleVisible {
        // The mask covers the fiddle, so the fiddle counts as visible only when the mask is fully
        // transparent. Fading the mask in hides the fiddle.
        get { return Mathf.Approximately(fiddleMask.Alpha, 0f); }
    }

    protected override void Start() {
        base.Start();
        StartCoroutine(BobFiddle());
    }

    /// <summary> Mimic breaths </summary>
    private IEnumerator BobFiddle() {
        Vector2 fiddleDestination = fiddleGroup.LocalPosition2D;
        
        while (true) {
            // Rises 7 units and returns, one second each way: a two-second breath cycle that
            // repeats for the object's life.
            fiddleDestination.y += 7f;
            yield return StartCoroutine(fiddleGroup.MoveToLocal(fiddleDestination, 1f, BurlyEngine.Manager.Curves.EaseInOut));
            fiddleDestination.y -= 7f;
            yield return StartCoroutine(fiddleGroup.MoveToLocal(fiddleDestination, 1f, BurlyEngine.Manager.Curves.EaseInOut));
        }
    }

    ///<summary> Play arm raise sound </summary>
    public void PlayArmRaiseSound() {
        PlayAudioClip(sfxRaiseArms);
    }

    ///<summary> Play arm lower sound </summary>
     public void PlayArmLowerSound() {
        PlayAudioClip(sfxLowerArms);
    }

    ///<summary> Play finger snap sound </summary>
    public void PlayFingerSnapSound() {
        PlayAudioClip(sfxFingerSnap);
    }
    
    /// <summary> Set animator trigger RaiseArms </summary>
    public void RaiseArms(bool revealFiddle=false) {
        // FiddleAppears only reveals the fiddle when this flag is set, so the argument decides
        // whether this arm move shows it.
        willRevealFiddle = revealFiddle;
        SetAnimatorTrigger("RaiseArms");
    }
    
    /// <summary> Set animator trigger PushArms </summary>
    public void PushArms(bool revealFiddle=false) {
        willRevealFiddle = revealFiddle;
        SetAnimatorTrigger("PushArms");
    }
    
    /// <summary> Set animator trigger LookDown </summary>
    public void LookDown() {
        SetAnimatorTrigger("LookDown");
    }
    
    /// <summary> Set animator trigger LowerArms </summary>
    public void LowerArms() {
        SetAnimatorTrigger("LowerArms");
    }

    /// <summary> Set animator trigger Snap </summary>
    public void SnapFingers() {
        SetAnimatorTrigger("Snap");
    }
    
    /// <summary> Set animator trigger Rest </summary>
    public void RestState() {
        SetAnimatorTrigger("Rest");
    }

    /// <summary> Reveal Fiddle </summary>
    public void RevealFiddle() {
        // Setting the flag first makes the direct call reveal the fiddle without any arm
        // animation.
        willRevealFiddle = true;
        FiddleAppears();
    }
    
    /// <summary> Hide Fiddle </summary>
    public IEnumerator HideFiddle() {
        PlayAudioClip(sfxViolinDisappear);
        // Waits the full 0.4 s for the mask to cover the fiddle. FiddleDisappears does the same
        // without waiting.
        yield return StartCoroutine(fiddleMask.FadeIn(0.4f));
    }

    /// <summary> Animation Events </summary>
    public void FiddleAppears() {
        if (willRevealFiddle) {
            // Clearing the flag means a reveal plays its sound and fade once, even if the event
            // fires again.
            willRevealFiddle = false;
            PlayAudioClip(sfxViolinReveal);
            StartCoroutine(fiddleMask.FadeOut());
        }
    }
    
    /// <summary> Animation Events </summary>
    public void FiddleDisappears() {
        PlayAudioClip(sfxViolinDisappear);
        StartCoroutine(fiddleMask.FadeIn(0.4f));
    }
}
