/*
 * Picks one of three serialized scale-and-offset presets by matching the screen aspect ratio when
 * the component starts. It then applies that preset to the transform, relative to the transform's
 * starting scale and position. If the screen matches none of the three ratios, the transform is
 * left as it is.
 */
using System;
using UnityEngine;

[AddComponentMenu("Torrelix/UI/Scale Helper")]
public class UI_ScaleHelper : MonoBehaviour
{
	public const float ASPECT_3X2 = 1.5f; 		// iPhone 3G
	public const float ASPECT_16X9 = 1.7777778f; // iPhone 5
	public const float ASPECT_4X3 = 1.3333334f; 	// iPad
	
	[Serializable]
	public class ScaleData
	{
		public float scale = 1f;
		public Vector2 offset = Vector2.zero;
	}
	
	public UI_ScaleHelper.ScaleData iPadScale = new UI_ScaleHelper.ScaleData();
	public UI_ScaleHelper.ScaleData iPhone5Scale = new UI_ScaleHelper.ScaleData();
	public UI_ScaleHelper.ScaleData iPhoneScale = new UI_ScaleHelper.ScaleData();
	
	private Vector3 originalScale;
	private Vector3 originalPosition;
	/// <summary>
	/// Adjust always works from the first captured scale and position rather than the current ones,
	/// so applying a preset again does not compound it.
	/// </summary>
	private bool initialized = false;
	
	void Start ()
	{
		if(initialized == false)
		{
			initialized = true;
			originalScale = transform.localScale;
			originalPosition = transform.localPosition;
		}
		
		// For example, 1920/1080 gives about 1.7778, which matches ASPECT_16X9, so iPhone5Scale is
		// applied. 1280/800 gives 1.6, which is within 0.01 of no preset, so nothing changes.
		float currentAspectRatio = (float)Screen.width / (float)Screen.height;
		TestAdjust(currentAspectRatio);
	}
	
	private void TestAdjust(float aspectRatio)
	{
		if(CloseEnough(aspectRatio, UI_ScaleHelper.ASPECT_3X2))
		{
			Adjust(iPhoneScale);
		}
		else if(CloseEnough(aspectRatio, UI_ScaleHelper.ASPECT_16X9))
		{
			Adjust(iPhone5Scale);
		}
		else if(CloseEnough(aspectRatio, UI_ScaleHelper.ASPECT_4X3))
		{
			Adjust(iPadScale);
		}
	}
	
	public static bool CloseEnough(float a, float b)
	{
		// The comparison uses a fixed absolute tolerance of 0.01, and the checks in TestAdjust run
		// in order, so the first match wins.
		return Mathf.Abs(a -b) < .01;
	}
	
	private void Adjust(UI_ScaleHelper.ScaleData scaleData)
	{
		transform.localScale = new Vector3(originalScale.x * scaleData.scale,
		                                   originalScale.y * scaleData.scale, 
		                                   originalScale.z * scaleData.scale);
		
		// The offset only shifts x and y. The original z position is kept.
		transform.localPosition = new Vector3(originalPosition.x + scaleData.offset.x,
		                                      originalPosition.y + scaleData.offset.y, 
		                                      originalPosition.z);
	}
}
