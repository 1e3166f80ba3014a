using UnityEngine;

/// <summary>
/// The baker at her counter. She rolls dough until a talk turns her, and the room plays her clips
/// by name.
/// </summary>
public class Baker : Actor {
	protected override void Start() {
		base.Start();
		// Rolling is her resting clip; the room waits on it and returns to it after each turn.
		PlayAnimation("Baker-Roll");
		animState.wrapMode = WrapMode.Loop;
	}
}
