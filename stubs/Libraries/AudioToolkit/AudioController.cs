// Stands in for the Audio Toolkit (AudioController, AudioObject, AudioCategory, AudioItem, SingletonMonoBehaviour).
// It plays nothing: a play makes an AudioObject on a new GameObject that counts as playing until it is stopped,
// and category volumes are kept so they can be read back.
using System.Collections.Generic;
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	static T s_instance;

	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = (T)Object.FindObjectOfType(typeof(T));
				if (s_instance == null) s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return s_instance;
		}
	}
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
	public AudioCategory[] AudioCategories = new AudioCategory[0];
	public bool DisableAudio;
	public float Volume = 1f;
	readonly Dictionary<string, float> categoryVolumes = new Dictionary<string, float>();
	static AudioObject s_music;

	public static AudioObject Play(string audioID)
	{
		return Play(audioID, null, 1f, 0f);
	}

	public static AudioObject Play(string audioID, Vector3 worldPosition)
	{
		AudioObject obj = Play(audioID, null, 1f, 0f);
		obj.transform.position = worldPosition;
		return obj;
	}

	public static AudioObject Play(string audioID, Transform parentObj)
	{
		return Play(audioID, parentObj, 1f, 0f);
	}

	/// <summary>
	/// Volume and delay are ignored here and the object counts as playing at once, whereas Audio
	/// Toolkit applies the volume and waits out the delay.
	/// </summary>
	public static AudioObject Play(string audioID, Transform parentObj, float volume, float delay)
	{
		AudioObject obj = new GameObject("AudioObject " + audioID).AddComponent<AudioObject>();
		obj.audioID = audioID;
		if (parentObj != null)
		{
			obj.transform.parent = parentObj;
			obj.transform.localPosition = Vector3.zero;
		}
		return obj;
	}

	public static AudioObject PlayMusic(string audioID)
	{
		if (s_music != null) s_music.Stop();
		return s_music = Play(audioID);
	}

	public static void Stop(string audioID)
	{
		foreach (AudioObject obj in Object.FindObjectsOfType(typeof(AudioObject)))
			if (obj.audioID == audioID) obj.Stop();
	}

	public static AudioListener GetCurrentAudioListener()
	{
		return (AudioListener)Object.FindObjectOfType(typeof(AudioListener));
	}

	public static float GetCategoryVolume(string name)
	{
		float volume;
		return Instance.categoryVolumes.TryGetValue(name, out volume) ? volume : 1f;
	}

	public static void SetCategoryVolume(string name, float volume)
	{
		Instance.categoryVolumes[name] = volume;
	}
}

public class AudioObject : MonoBehaviour
{
	bool playing = true;

	public string audioID { get; internal set; }

	public bool IsPlaying() { return playing; }

	public void Stop()
	{
		if (!playing) return;
		playing = false;
		Destroy(gameObject);
	}

	/// <summary>
	/// The fade length is ignored here and the object is destroyed at once, whereas Audio Toolkit
	/// fades it out over fadeOutLength seconds.
	/// </summary>
	public void Stop(float fadeOutLength) { Stop(); }
}

[System.Serializable]
public class AudioCategory
{
	public string Name;
	public AudioItem[] AudioItems = new AudioItem[0];
}

[System.Serializable]
public class AudioItem
{
	public string Name;
}
