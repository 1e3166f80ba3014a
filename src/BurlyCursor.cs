using UnityEngine;

/// <summary>
/// The game's software cursor. Video capture sets disableSoftwareCursor so the cursor stays out
/// of the recorded frames.
/// </summary>
public class BurlyCursor : MonoBehaviour {
	public static bool disableSoftwareCursor = false;
}
