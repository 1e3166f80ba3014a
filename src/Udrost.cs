using System.Collections;
using UnityEngine;

/// <summary>
/// The island. Its two modes switch straight to a named clip: raised for the arrival, sinking for
/// the ending in which it goes under with the crew on it.
/// </summary>
public class Udrost : Prop {
	// Assignments in Inspector
	[SerializeField] private Prop lowerWaterfall;
	
	/// <summary> The falls at the island's foot, faded out while the close-up waterfall takes over. </summary>
	public Prop LowerWaterfall {
		get { return lowerWaterfall; }
	}
	
	/// <summary> Set animation to Raised </summary>
	public void RaisedMode() {
		PlayAnimation("Udrost-Raised");
	}
	
	/// <summary> Set animation to Sinking </summary>
	public void SinkingMode() {
		PlayAnimation("Udrost-Sinking");
	}
	
	/// <summary>
	/// Sinks by the island's own height over numSecs, so its top ends where its base was. Anything
	/// parented to it goes down with it.
	/// </summary>
	public IEnumerator Sink(float numSecs) {
		yield return StartCoroutine(MoveTo(new Vector2(X, Y - Height), numSecs, false));
	}
}
