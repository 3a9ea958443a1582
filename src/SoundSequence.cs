using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Apoc/Audio/Sound Sequence")]
public class SoundSequence : MonoBehaviour {
	/// <summary>
	/// Declarations.
	/// </summary>
	[System.Serializable]
	public class Sound {
		public string AudioItemName;
		public float TimeFromStart;
	}

	/// <summary>
	/// Public members.
	/// </summary>
	public List<SoundSequence.Sound> Sounds;

	/// <summary>
	/// Private members.
	/// </summary>
	private List<AudioObject> playingSounds;
	private bool retriggering = false;
	private int retriggerRun = 0;


	/// <summary>
	/// Methods.
	/// </summary>
	public SoundSequence Play() {
		return Play(AudioController.GetCurrentAudioListener().transform);
	}

	public SoundSequence Play(bool retrigger, float retriggerDelay) {
		return Play(AudioController.GetCurrentAudioListener().transform, retrigger, retriggerDelay);
	}

	public SoundSequence Play(Transform t, bool retrigger = false, float retriggerDelay = 1f) {
		if(playingSounds == null) {
			playingSounds = new List<AudioObject>();
		} else if(playingSounds.Count > 0) {
			Stop();
		}

		if(retrigger) {
			StartCoroutine(RetriggerSequence(t, retriggerDelay));
		} else {
			_Play(t);
		}
		return this;
	}

	private void _Play(Transform t) {
		foreach(SoundSequence.Sound sound in Sounds) {
			// Each sound gets its own TimeFromStart, so every cycle repeats the set with the same
			// offsets.
			playingSounds.Add(AudioController.Play(sound.AudioItemName, t, 1f, sound.TimeFromStart));
		}
	}

	/// <summary>
	/// Without immediate, only the handles are dropped, and sounds already started or scheduled
	/// play on.
	/// </summary>
	public void Stop(bool immediate = false) {
		retriggering = false;
		if(playingSounds == null) {
			return;
		}
		if(immediate) {
			foreach(AudioObject obj in playingSounds) {
				// Skips handles whose objects were already destroyed.
				if(obj) {
					obj.Stop();
				}
			}
		}
		playingSounds.Clear();
	}

	IEnumerator RetriggerSequence(Transform t, float retriggerDelay) {
		retriggering = true;
		int run = ++retriggerRun;
		// Ends once Stop clears the flag, a newer Play starts its own run, or the transform is
		// destroyed, but the flag is only checked after the current wait.
		while(retriggering && run == retriggerRun && t != null) {
			_Play(t);
			yield return new WaitForSeconds(retriggerDelay);
		}
	}
}
