/*
 * Shadow settings that Shadows reads: atlas rect id, LOD, quad scale and parent flag.
 */
using UnityEngine;

public class ShadowInstance : MonoBehaviour {
	public bool m_useParentTransform;
	public int m_lod;
	public int m_id = -1;
	public float m_scale = 1.0f;
	public int m_resolution = 1;
}
