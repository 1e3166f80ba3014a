using System.Collections;
using UnityEngine;
using SVGImporter;

/// <summary> Crab that walks back and forth at certain distance </summary>
public class Crab : Prop {
    /// <summary>
    /// This step is not scaled by frame time, so walking speed follows the frame rate.
    /// </summary>
    private const float deltaXPerFrame = 10f;

    [SerializeField] private Vector2 destination;

    [SerializeField] private SVGAsset walkFrameOne;
    [SerializeField] private SVGAsset walkFrameThree;
    
    [SerializeField] private TouchListener touchListener;

    [SerializeField] private AudioClip[] pincerSounds;
    
    private bool isPinching;

    private Vector2 startPosition;
    private Vector2 destPosition;

    protected override void Start() {
        base.Start();

        touchListener.OnTouch = OnTouch;

        StartCoroutine(WalkToDestination());
    }

    /// <summary> On Touch Receiver </summary>
    private void OnTouch(TouchInfo touch) {
        if (!isPinching) {
            StartCoroutine(Pinch());
        }
    }

    /// <summary>
    ///     Move towards destination, check if reached and then move towards another destination
    /// </summary>
    private IEnumerator WalkToDestination() {
        startPosition = Position2D;
        // destPosition keeps the serialized destination, while destination itself toggles between
        // it and the start point.
        destPosition = destination;

        PlayAnimation("Crab-Walk");

        while (true) {
            // pinching animation is set inside Pinch()
            // forbid movement animation when svgFile is the iteration of the walk animation
            if (!isPinching && SVGFile != walkFrameOne && SVGFile != walkFrameThree) {
                Position2D = Vector2.MoveTowards(Position2D, destination, deltaXPerFrame);
                yield return null;

                // Checked after the frame's yield. On arrival the target swaps, which makes the
                // walk an endless back-and-forth.
                if (AtPosition(destination)) {
                    if (destination == destPosition) {
                        destination = startPosition;
                    } else {
                        destination = destPosition;
                    }
                }
            }
            
            yield return null;
        }
    }

    /// <summary> Crab's pinch animation </summary>
    private IEnumerator Pinch() {
        // isPinching stops walking and blocks repeat taps until the pinch clip ends.
        isPinching = true;
        yield return StartCoroutine(CoPlayAnimation("Crab-Pinch"));
        PlayAnimation("Crab-Walk");
        isPinching = false;
    }
    
    /// <summary> Play Pincer sound effect </summary>
    public void PlayPincerSound() {
        PlayRandomSound(pincerSounds);
    }
}
