/*
 * Subscribes to State.OnStateSwitched while alive, keeping the new state's type name in a public
 * field, and unsubscribes on destroy.
 */
using UnityEngine;
using Assets.Scripts.States;

public class CurrentStateInspector : MonoBehaviour
{
	public IState currentState;
	public string currentStateName;

	public void Start()
	{
		State.OnStateSwitched += OnStateSwitched;
	}

	public void OnDestroy()
	{
		State.OnStateSwitched -= OnStateSwitched;
	}

	public void OnStateSwitched(IState newState)
	{
		currentStateName = newState.GetType().Name;
	}
}
