using System.Collections;
using UnityEngine;

/// <summary>
/// Bubbles rising through the water in a loop: each bubble climbs riseDistance from where it
/// starts, then begins again from there, the bubbles spread out in time. Alpha carries to every
/// bubble, so the whole stream fades together.
/// </summary>
public class Bubbles : Prop {
	[SerializeField] private Prop[] bubbles;
	[SerializeField] private float  riseDistance = 600.0f;
	[SerializeField] private float  riseTime     = 4.0f;
	
	private                  bool   isRising;
	
	public override float Alpha {
		get { return base.Alpha; }
		set {
			base.Alpha = value;
			for (int i = 0; i < bubbles.Length; i++) {
				bubbles[i].Alpha = value;
			}
		}
	}
	
	protected override void Start() {
		base.Start();
		
		isRising = true;
		for (int i = 0; i < bubbles.Length; i++) {
			StartCoroutine(Rise(bubbles[i], riseTime * i / bubbles.Length));
		}
	}
	
	/// <summary> Holds every bubble where it is and starts no new climb. </summary>
	public void StopRising() {
		isRising = false;
		for (int i = 0; i < bubbles.Length; i++) {
			bubbles[i].CancelMove();
		}
	}
	
	private IEnumerator Rise(Prop bubble, float delay) {
		Vector2 startPosition = bubble.LocalPosition2D;
		Vector2 topPosition   = startPosition + Vector2.up * riseDistance;
		
		yield return new WaitForSeconds(delay);
		
		while (isRising) {
			bubble.LocalPosition2D = startPosition;
			yield return StartCoroutine(bubble.MoveToLocal(topPosition, riseTime));
		}
	}
}
