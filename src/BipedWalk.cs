/*
 * StepLeft and StepRight each play their configured footstep sound at the object's current
 * position.
 */
using UnityEngine;

public class BipedWalk : MonoBehaviour
{
	public string leftStepSound;
	public string rightStepSound;
	
	public void StepLeft() 
	{
		AudioController.Play(leftStepSound, gameObject.transform.position);
	}

	public void StepRight() 
	{
		AudioController.Play(rightStepSound, gameObject.transform.position);
	}
}
