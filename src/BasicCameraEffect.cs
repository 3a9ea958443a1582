/*
 * Passes each rendered frame through a material made from the given shader with spread set to 50.
 * The material is created on enable and destroyed on disable, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BasicCameraEffect : MonoBehaviour
{	
	public Shader shader;
	Material mat;

	void OnEnable()
	{
		mat = new Material(shader);
	}

	void OnDisable()
	{
		GameObject.DestroyImmediate( mat );
	}

	void OnRenderImage( RenderTexture source, RenderTexture destination )
	{
		mat.SetFloat( "_spread", 50);
		Graphics.Blit( source, destination, mat );
	}
}
