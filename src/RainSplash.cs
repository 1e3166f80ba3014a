using System.Collections;
using UnityEngine;

/// <summary>
/// A splash of rain on the shield: plays its clip once where the storm has placed it.
/// </summary>
public class RainSplash : Prop {
	private bool isSplashing;
	
	public bool IsSplashing {
		get { return isSplashing; }
	}
	
	public IEnumerator Splash() {
		isSplashing = true;
		yield return StartCoroutine(CoPlayAnimation());
		isSplashing = false;
	}
}
