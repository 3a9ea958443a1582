/*
 * Delays Time.timeScale changes until the end of the current frame. The coroutine runs on a
 * component that is attached to a GameObject created on first use. SetNewTimeScale records the
 * value as pending and starts the worker. GetPendingTimeScale returns the pending value until the
 * worker applies it, and the live time scale after that.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TimeScaleChanger : MonoBehaviour {

	static GameObject playerObject = null;
	static TimeScaleChanger instance;

	bool timeScaleIsPending;
	float pendingTimeScale;

	static TimeScaleChanger GetInstance()
	{
		if (instance == null)
		{
			if (playerObject != null)
			{
				// The mismatch is logged, and a fresh object and component are still created.
				Error.Log("ReplayPlayer Error: Game object exists, but instance does not!");
			}
			playerObject = new GameObject ();
			instance = playerObject.AddComponent<TimeScaleChanger> ();
		}
		return instance;
	}

	public static float GetPendingTimeScale()
	{
		if (GetInstance ().timeScaleIsPending) {
			return GetInstance ().pendingTimeScale;
		} else {
			return Time.timeScale;
		}
	}

	public static void SetNewTimeScale(float newTimeScale)
	{
		GetInstance ().timeScaleIsPending = true;
		GetInstance ().pendingTimeScale = newTimeScale;
		GetInstance().StartCoroutine (GetInstance().SetNewTimeScale_worker());
	}

	/// <summary>
	/// Several calls in one frame each start a worker. All of them apply the latest pending value,
	/// because the field is read after the wait.
	/// </summary>
	IEnumerator SetNewTimeScale_worker()
	{
		yield return new WaitForEndOfFrame ();
		Time.timeScale = pendingTimeScale;
		timeScaleIsPending = false;
		
	}
	
}
