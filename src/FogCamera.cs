/*
 * Keeps a 512x512 render texture as this camera's target, seeded from m_fogTexture and exposed to
 * shaders as _FogOfWar. Each frame it publishes the camera's view matrix and orthographic size,
 * and it draws or hides a red circle through the LineRenderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FogCamera : MonoBehaviour {
	public Texture2D m_fogTexture;

	RenderTexture m_AndroidRenderTexture = null;

	void OnEnable() {
		Reset();
	}

	LineRenderer m_line;

	void Awake() {
		m_line = gameObject.GetComponent<LineRenderer>();
	}

	void Update() {
		Shader.SetGlobalMatrix("_FogMatrix", camera.worldToCameraMatrix);
		Shader.SetGlobalFloat("_FogSize", camera.orthographicSize);

		if (!camera.targetTexture.IsCreated()) {
			Reset();
		}
	}

	public void Reset() {
		// save state
		RenderBuffer colBuf = Graphics.activeColorBuffer;
		RenderBuffer depBuf = Graphics.activeDepthBuffer;

		m_AndroidRenderTexture = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32);
		camera.targetTexture = m_AndroidRenderTexture;
		Graphics.Blit(m_fogTexture, camera.targetTexture);
		// Blit changes the active render target, so the buffers saved above are put back.
		Graphics.SetRenderTarget(colBuf, depBuf);

		// The orthographic size is five times the world Y scale; for example, scale 2 gives 10.
		camera.orthographicSize = transform.lossyScale.y * 5f;
		Shader.SetGlobalTexture("_FogOfWar", camera.targetTexture);
	}

	public void ShowRadius() {
		ShowRadius(Vector3.zero, camera.orthographicSize, 4);
	}

	public void ShowRadius(Vector3 pos, float radius, float width) {
		Util.CreateCircle(m_line, radius, width, Color.red, pos);
		m_line.enabled = true;
	}

	public void HideRadius() {
		m_line.enabled = false;
	}
}
