using System.Collections;
using UnityEngine;

public class Door : Prop {
    
    [SerializeField] private bool opensRight;
    [SerializeField] private string destination; // set destination for Seesaw navigation
    protected float defaultCloseTime;

    [SerializeField] protected AudioClip sfxOpen;
    [SerializeField] protected AudioClip sfxClose;

    protected bool isOpen;
    protected bool isOpening;
    protected bool isClosing;
    private float closedX;
    private float openX;

    [SerializeField] protected float defaultOpenTime = 0.5f;
    [SerializeField] private float openDistance = 250f;
    [SerializeField] private bool playsSound = true;

    // native Coroutines for easier handling
    private IEnumerator ieAnimatingDoor;

    // read-only accessors
    public bool IsAnimating {
        get { return (isOpening || isClosing); }
    } 
    public bool IsOpen {
        get { return isOpen; }
    }
    public float ClosedX {
        get { return closedX; }
    }
    public string Destination {
        get { return destination; } set { destination = value; }
    }
    
    protected override void Awake() {
        base.Awake();
        // Closing takes three quarters of the open time: 0.75 * 0.5 = 0.375 seconds with the
        // default.
        defaultCloseTime = 0.75f * defaultOpenTime;

        // The door's X at Awake is taken as its closed position, so it must be placed closed in
        // the scene.
        closedX = X;
        // Doors that open left slide the other way: 250 becomes -250, so openX = closedX - 250.
        if(!opensRight) { openDistance = -openDistance; }
        openX = closedX + openDistance;
    }

    public virtual void OpenState() {
        X = openX;
        isOpen = true;
    }
    public virtual void ClosedState() {
        X = closedX;
        isOpen = false;
    }

    public virtual IEnumerator Open() {
        yield return StartCoroutine(Open(defaultOpenTime));
    }
    
    /// <summary> Overloaded Open function, open with specific speed </summary>
    public virtual IEnumerator Open(float openTime) {
        
        if (!isOpening) {
            // isOpening is set before waiting, so further Open calls during the wait or the slide
            // are ignored.
            isOpening = true;
            
            // wait for door to finish closing
            while (isClosing) { yield return null; }

            if (playsSound) { PlayAudioClip(sfxOpen); }
        
            // open the door
            yield return StartCoroutine(AnimateDoor(openX, openTime));
            
            isOpening = false;
            isOpen = true;
        }
    }

    public virtual IEnumerator Close() {
        yield return StartCoroutine(Close(defaultCloseTime));
    }
    /// <summary> Overloaded Close function, close with specific speed </summary>
    public virtual IEnumerator Close(float closeTime) {
        // can't close if already closing
        if (!isClosing) {
            isClosing = true;
            // wait for door to finish opening
            while (isOpening) { yield return null; }

            // close the door (coroutine w/o yield to make sound effect play simultaneously)
            StartCoroutine(AnimateDoor(closedX, closeTime));
            
            // The slide was started without yielding so this sound plays alongside it. isClosing
            // and isOpen only change after closeTime has passed.
            if (playsSound) { PlayAudioClip(sfxClose); }

            // wait for close time to be over
            yield return new WaitForSeconds(closeTime);

            isClosing = false;
            isOpen = false;
        }
    }

    /// <summary> Animate door movement </summary>
    public IEnumerator AnimateDoor(float endX, float transitionTime) {
        float startX = X;

        float elapsedTime = 0f;
        float pctTransition = 0f;
        while (pctTransition < 1f) {
            elapsedTime += DeltaTime;
            // Mathf.Lerp clamps the fraction, so the last frame lands exactly on endX even when
            // elapsed time overshoots.
            pctTransition = elapsedTime / transitionTime;

            X = Mathf.Lerp(startX, endX, pctTransition);

            yield return null;
        }
    }
}
