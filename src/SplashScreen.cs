using UnityEngine;

public class SplashScreen : MonoBehaviour {
	private bool m_fadingOut = false;
	public float m_fadeSpeed = 0.2f;

	void StartFade() {
		m_fadingOut = true;
	}
	
	// Use this for initialization
	void Start () {
		// The fade starts only once that event fires.
		Model.OnFirstFrameUserCaresAbout += StartFade;
	}
	
	// Update is called once per frame
	void Update () {
		if (m_fadingOut) {
			Color c = guiTexture.color;
			// At the default 0.2 per second, a fully opaque splash fades out in 5 seconds.
			c.a -= m_fadeSpeed * Time.deltaTime;
			guiTexture.color = c;
			if (c.a <= 0f) {
				Destroy(gameObject);
			}
		}
	}
}
