/*
 * Stores a shadow atlas setup as an asset: camera prefab, shader, model prefabs, and the resulting
 * texture and rectangles.
 */
using UnityEngine;

public class ShadowAtlas : ScriptableObject 
{
	public GameObject m_cameraPrefab;
	public Shader m_shadowShader;
	public GameObject[] m_modelPrefabs;
	public Texture2D m_atlas;
	public Rect[] m_rects;

	public void Generate()
	{
    }
}
