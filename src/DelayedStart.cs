using System.Collections;
using UnityEngine;

//useful when script calls are broken in a scene that must be used for both a game and an animation
//scene like fade in... ugh
public class DelayedStart : MonoBehaviour
{
	public int numFrames = 0;
    public float numSeconds = 0;
	public MonoBehaviour toStart;

	/// <summary>
	/// Enables toStart after waiting numFrames frames and then numSeconds seconds. toStart should
	/// start out disabled.
	/// </summary>
	void Start()
	{
		StartCoroutine(delay());
	}

	IEnumerator delay()
	{
		while (numFrames > 0)
		{
			numFrames--;
			yield return null;
		}
		if(numSeconds != 0)
		    yield return new WaitForSeconds(numSeconds);

		toStart.enabled = true;
	}
}
