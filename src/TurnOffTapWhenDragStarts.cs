/*
 * Declares enable, disable and drag begin/end handlers, all with empty bodies.
 */
using UnityEngine;

public class TurnOffTapWhenDragStarts : MonoBehaviour {

	public void OnEnable()
	{
	}
	
	public void OnDisable()
	{
	}

	private void HandleFingerGesturesOnDragEnd(Vector2 fingerPos)
	{
	}
	
	private void HandleFingerGesturesOnDragBegin(Vector2 fingerPos, Vector2 startPos)
	{
	}
}
