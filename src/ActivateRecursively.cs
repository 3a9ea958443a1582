using UnityEngine;

// This is a UNITY-DEPENDENT script
//
// Adds a check box to GameObjects in the editor
// When checked, activates all children
// When unchecked, deactivates all children

[ExecuteInEditMode]
public class ActivateRecursively : MonoBehaviour {
	
	public bool activate;
	
	private bool isActive;
	
	// Use this for initialization
	void Start () {
		// Both flags start equal to the object's own state, so Update does nothing until the check
		// box is toggled.
		activate = gameObject.activeSelf;
		isActive = gameObject.activeSelf;
	}

	void Update ()
	{
		// Only acts on a change, so children toggled by hand stay as they are while the box is
		// left alone.
		if ( activate != isActive )
		{
			Warning.Log(string.Format( "{0} {1}", activate ? "activating" : "deactivating",
			            name ));
			SetActiveRecursively(gameObject, activate);
			isActive = activate;
		}
	}
	
	/// <summary>
	/// Sets each descendant, depth first. The object holding this script is left active so that
	/// Update keeps running.
	/// </summary>
	private void SetActiveRecursively(GameObject obj, bool active) {
		if (obj != gameObject) obj.SetActive(active);
		int numChildren = obj.transform.GetChildCount();
		for (int i=0; i<numChildren; ++i) {
			SetActiveRecursively(obj.transform.GetChild(i).gameObject, active);
		}
	}
}
