/*
 * Every frame, even in the editor, sets the global shader matrix CameraToWorld.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraTransform : MonoBehaviour {
	void Update() {
		Shader.SetGlobalMatrix("CameraToWorld", this.camera.cameraToWorldMatrix);
	}
}
