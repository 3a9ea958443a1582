/*
 * Destroys its GameObject when Model raises OnFirstFrameUserCaresAbout, unsubscribing on destroy.
 */
using UnityEngine;

public class KillMe : MonoBehaviour
{
	private void Die()
	{
		Destroy( gameObject );
	}
	
	private void Awake()
	{
		Model.OnFirstFrameUserCaresAbout += Die;
	}
	
	private void OnDestroy()
	{
		Model.OnFirstFrameUserCaresAbout -= Die;
	}
}
