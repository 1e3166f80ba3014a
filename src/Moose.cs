/*
 * Plays a random chew sound or the toss sound on request. TossHead plays the toss animation, waits
 * until the prop's audio has stopped, then starts the chew animation, and IsTossing stays true
 * until then.
 */
using UnityEngine;
using System.Collections;

public class Moose : Prop {

    public bool IsTossing {
        get {
            return this.isTossing;
        }
    }

    [SerializeField]
    private AudioClip[] sfxMooseChew;

    [SerializeField]
    private AudioClip sfxMooseToss;

    private bool isTossing = false;

    public void PlayChewSound() {
        this.PlayRandomSound(this.sfxMooseChew);
    }

    public void PlayTossSound() {
        this.PlayAudioClip(this.sfxMooseToss);
    }

    public IEnumerator TossHead() {
        this.isTossing = true;

        yield return StartCoroutine(this.CoPlayAnimation("Moose-Toss"));

        while (this.IsPlayingAudio) {
            yield return null;
        }

        this.PlayAnimation("Moose-Chew");

        this.isTossing = false;
    }
}
