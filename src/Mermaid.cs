using System.Collections;
using UnityEngine;

/// <summary>
/// A mermaid that rises out of the sea to its low or high waypoint and dives back down to DiveY.
/// HasRisen stays true until a dive is over, so the room leaves her position alone while she
/// moves; a dive, once started, is seen through.
/// </summary>
public class Mermaid : Actor {
	// Assignments in Inspector
	[SerializeField] private float risenY     = -537.0f;
	[SerializeField] private float risenHighY = -487.0f;
	
	private static float diveY;
	
	private bool hasRisen;
	private bool atHighWaypoint;
	private bool isDiving;
	
	/// <summary> Height of every sunk mermaid, set by the room from the UI camera's size. </summary>
	public static float DiveY {
		get { return diveY; }
		set { diveY = value; }
	}
	
	public bool HasRisen {
		get { return hasRisen; }
	}
	
	/// <summary> True when the last rise went to the high waypoint. </summary>
	public bool AtHighWaypoint {
		get { return atHighWaypoint; }
	}
	
	/// <summary> Places her at once at the low or high waypoint, as a finished rise leaves her. </summary>
	public void SetRisen(bool high) {
		hasRisen       = true;
		atHighWaypoint = high;
		Y              = high ? risenHighY : risenY;
		Show();
	}
	
	/// <summary> Rises to the low or high waypoint at MoveSpeed. </summary>
	public IEnumerator Rise(bool high) {
		yield return StartCoroutine(Rise(ComputeMoveTime(new Vector2(X, high ? risenHighY : risenY)), high, false));
	}
	
	/// <summary>
	/// Rises, or moves between the two waypoints, over numSecs. A call for the waypoint she is
	/// already bound for, or one made during a dive, does nothing.
	/// </summary>
	public IEnumerator Rise(float numSecs, bool high, bool callRest) {
		if (isDiving || (hasRisen && atHighWaypoint == high)) {
			yield break;
		}
		hasRisen       = true;
		atHighWaypoint = high;
		Show();
		yield return StartCoroutine(MoveTo(new Vector2(X, high ? risenHighY : risenY), numSecs, callRest));
	}
	
	/// <summary> Dives to DiveY at MoveSpeed; HasRisen clears when she gets there. </summary>
	public IEnumerator Dive() {
		if (isDiving) {
			yield break;
		}
		isDiving       = true;
		atHighWaypoint = false;
		Vector2 destPosition = new Vector2(X, diveY);
		yield return StartCoroutine(MoveTo(destPosition, ComputeMoveTime(destPosition), false));
		hasRisen = false;
		isDiving = false;
	}
}
