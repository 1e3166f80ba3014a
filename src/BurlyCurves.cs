using UnityEngine;

/// <summary>
/// The shared easing curves, each running from (0, 0) to (1, 1). EaseIn starts slowly, EaseOut
/// ends slowly and EaseInOut does both.
/// </summary>
public class BurlyCurves : MonoBehaviour {
	private AnimationCurve easeIn    = new AnimationCurve(new Keyframe(0.0f, 0.0f, 0.0f, 0.0f), new Keyframe(1.0f, 1.0f, 2.0f, 2.0f));
	private AnimationCurve easeOut   = new AnimationCurve(new Keyframe(0.0f, 0.0f, 2.0f, 2.0f), new Keyframe(1.0f, 1.0f, 0.0f, 0.0f));
	private AnimationCurve easeInOut = new AnimationCurve(new Keyframe(0.0f, 0.0f, 0.0f, 0.0f), new Keyframe(1.0f, 1.0f, 0.0f, 0.0f));
	
	public AnimationCurve EaseIn {
		get { return easeIn; }
	}
	
	public AnimationCurve EaseOut {
		get { return easeOut; }
	}
	
	public AnimationCurve EaseInOut {
		get { return easeInOut; }
	}
}
