/*
 * Switches every child MeshRenderer between its original shared material and a copy that uses
 * m_shader. Generate builds the copies lazily on the first materials or UseShader call, and
 * OnDestroy frees them.
 */
using UnityEngine;

public class ShaderSwitch : MonoBehaviour 
{
	public Shader m_shader;

	MeshRenderer[] m_renders;
	/// <summary>
	/// Parallel arrays indexed like m_renders.
	/// </summary>
	Material[] m_primaryMat, m_secondaryMat;

	/// <summary>
	/// Returns the shader copies, or null when no child renderers were found.
	/// </summary>
	public Material[] materials 
	{
		get
		{
			Generate();
			return m_secondaryMat;
		}
	}

	public void UseShader( bool s )
	{
		Generate();
		for( int i = 0; i < m_renders.Length; ++i )
		{
			m_renders[i].sharedMaterial = s ? m_secondaryMat[i] : m_primaryMat[i];
		}
	}

	void Generate()
	{
		// A non-null m_secondaryMat marks the work done, so renderers added later are not picked
		// up.
		if( m_secondaryMat != null )
			return;
		m_renders = gameObject.GetComponentsInChildren<MeshRenderer>();
		// The arrays stay null, so later calls retry the search.
		if( m_renders == null || m_renders.Length == 0 )
			return;
		m_primaryMat = new Material[m_renders.Length];
		m_secondaryMat = new Material[m_renders.Length];
		for( int i = 0; i < m_renders.Length; ++i )
		{
			m_primaryMat[i] = m_renders[i].sharedMaterial;
			m_secondaryMat[i] = new Material(m_primaryMat[i]) { shader = m_shader };
			// DontSave keeps the copies out of saved scenes and out of automatic cleanup, hence
			// OnDestroy.
			m_secondaryMat[i].hideFlags = HideFlags.DontSave;
		}
	}

	void OnDestroy()
	{
		if( m_secondaryMat != null )
		{
			// Only the copies made here are destroyed; the original materials are left alone.
			for( int i = 0; i < m_renders.Length; ++i )
			{
				if( m_secondaryMat[i] != null )
					GameObject.Destroy( m_secondaryMat[i] );
			}
		}
	}
}
