using System.Collections;
using UnityEngine;

/// <summary> Inherits Prop with independent Cow functionalities </summary>
public class Cow : Prop {
    [SerializeField] private AudioClip[] sfxChewing;
    [SerializeField] private AudioClip sfxEarFlick;

    private bool isFlicking;
    
    // native Coroutines for easier handling
    private IEnumerator ieChew;

    protected override void Start() {
        base.Start();
        Chew();
    }
    
    /// <summary> Chew in a infinite loop </summary>
    public void Chew() {
        // Stopping the old loop first keeps two chew loops from running at once.
        if (ieChew != null) {
            StopCoroutine(ieChew);
        }
        ieChew = CoChew();
        StartCoroutine(ieChew);
    }
    
    /// <summary> Chew in a infinite loop </summary>
    private IEnumerator CoChew() {
        while (true) {
            yield return StartCoroutine(CoPlayAnimation("Cow-Chew"));
            yield return new WaitForSeconds(1f);
        }
    }
    
    ///<summary> Play a random chewing sound </summary>
    public void PlayChewSound() {
        PlayRandomSound(sfxChewing);
    }
    ///<summary> Play an ear flick sound </summary>
    public void PlayFlickSound() {
        PlayAudioClip(sfxEarFlick);
    }

    /// <summary> Start Flick animation </summary>
    public void Flick() {
        // Ignored while a flick is running, so flicks never stack.
        if (!isFlicking) {
            StartCoroutine(CoFlick());
        }
    }
    
    /// <summary> Flick animation </summary>
    public IEnumerator CoFlick() {
        isFlicking = true;
        // Chewing pauses for the flick and is restarted by Chew() after a one-second hold.
        if (ieChew != null) {
            StopCoroutine(ieChew);
            ieChew = null;
        }
        yield return StartCoroutine(CoPlayAnimation("Cow-Flick"));
        yield return new WaitForSeconds(1f);
        isFlicking = false;
        Chew();
    }
}
