// Stands in for the Unity engine: sound clips and sources. Playback is tracked on the clock and no
// sound is made.

namespace UnityEngine {

	/// <summary> A sound asset; only its length is known (1 second unless set). </summary>
	public class AudioClip : Object {
		public float length { get; set; } = 1f;
	}

	/// <summary>
	/// Plays a clip on the unscaled clock: the play position runs at pitch speed while playing, and the
	/// source stops by itself at the clip's end unless it loops.
	/// </summary>
	public class AudioSource : Behaviour {
		AudioClip clip_;
		bool playing, paused;
		float position, stamp, oneShotEnd = float.NegativeInfinity;

		float volume_ = 1f, pitch_ = 1f;

		/// <summary> Loudness, kept within [0, 1]. </summary>
		public float volume { get => volume_; set => volume_ = Mathf.Clamp01(value); }
		public float pitch { get => pitch_; set { Advance(); pitch_ = value; } }
		public bool loop { get; set; }
		public bool mute { get; set; }

		static float Clock => Time.unscaledTime;

		/// <summary> The clip to play; changing it stops the source. </summary>
		public AudioClip clip {
			get => clip_;
			set { if (value != clip_) Stop(); clip_ = value; }
		}

		/// <summary> True while the clip, or a one-shot sound, plays and is not paused. </summary>
		public bool isPlaying { get { Advance(); return (playing && !paused) || Clock < oneShotEnd; } }

		/// <summary> The play position in seconds. Set while stopped, it is where the next Play starts. </summary>
		public float time {
			get { Advance(); return Mathf.Max(position, 0f); }
			set { Advance(); position = value; }
		}

		/// <summary> Brings the position up to the clock, stopping at the clip's end unless looping. </summary>
		void Advance() {
			float now = Clock;
			if (playing && !paused) {
				position += (now - stamp) * pitch_;
				float length = clip_ != null ? clip_.length : 0f;
				if (position >= length) {
					if (loop && length > 0f)
						position %= length;
					else {
						playing = false;
						position = 0f;
					}
				}
			}
			stamp = now;
		}

		/// <summary> Starts the clip: from the start when already playing or paused, else from time. </summary>
		public void Play() {
			Advance();
			if (clip_ == null)
				return;
			if (playing)
				position = 0f;
			playing = true;
			paused = false;
		}

		/// <summary> Plays after delay seconds. </summary>
		public void PlayDelayed(float delay) {
			Play();
			position -= delay * pitch;
		}

		/// <summary> Plays a clip over the current one without changing clip; isPlaying holds for its length. </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) {
			if (clip != null)
				oneShotEnd = Mathf.Max(oneShotEnd, Clock + clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-6f));
		}

		/// <summary> Plays at the given time on the AudioSettings.dspTime clock. </summary>
		public void PlayScheduled(double time) => PlayDelayed(Mathf.Max((float)(time - AudioSettings.dspTime), 0f));

		public void Stop() {
			Advance();
			playing = paused = false;
			position = 0f;
			oneShotEnd = float.NegativeInfinity;
		}

		public void Pause() { Advance(); if (playing) paused = true; }
		public void UnPause() { Advance(); paused = false; }
	}

	/// <summary> The audio clock, in seconds since start. </summary>
	public static class AudioSettings {
		public static double dspTime => Time.unscaledTime;
	}
}
