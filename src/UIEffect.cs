/*
 * Spawns m_enabledEffect once in Awake, attaches it at this object's origin, and plays it only
 * while this component is enabled. Awake runs before the first OnEnable, so the effect starts
 * immediately.
 */
using UnityEngine;

public class UIEffect : MonoBehaviour {

	public GameObject m_enabledEffect;
	ParticleSystem m_effectInstance;
	
	void OnEnable() {
		if (m_effectInstance != null) {
			m_effectInstance.Play();
		}
	}
	
	void OnDisable() {
		if (m_effectInstance != null) {
			m_effectInstance.Stop();
		}
	}
	
	void Awake() {
		if (m_enabledEffect != null) {
			if (m_effectInstance == null) {
				GameObject ef = Instantiate(m_enabledEffect) as GameObject;
				m_effectInstance = ef.GetComponent<ParticleSystem>();
				// If the prefab has no root ParticleSystem, the copy is destroyed and nothing
				// plays.
				if (m_effectInstance == null) {
					Destroy(ef);
				}
			}
			if (m_effectInstance != null) {
				m_effectInstance.transform.parent = gameObject.transform;
				m_effectInstance.transform.localPosition = Vector3.zero;
				m_effectInstance.transform.localRotation = Quaternion.identity;
				m_effectInstance.transform.localScale = Vector3.one;
				m_effectInstance.playOnAwake = false;
			}
		}
	}
}
