/*
 * Component that carries only a logItemName string; its Start method is empty.
 */
using UnityEngine;

public class LogDrag : MonoBehaviour 
{
	public string logItemName;
	
	void Start()
	{
	}
}
