/*
 * On press, not release, logs a message and deactivates the parent GameObject.
 */
using UnityEngine;

public class ClosePopup : MonoBehaviour {

	void OnPress(bool isPressed) {
		if (isPressed) {
			D.Log("This should close the popup... need to figure out coupling");
			NGUITools.SetActive(transform.parent.gameObject, false);
		}
	}
}
