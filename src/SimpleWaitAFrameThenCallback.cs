using UnityEngine;
using System.Collections;

/// <summary>
/// Simple wait a frame then call delegate.
/// Singleton
/// Calls back on waiting done.
/// </summary>
public class SimpleWaitAFrameThenCallback : MonoBehaviour {
	/// <summary>
	/// Holds the single instance, created on first access if none exists in the scene.
	/// </summary>
	static SimpleWaitAFrameThenCallback _instance;
	
	/// <summary>
	/// Gets the instance.  We'll make a gameobject if it doesn't exist
	/// </summary>
	/// <value>SimpleWaitAFrameThenCallback.</value>
	public static SimpleWaitAFrameThenCallback instance{
		get{
			if( _instance == null){
				_instance = new GameObject("Simple wait a frame and callback").AddComponent<SimpleWaitAFrameThenCallback>();		
			}
			return _instance;
		}
	}
	
	public void Awake(){
		// A second copy destroys itself so only one host runs the coroutines.
		if(_instance != null){
				Destroy(gameObject);
			}else {
				_instance = this;
			}
	}
	
	/// <summary>
	/// Waitis a for frame then callback
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void waitAFrameThenCallback(System.Action callback){ 
		StartCoroutine(waitAFrameThenCallback_internal(callback));
	}
	
    public void waitAFrameThenCallback2(System.Action callback)
    {
        StartCoroutine(waitAFrameThenCallback_internal(callback));
    }

    public IEnumerator waitAFrameThenCallback_internal(System.Action callback)
    {
        // Waits one frame so the callback runs after the current frame's updates.
        yield return null;
        callback();
    }

	public void waitAFrameThenCallback(System.Action<bool> callback){
		StartCoroutine(waitAFrameThenCallback_internal(callback));
	}
	
	public IEnumerator waitAFrameThenCallback_internal(System.Action<bool> callback){
		yield return null;
		// Development tag that adds a two-second delay to simulate slow loading.
		if(DevelopmentSettings.isTagActive("SlowLoadStates")){
			yield return new WaitForSeconds(2f);
		}
		callback(true);
	}
	
	public void waitSomeTimeThenCallback(System.Action callback, float time = 1){
		StartCoroutine(waitSomeTimeThenCallback_internal(callback, time));
	}
	
	private IEnumerator waitSomeTimeThenCallback_internal(System.Action callback, float time){
		// WaitForSeconds uses scaled time, so a time scale of 0 delays the callback indefinitely.
		yield return new WaitForSeconds(time);
		callback();
	}
	
}
