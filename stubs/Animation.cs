// Stands in for the Unity engine: the legacy Animation component. Clips hold only a name and a
// length; states run on the game clock and nothing is animated.
using System.Collections.Generic;

namespace UnityEngine {

	/// <summary> What a clip does at its end: Once, and Default and Clamp, stop and rewind; the others keep playing. </summary>
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	/// <summary> Which other clips Play stops. </summary>
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	/// <summary> An animation asset; only its name, length (1 second unless set) and wrap mode are known. </summary>
	public class AnimationClip : Object {
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
	}

	/// <summary>
	/// The playback of one clip on an Animation. While enabled its time runs at speed on the game clock;
	/// outside Loop, PingPong and ClampForever it stops and rewinds on passing either end.
	/// </summary>
	public class AnimationState {
		bool enabled_;
		float time_, speed_ = 1f, stamp;
		WrapMode wrapMode_;

		internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; wrapMode_ = clip.wrapMode; }

		public AnimationClip clip { get; }
		public string name { get; set; }
		public float length => clip.length;
		public float weight { get; set; } = 1f;

		/// <summary> True while the state plays. </summary>
		public bool enabled { get { Advance(); return enabled_; } set { Advance(); enabled_ = value; } }
		public float time { get { Advance(); return time_; } set { Advance(); time_ = value; } }
		public float speed { get { Advance(); return speed_; } set { Advance(); speed_ = value; } }
		public WrapMode wrapMode { get { Advance(); return wrapMode_; } set { Advance(); wrapMode_ = value; } }
		/// <summary> time as a fraction of length; its whole part counts completed loops. </summary>
		public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }

		/// <summary> Brings time up to the clock; the end is checked only when the clock has moved on, as at a frame's update. </summary>
		void Advance() {
			float now = Time.time;
			if (enabled_ && now > stamp) {
				time_ += (now - stamp) * speed_;
				bool keepsPlaying = wrapMode_ == WrapMode.Loop || wrapMode_ == WrapMode.PingPong || wrapMode_ == WrapMode.ClampForever;
				if (!keepsPlaying && ((speed_ > 0f && time_ >= length) || (speed_ < 0f && time_ <= 0f))) {
					enabled_ = false;
					time_ = 0f;
				}
			}
			stamp = now;
		}
	}

	/// <summary> Plays named clips; a name without a clip gets a blank one of 1 second. </summary>
	public class Animation : Behaviour {
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		AnimationClip clip_;

		/// <summary> The default clip, a blank one named "Default" unless set. </summary>
		public AnimationClip clip { get => clip_ ??= new AnimationClip { name = "Default" }; set => clip_ = value; }

		/// <summary> The state of the named clip. </summary>
		public AnimationState this[string name] {
			get {
				if (!states.TryGetValue(name, out AnimationState state)) {
					AnimationClip named = clip.name == name ? clip : new AnimationClip { name = name };
					states[name] = state = new AnimationState(named, name);
				}
				return state;
			}
		}

		/// <summary> True while any clip plays. </summary>
		public bool isPlaying { get { foreach (AnimationState state in states.Values) if (state.enabled) return true; return false; } }
		public bool IsPlaying(string name) => states.TryGetValue(name, out AnimationState state) && state.enabled;

		/// <summary> Plays the named clip from its current time after stopping the others. </summary>
		public bool Play(string name, PlayMode mode = PlayMode.StopSameLayer) {
			AnimationState playing = this[name];
			foreach (AnimationState state in states.Values)
				if (state != playing && state.enabled) {
					state.enabled = false;
					state.time = 0f;
				}
			playing.weight = 1f;
			playing.enabled = true;
			return true;
		}
		public bool Play(PlayMode mode = PlayMode.StopSameLayer) => Play(clip.name, mode);
		/// <summary> Plays the named clip; the fade is not blended. </summary>
		public void CrossFade(string name, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(name, mode);

		/// <summary> Stops and rewinds every clip. </summary>
		public void Stop() { foreach (string name in states.Keys) Stop(name); }
		public void Stop(string name) {
			if (states.TryGetValue(name, out AnimationState state)) {
				state.enabled = false;
				state.time = 0f;
			}
		}
		/// <summary> Would pose the object at the current times; nothing is posed here. </summary>
		public void Sample() { }
	}

	/// <summary> The current state of an Animator layer. </summary>
	public struct AnimatorStateInfo {
		internal string name;
		public float length { get; internal set; }
		public float normalizedTime { get; internal set; }
		/// <summary> With no state machine authored here, an Animator that never played a state matches every name. </summary>
		public bool IsName(string stateName) => name == null || name == stateName;
	}

	/// <summary>
	/// Holds the parameters that scripts set. The state machine is authored in the editor and is not
	/// here, so states change only through Play.
	/// </summary>
	public class Animator : Behaviour {
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		string state;
		float stateTime;

		public float speed { get; set; } = 1f;

		public void SetBool(string name, bool value) => parameters[name] = value;
		public bool GetBool(string name) => parameters.TryGetValue(name, out object value) && (bool)value;
		public void SetFloat(string name, float value) => parameters[name] = value;
		public float GetFloat(string name) => parameters.TryGetValue(name, out object value) ? (float)value : 0f;
		/// <summary> Sets the trigger; the event that the host names for it (a clip's animation event) is sent at once. </summary>
		public void SetTrigger(string name) {
			parameters[name] = true;
			if (StandIn.Player.AnimationEvents.TryGetValue(name, out string message))
				gameObject.SendMessage(message);
		}
		public void ResetTrigger(string name) => parameters.Remove(name);
		public void Play(string stateName) { state = stateName; stateTime = 0f; }
		public void Update(float deltaTime) => stateTime += deltaTime * speed;
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { name = state, length = 1f, normalizedTime = stateTime };
	}
}
