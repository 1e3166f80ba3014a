using UnityEngine;

/// <summary>
/// Each method switches straight to a named clip. No state is kept, so calls can come in any order
/// and the last one wins.
/// </summary>
public class KrakenUdrost : Prop {
    [SerializeField] private AudioClip sfxJumpingOffKraken;
    [SerializeField] private AudioClip sfxSalute;
    [SerializeField] private AudioClip sfxSaluteWithVoc;
    [SerializeField] private AudioClip sfxSwimming;

    protected override void Start() {
        base.Start();
        // Starts on the Rest clip, the same one CloseEyes uses, so closed eyes is the resting
        // pose.
        PlayAnimation("KrakenUdrost-Rest");
    }

    /// <summary> Play jumping off Kraken Udrost's head sound effect </summary>
    public void PlayJumpingOffSound() {
        PlayAudioClip(sfxJumpingOffKraken);
    }
    
    /// <summary> Set animation to Rest </summary>
    public void CloseEyes() {
        PlayAnimation("KrakenUdrost-Rest");
    }
    
    /// <summary> Set animation to OpenEyes </summary>
    public void OpenEyes() {
        PlayAnimation("KrakenUdrost-OpenEyes");
    }
    
    /// <summary> Play saluting sound effect </summary>
    public void PlaySaluteSound() {
        PlayAudioClip(sfxSalute);
    }

    /// <summary> Set animation to Salute </summary>
    public void Salute() {
        PlayAnimation("KrakenUdrost-Salute");
    }
    
    /// <summary> Set animation to Smile </summary>
    public void Smile() {
        PlayAnimation("KrakenUdrost-Smile");
    }
    
    /// <summary> Play swimming sound effect </summary>
    public void PlaySwimmingSound() {
        PlayAudioClip(sfxSwimming);
    }
    
    /// <summary> Set animation to FaceCamera </summary>
    public void FaceCamera() {
        PlayAnimation("KrakenUdrost-FaceCamera");
    }
}
