using System.Collections;
using UnityEngine;

/// <summary>
/// One line of rain falling down the UI view and starting again from the top. The storm marks a
/// line as splashing while a splash plays under it.
/// </summary>
public class RainLine : Prop {
	[SerializeField] private float fallSpeed = 3000.0f;
	
	private                  bool  isSplashing;
	
	public bool IsSplashing {
		get { return isSplashing; }
		set { isSplashing = value; }
	}
	
	/// <summary> Falls for as long as it runs, from a random height so the lines are out of step. </summary>
	public IEnumerator Rainfall() {
		// The line leaves the view entirely before it wraps: past the edge by its own height.
		float top = UICamera.Manager.OrthographicSize + Height;
		Y = Random.Range(-top, top);
		
		while (true) {
			top = UICamera.Manager.OrthographicSize + Height;
			Y  -= fallSpeed * DeltaTime;
			if (Y < -top) {
				Y += 2.0f * top;
			}
			yield return null;
		}
	}
}
