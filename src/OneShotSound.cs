/*
 * Play plays the named sound once at the object's current position.
 */
using UnityEngine;
 
public class OneShotSound : MonoBehaviour 
{
    public string sound = string.Empty;
    public void Play()
    {
        AudioController.Play(sound, this.transform.position);
    }
} 
