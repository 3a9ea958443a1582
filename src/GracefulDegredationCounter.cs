using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// This class is created for the purpose of smoothly handling the server throttling what we are asking for.
/// For example, when the server cant handle how many chestUnlock requests we are sending, it will 'throttle'
/// the api at a 'url' level which will just drop some requests.  This drop happens after we get the 
/// server response of 200 'success' status.  It happens way deeper in the server.
/// 
/// It's a class that says, when this code is run X number times in the last Y seconds, then start asking
/// the client to wait between 0 and z milliseconds.  So if we're throttled then we should handle everything
/// better.  The server itself will still be throttling us, but also the client will be waiting while it does so.
/// To me this is just a sanity sleep to make sure that we don't'  freeze more then the server is already freezing us
/// for.  If we'r going to get rejected, let's try to wait a little bit longer so we can look into the cause more clearly.
/// </summary>
public class GracefulDegredationCounter {
	
	/// <summary>
	/// Timestamps of recent calls in realtimeSinceStartup seconds. Entries older than throttleTime
	/// are pruned on each call.
	/// </summary>
	List<float> realTimeSinceStartupChecked= new List<float>();
	
	public float throttleTime = 10f;
	public int startToThrottle = 20;
	public int maxThrottle = 100;
	public int minThrottleMilliseconds = 100;
	public int maxThrottleMilliseconds = 5000;

	/// <summary>
	/// We add to our list how many times we're getting called, then remove ones
	/// that are outside our monitor window.  Remaining count is how often we should be throttled
	/// 
	/// 
	/// This returns how many milliseconds to throttle you between start and end range
	/// </summary>
	/// <returns>The milliseconds to throttle.</returns>
	public int millisecondsToThrottle()
	{
		float now = Time.realtimeSinceStartup;
		realTimeSinceStartupChecked.Add( Time.realtimeSinceStartup );
		
		realTimeSinceStartupChecked.RemoveAll(toRemove => 
		                                      {
			if( toRemove < now -  throttleTime)
			{
				return true;
			}
			return false;
		});
		
		
		// The count includes this call.
		int numTimesCalled = realTimeSinceStartupChecked.Count;
		
		if( numTimesCalled < startToThrottle)
		{
			return 0; //haven't hit the start value
		}
		
		// The lerp ratio is count divided by maxThrottle, not the span from startToThrottle, and
		// Lerp clamps it at 1. With the defaults, 20 calls within 10 seconds gives 0.2, which is
		// 100 + 0.2 × 4900 = 1080 ms. 100 or more calls gives 5000 ms.
		float partialLerp = (float)numTimesCalled/(float)maxThrottle;
		float milliToWait = Mathf.Lerp( minThrottleMilliseconds, maxThrottleMilliseconds, partialLerp);
		int toReturn = Mathf.RoundToInt( milliToWait );
		
		Spam.Log("partial float:" + partialLerp + " num times called:" + numTimesCalled + " and time to sleep: " + toReturn );
		return toReturn;
	}
}
