/*
 * Shows a blurred background while any caller holds it open. Show counts open requests and enables
 * the single instance while the count is above zero. While enabled, the component's own camera is
 * switched off and staticCam on. OnRenderImage blurs the frame into a small texture and publishes
 * it as the global shader texture _BackgroundView. OnEnable allocates the materials and textures,
 * and OnDisable destroys them and restores the cameras.
 */
using UnityEngine;

public class BlurAndPause : MonoBehaviour
{
	public Shader shader;
	public Shader shaderOverlay;
	public Texture textureOverlay;
	public Camera staticCam;

	/// <summary>
	/// Shared across instances; each Show(true) needs a matching Show(false).
	/// </summary>
	private static	int 	refrenceCountOfShowHides = 0;
	private 		Material 		    	mat;
	private 		Material	    	 	matO;
	private 		RenderTexture			tex;
	private 		RenderTexture			tex1;
	private 		Texture2D		    	backtex;
	
	static BlurAndPause instance = null;
	public static void Show(bool show,Texture texture = null)
	{
		if(show)
			refrenceCountOfShowHides++;
		else
			refrenceCountOfShowHides--;
		
		// Extra hides are clamped to zero with a warning rather than letting the count go
		// negative.
		if(refrenceCountOfShowHides < 0){
			Warning.Log("blurpause management is out of sync");
			refrenceCountOfShowHides = 0;
		}
		
		bool b = refrenceCountOfShowHides > 0;
		
		if(b){
			// A later show without a texture keeps the current overlay; the overlay is cleared
			// only when the count reaches zero.
			if(instance.textureOverlay == null || texture != null){
				instance.textureOverlay = texture;
			}
			instance.enabled = b;	
		}else{
			instance.textureOverlay=null;
			instance.enabled = b;
		}
	}

	void Awake()
	{
		instance = this;
	}
	
	void OnEnable()
	{
		// Render targets are square, with a power-of-two side near a quarter of the screen height:
		// a 1080-pixel-high screen gives 270, which rounds to 256.
		int rtSize = Mathf.ClosestPowerOfTwo( Screen.height /4 );
		mat = new Material( shader );
		matO = new Material( shaderOverlay );
		tex = new RenderTexture( rtSize, rtSize, 0 , RenderTextureFormat.ARGB32 );
		tex1 = new RenderTexture( rtSize, rtSize, 0 , RenderTextureFormat.ARGB32 );
		backtex = new Texture2D( rtSize, rtSize, TextureFormat.RGB24, false );
	}
	
	void OnDisable()
	{
		camera.enabled=true;
		if(staticCam!=null){
			staticCam.enabled=false;
		}
		
		Destroy( tex );
		Destroy( tex1 );
		Destroy( mat );
		Destroy( matO );
		Destroy( backtex );
	}
	
	void Update(){
		camera.enabled=false;
		staticCam.enabled=true;
	}
	
	// Called by the camera to apply the image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			RenderTexture tempo = RenderTexture.GetTemporary(tex.width, tex.height);
			// Shrink the image
			Graphics.Blit(source, tex, mat);
			// Three passes through mat alternate between tex and a temporary target, each applying
			// the shader again, and the result ends in tex.
			Graphics.Blit(tex, tempo, mat);
			Graphics.Blit(tempo, tex, mat);
			RenderTexture.ReleaseTemporary(tempo);
			
			// Grab it as a texture
			backtex.ReadPixels( new Rect(0, 0, tex.width, tex.height), 0, 0);
			backtex.Apply(false,true);
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			// Shrink the image
			Graphics.Blit(source, tex, mat);
			backtex.ReadPixels( new Rect(0, 0, 1, 1), 0, 0);
			
			Graphics.Blit(tex, tex1, mat);
			backtex.ReadPixels( new Rect(0, 0, 1, 1), 0, 0);
			
			Graphics.Blit(tex1, tex, mat);
			// Grab it as a texture
			backtex.ReadPixels( new Rect(0, 0, tex.width, tex.height), 0, 0);
			backtex.Apply(false,true);
		}
		else
		{
			RenderTexture tempo = RenderTexture.GetTemporary(tex.width, tex.height);
			// Shrink the image
			Graphics.Blit(source, tex, mat);
			Graphics.Blit(tex, tempo, mat);
			Graphics.Blit(tempo, tex, mat);
			RenderTexture.ReleaseTemporary(tempo);
			
			// Grab it as a texture
			backtex.ReadPixels( new Rect(0, 0, tex.width, tex.height), 0, 0);
			backtex.Apply(false,true);
		}
		

		// Send it back
		Shader.SetGlobalTexture ("_BackgroundView", backtex);
		// The frame itself passes through unchanged; only the global texture carries the blur.
		Graphics.Blit(source,destination);
	}
}
