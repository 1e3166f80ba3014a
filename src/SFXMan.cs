using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Persistent sound-effect manager. Props register their AudioSources as channels while they
/// exist, so all sound effects can be paused and resumed together.
/// </summary>
public class SFXMan : MonoBehaviour {
	private          static   SFXMan  sfxMan;
	
	private          List<AudioSource> channels       = new List<AudioSource>();
	private          List<AudioSource> pausedChannels = new List<AudioSource>();
	private          bool              isPaused       = false;
	
	private void Awake() {
		sfxMan = this;
		DontDestroyOnLoad(gameObject);
	}
	
	public void RegisterChannel(AudioSource channel) {
		if (!channels.Contains(channel)) {
			channels.Add(channel);
		}
	}
	
	public void RemoveChannel(AudioSource channel) {
		channels.Remove(channel);
		pausedChannels.Remove(channel);
	}
	
	/// <summary>
	/// Pauses the channels that are playing; Resume plays on only those.
	/// </summary>
	public void Pause() {
		isPaused = true;
		for (int i = 0; i < channels.Count; i++) {
			if (channels[i].isPlaying) {
				channels[i].Pause();
				pausedChannels.Add(channels[i]);
			}
		}
	}
	
	public void Resume() {
		isPaused = false;
		for (int i = 0; i < pausedChannels.Count; i++) {
			pausedChannels[i].UnPause();
		}
		pausedChannels.Clear();
	}
	
	// getters and setters
	
	public static SFXMan Manager {
		get { return sfxMan; }
	}
	
	public bool IsPaused {
		get { return isPaused; }
	}
}
