/*
 * Unity component whose Awake registers the first instance as the static host for service-call
 * coroutines.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ServiceCallScriptAttacher : MonoBehaviour
{
	public static ServiceCallScriptAttacher instance;
	
	void Awake()
	{
		if(instance != null)
		{
			Error.Log("tried to call service before instance is initialized");
			return;
		}
		instance = this;
	}
}
