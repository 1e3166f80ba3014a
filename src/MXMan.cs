using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Persistent music and ambience manager. Each clip plays on its own channel (an AudioSource on
/// this object), found by the clip. Channels are made on demand; an emptied channel is reused.
/// Fades run on this object, so they finish even when the room that asked for them is gone.
/// </summary>
public class MXMan : MonoBehaviour {
	[SerializeField] private  float  defaultVolume = 1.0f;
	
	private          static   MXMan  mxMan;
	
	private          List<AudioSource>  channels       = new List<AudioSource>();
	private          List<AudioSource>  loadedChannels = new List<AudioSource>();
	private          Dictionary<AudioSource, IEnumerator> fades = new Dictionary<AudioSource, IEnumerator>();
	
	private void Awake() {
		mxMan = this;
		DontDestroyOnLoad(gameObject);
	}
	
	// Channel management
	//
	
	/// <summary>
	/// The channel holding the clip, or null when it is not loaded.
	/// </summary>
	public AudioSource GetChannel(AudioClip clip) {
		if (clip == null) {
			return null;
		}
		for (int i = 0; i < channels.Count; i++) {
			if (channels[i].clip == clip) {
				return channels[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Puts the clip on a channel without playing it; Play() starts every channel loaded so.
	/// A channel already holding the clip keeps playing and only takes the volume and loop.
	/// </summary>
	public void Load(AudioClip clip, bool loop) {
		Load(clip, defaultVolume, loop);
	}
	
	public void Load(AudioClip clip, float volume, bool loop) {
		AudioSource channel = LoadChannel(clip, volume, loop);
		if (!channel.isPlaying && !loadedChannels.Contains(channel)) {
			loadedChannels.Add(channel);
		}
	}
	
	private AudioSource LoadChannel(AudioClip clip, float volume, bool loop) {
		AudioSource channel = GetChannel(clip);
		
		if (channel == null) {
			channel = FreeChannel();
			channel.clip = clip;
		}
		StopFade(channel);
		channel.volume = volume;
		channel.loop   = loop;
		return channel;
	}
	
	/// <summary>
	/// An empty channel, made when none is free.
	/// </summary>
	private AudioSource FreeChannel() {
		for (int i = 0; i < channels.Count; i++) {
			if (channels[i].clip == null) {
				return channels[i];
			}
		}
		AudioSource channel = gameObject.AddComponent<AudioSource>();
		channels.Add(channel);
		return channel;
	}
	
	/// <summary>
	/// Stops the clip and frees its channel. A clip that is not loaded is ignored.
	/// </summary>
	public void EmptyChannel(AudioClip clip) {
		AudioSource channel = GetChannel(clip);
		if (channel != null) {
			StopFade(channel);
			channel.Stop();
			channel.clip = null;
			loadedChannels.Remove(channel);
		}
	}
	
	// Playback
	//
	
	/// <summary>
	/// Starts every channel loaded since the last Play().
	/// </summary>
	public void Play() {
		for (int i = 0; i < loadedChannels.Count; i++) {
			loadedChannels[i].Play();
		}
		loadedChannels.Clear();
	}
	
	public void Play(AudioClip clip, bool loop = false) {
		Play(clip, defaultVolume, loop, false);
	}
	
	/// <summary>
	/// Plays the clip from the start at the volume. With continueIfPlaying, a clip already
	/// playing carries on where it is and only takes the volume and loop.
	/// </summary>
	public void Play(AudioClip clip, float volume, bool loop, bool continueIfPlaying) {
		AudioSource channel = LoadChannel(clip, volume, loop);
		loadedChannels.Remove(channel);
		
		if (!(continueIfPlaying && channel.isPlaying)) {
			channel.Stop();
			channel.Play();
		}
	}
	
	/// <summary>
	/// Plays the clip at a time on the audio clock (AudioSettings.dspTime).
	/// </summary>
	public void PlayScheduled(AudioClip clip, float time, bool loop) {
		AudioSource channel = LoadChannel(clip, defaultVolume, loop);
		loadedChannels.Remove(channel);
		channel.PlayScheduled(time);
	}
	
	/// <summary>
	/// Stops the clip; with emptyChannel its channel is freed too.
	/// </summary>
	public void Stop(AudioClip clip, bool emptyChannel) {
		if (emptyChannel) {
			EmptyChannel(clip);
		} else {
			AudioSource channel = GetChannel(clip);
			if (channel != null) {
				StopFade(channel);
				channel.Stop();
			}
		}
	}
	
	public bool IsPlayingClip(AudioClip clip) {
		AudioSource channel = GetChannel(clip);
		return channel != null && channel.isPlaying;
	}
	
	// Fades
	//
	
	public IEnumerator FadeIn(AudioClip clip, float fadeTime, bool loop) {
		yield return StartCoroutine(FadeIn(clip, defaultVolume, fadeTime, loop));
	}
	
	/// <summary>
	/// Fades the clip up to the volume. A clip not playing starts silent; one already playing
	/// fades from where it is.
	/// </summary>
	public IEnumerator FadeIn(AudioClip clip, float volume, float fadeTime, bool loop) {
		AudioSource channel = GetChannel(clip);
		
		if (channel == null || !channel.isPlaying) {
			Play(clip, 0.0f, loop, false);
			channel = GetChannel(clip);
		}
		channel.loop = loop;
		yield return StartCoroutine(WaitForFade(channel, volume, fadeTime, false, false));
	}
	
	/// <summary>
	/// Fades the clip to silence. With stop it then stops, and with emptyChannel its channel is
	/// freed; otherwise it keeps playing silently. A clip that is not loaded is ignored.
	/// </summary>
	public IEnumerator FadeOut(AudioClip clip, float fadeTime, bool stop, bool emptyChannel = false) {
		AudioSource channel = GetChannel(clip);
		
		if (channel != null) {
			yield return StartCoroutine(WaitForFade(channel, 0.0f, fadeTime, stop, emptyChannel));
		}
	}
	
	/// <summary>
	/// Fades every loaded channel to silence together.
	/// </summary>
	public IEnumerator FadeOut(float fadeTime, bool stop, bool emptyChannel = false) {
		List<AudioSource> fading = new List<AudioSource>();
		
		for (int i = 0; i < channels.Count; i++) {
			if (channels[i].clip != null) {
				fading.Add(channels[i]);
			}
		}
		for (int i = 0; i < fading.Count; i++) {
			StartCoroutine(WaitForFade(fading[i], 0.0f, fadeTime, stop, emptyChannel));
		}
		for (int i = 0; i < fading.Count; i++) {
			while (fades.ContainsKey(fading[i])) {
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Fades the first clip out while the second fades in to the volume over the same time. The
	/// first keeps playing silently unless emptyFromChannel, which frees its channel at the end.
	/// </summary>
	public IEnumerator CrossFade(AudioClip fromClip, AudioClip toClip, float volume, bool loop, float fadeTime, bool emptyFromChannel = false) {
		StartCoroutine(FadeOut(fromClip, fadeTime, emptyFromChannel, emptyFromChannel));
		yield return StartCoroutine(FadeIn(toClip, volume, fadeTime, loop));
	}
	
	/// <summary>
	/// Fades a playing clip to a lower (or higher) volume and leaves it playing.
	/// </summary>
	public IEnumerator Duck(AudioClip clip, float volume, float fadeTime) {
		AudioSource channel = GetChannel(clip);
		
		if (channel != null) {
			yield return StartCoroutine(WaitForFade(channel, volume, fadeTime, false, false));
		}
	}
	
	/// <summary>
	/// Starts the fade on this object and waits until it ends, or until a later fade or call on
	/// the same channel replaces it.
	/// </summary>
	private IEnumerator WaitForFade(AudioSource channel, float volume, float fadeTime, bool stop, bool emptyChannel) {
		StopFade(channel);
		
		IEnumerator fade = CoFade(channel, volume, fadeTime, stop, emptyChannel);
		fades[channel] = fade;
		StartCoroutine(fade);
		
		IEnumerator current;
		while (fades.TryGetValue(channel, out current) && current == fade) {
			yield return null;
		}
	}
	
	private IEnumerator CoFade(AudioSource channel, float volume, float fadeTime, bool stop, bool emptyChannel) {
		float startVolume = channel.volume;
		float elapsedTime = 0.0f;
		
		while (elapsedTime < fadeTime) {
			elapsedTime    += Time.deltaTime;
			channel.volume  = Mathf.Lerp(startVolume, volume, elapsedTime / fadeTime);
			yield return null;
		}
		channel.volume = volume;
		fades.Remove(channel);
		
		if (emptyChannel) {
			EmptyChannel(channel.clip);
		} else if (stop) {
			channel.Stop();
		}
	}
	
	private void StopFade(AudioSource channel) {
		IEnumerator fade;
		if (fades.TryGetValue(channel, out fade)) {
			StopCoroutine(fade);
			fades.Remove(channel);
		}
	}
	
	// getters and setters
	
	public static MXMan Manager {
		get { return mxMan; }
	}
	
	public float DefaultVolume {
		get { return defaultVolume; }
	}
}
