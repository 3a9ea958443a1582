/*
 * Base for screen controllers, whose Show activates or deactivates the controller's GameObject
 * unless a subclass overrides it.
 */
using UnityEngine;

public abstract class GUIController : MonoBehaviour {
	public virtual void Show(bool show) {
		gameObject.SetActive(show);
	}
}
