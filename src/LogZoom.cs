/*
 * Tracks whether a pinch zoom is in progress. Each pinch move records the time, and the first move
 * starts a coroutine that ends the zoom once 100 ms pass without another pinch.
 */
using System;
using UnityEngine;
using System.Collections;

public class LogZoom : MonoBehaviour
{
	public string logItemName;

	public TimeSpan minimumTimeBetweenPresses = new TimeSpan(0, 0, 0, 0, 100);

	public DateTime lastTimePinched;

	bool isZooming = false;

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
		// Clearing the flag lets the next pinch start a fresh end-of-zoom check.
		isZooming = false;
	}

	void FingerGestures_OnPinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta)
	{
		if (!isZooming)
		{
			isZooming = true;
			StartCoroutine (checkForEndOfZoom());
		}

		lastTimePinched = DateTime.Now;
		
	}

	IEnumerator checkForEndOfZoom()
	{
		while (isZooming)
		{
			yield return null;
			// Checked one frame after each yield. Example: if the last pinch was at 0 ms, zooming
			// ends on the first frame past 100 ms.
			if (DateTime.Now.Subtract (lastTimePinched) > minimumTimeBetweenPresses)
			{
				isZooming = false;
				D.Log("Stopped zooming");
			}
		}
	}
}
