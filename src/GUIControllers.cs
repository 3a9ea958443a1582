/*
 * Keeps one scene-wide registry that creates GUI panels from prefabs on first request and caches
 * them by type name. Awake makes the first instance the singleton and destroys any later
 * duplicate. The static methods go through that instance, so they rely on Awake having run.
 * GetController returns the cached panel or instantiates the first prefab carrying the requested
 * component; ClearController destroys that copy and forgets it.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIControllers : MonoBehaviour
{
	private static GUIControllers _instance;

	public GameObject mainPanel;
	public List<GameObject> controllerPrefabList;
	private Dictionary<string, GUIController> controllerDict;
	
	private void Awake()
	{
		if(_instance != null)
		{
			Error.Log("There should only be one instance of GUIControllers. Removing this duplicate.");
			Destroy(gameObject);
			return;
		}

		_instance = this;

		controllerDict = new Dictionary<string, GUIController>();
	}

	public static void ClearController<T>()
		where T : GUIController
	{
		string type = typeof(T).Name;
		if (!_instance.controllerDict.ContainsKey(type))
		{
			return;
		}

		var controller = GetController<T>();
		if (controller != null && controller.gameObject != null)
		{
			Destroy(controller.gameObject);
		}

		// Dropping the entry makes the next GetController instantiate a fresh copy.
		_instance.controllerDict.Remove(type);
	}

	public static T GetController<T>() where T : GUIController
	{
		return _instance._GetController<T>();
	}
	
	private T _GetController<T>() where T : GUIController
	{
		string type = typeof(T).Name;
		GUIController controller;
		if(controllerDict.TryGetValue(type, out controller))
		{
			return (T)controller;
		}
		
		foreach(var obj in controllerPrefabList)
		{
			if(obj == null)
			{
				Error.Log("Null prefab in GUI controller list, wtf?");	
				continue;
			}
			
			T script = obj.GetComponent<T>();
			if(script != null)
			{
				GameObject go = Instantiate(obj) as GameObject;
				// The copy is created inactive and placed under mainPanel.
				go.SetActive(false);
				go.transform.parent = mainPanel.transform;
				// Setting parent keeps the world position, so the prefab's local transform is
				// copied back to keep its placement relative to mainPanel.
				go.transform.localPosition = obj.transform.localPosition;
				go.transform.localScale = obj.transform.localScale;
				go.transform.localRotation = obj.transform.localRotation;

				T panel = go.GetComponent<T>();
				if(panel != null)
				{
					controllerDict[type] = panel;
					return panel;
				}
			}
		}
		
		Warning.Log("No controller of type " + type + " found.");
		// Returns null when no prefab matches; nothing is cached, so each later call searches the
		// list again.
		return default(T);
	}
}
