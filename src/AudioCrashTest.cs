/*
 * Debug panel with two buttons: one plays the "ambience" item, the other starts a coroutine that
 * plays every audio item in turn.
 */
using UnityEngine;
using System.Collections;

public class AudioCrashTest : MonoBehaviour
{
    /// <summary>
    /// Each item gets its own half-second: the previous audio object is stopped, one frame passes,
    /// and only then is the next item started.
    /// </summary>
    IEnumerator PlayAllAudioItems()
    {
        AudioObject lastAudioObject = null;
        
        foreach (AudioCategory cat in SingletonMonoBehaviour<AudioController>.Instance.AudioCategories)
        {
            foreach (AudioItem item in cat.AudioItems)
            {
                Warning.Log("Playing " + item.Name);
                
                if (lastAudioObject)
                {
                    lastAudioObject.Stop();
                }
                
                yield return null;
                lastAudioObject = AudioController.Play(item.Name);
                
                yield return new WaitForSeconds(0.5f);
            }
        }
    }

    private void OnGUI()
    {
        if (GUILayout.Button("Ambience", GUILayout.Width(200), GUILayout.Height(100)))
        {
            AudioController.Play("ambience");
        }
        
        
        if (GUILayout.Button("All", GUILayout.Width(200), GUILayout.Height(100)))
        {
            // Each press starts another independent sequence, with its own record of the last
            // played object.
            StartCoroutine(PlayAllAudioItems());
        }
    }
}
