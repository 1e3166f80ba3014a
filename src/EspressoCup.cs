using System.Collections;
using UnityEngine;

/// <summary> Up/Down movements of the steam caused by the espresso </summary>
public class EspressoCup : Prop {
    [SerializeField] private Prop steamTop;
    [SerializeField] private Prop steamCenter;

    private Vector2 steamStart;
    private Vector2 steamDestination;
    private float steamMoveSpeed = 76f;

    protected override void Start() {
        base.Start();
        
        // Steam rises from local y 80 to 308 at 76 units per second: (308 - 80) / 76 = 3 seconds
        // per rise.
        steamStart = new Vector2(steamTop.LocalX, 80f);
        steamDestination = new Vector2(steamStart.x, 308f);

        StartCoroutine(SteamRise());
    }

    /// <summary> Up/Down movements of the steam caused by the espresso </summary>
    public IEnumerator SteamRise() {
        while (true) {
            // Timed from the current position, so the first rise is shorter if the steam starts
            // partway up.
            float numSecs = Vector2.Distance(steamTop.LocalPosition2D, steamDestination) / steamMoveSpeed;
            yield return StartCoroutine(steamTop.MoveToLocal(steamDestination, numSecs));
            // Snaps back to the bottom instead of moving down.
            steamTop.LocalPosition2D = steamStart;
        }
    }
}
