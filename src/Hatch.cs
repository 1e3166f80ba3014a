/*
 * Tracks whether a hatch is open and changes it through named animations, either by snapping to a
 * still state pose or by playing a transition clip with its sound and waiting for it to end.
 */
using System.Collections;
using UnityEngine;

public class Hatch : Prop {
    [SerializeField] private string openAnimation;
    [SerializeField] private string closeAnimation;

    [SerializeField] private string openStateAnimation;
    [SerializeField] private string closeStateAnimation;

    [SerializeField] protected AudioClip sfxOpen;
    [SerializeField] protected AudioClip sfxClose;

    private bool isOpen;

    // read-only accessors
    public bool IsOpen {
        get { return isOpen; }
    }

    /// <summary>
    /// Snaps to the open pose without sound, and does nothing when already marked open.
    /// </summary>
    public void OpenState() {
        if (!isOpen) {
            PlayAnimation(openStateAnimation);
            isOpen = true;
        }
    }

    public void ClosedState() {
        if (isOpen) {
            PlayAnimation(closeStateAnimation);
            isOpen = false;
        }
    }

    /// <summary>
    /// isOpen flips only after the clip finishes, so IsOpen reads false throughout the opening;
    /// when already open, it just waits one frame.
    /// </summary>
    public IEnumerator Open() {
        if (!isOpen) {
            PlayAudioClip(sfxOpen);
            yield return StartCoroutine(CoPlayAnimation(openAnimation));
            isOpen = true;
        } else { yield return null; }
    }

    public IEnumerator Close() {
        if (isOpen) {
            PlayAudioClip(sfxClose);
            yield return StartCoroutine(CoPlayAnimation(closeAnimation));
            isOpen = false;
        } else { yield return null; }
    }
}
