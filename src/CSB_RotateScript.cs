using UnityEngine;

	/// <summary>
	/// Rotate Script for models during Character selection scene
	/// </summary>
public class CSB_RotateScript : MonoBehaviour {
		
	public GameObject Rotator;
	public Vector3 axis;
	public float angle;
	
	bool rotate = true;
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{	
		// R toggles spinning; rotation runs by default.
		if (Input.GetKeyDown(KeyCode.R))
		{
			rotate = !rotate;
		}
		if(rotate){
			// angle is in degrees per second, scaled by frame time, around the Rotator's position.
			transform.RotateAround(Rotator.transform.position, axis, angle * Time.deltaTime);
		}
	}
}
