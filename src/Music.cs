using UnityEngine;

/// <summary>
/// Play music through this class by requesting the AudioObject, similar to AudioController.
/// At this time, it does not control which clips to play, as that's decided by the scenes.
/// It does ensure that the same track isn't played twice, if two scenes request it.
/// </summary>
public class Music
{
	static private AudioObject currentMusic;

	static public AudioObject Play(string audioItemName)
	{
		// The same track is not restarted. A different name replaces the reference without
		// stopping the old object here.
		if(currentMusic==null || currentMusic.audioID!=audioItemName)
		{
			currentMusic = AudioController.PlayMusic(audioItemName);
		}
		return currentMusic;
	}
}
