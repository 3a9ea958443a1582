/*
 * Shows a progress value and text, and keeps the bar's child widgets layered above a depth taken
 * from the bar's position. Awake must run before Set, because it caches each child widget's
 * starting depth.
 */
using UnityEngine;

public class UI_ProgressBar: MonoBehaviour
{
	public UISlider slider;
	public UILabel label;
	
	public UIWidget[] m_sprites;
	public float[] m_depths;

	void Awake()
	{
		m_sprites = gameObject.GetComponentsInChildren<UIWidget>();
		m_depths = new float[m_sprites.Length];
		
		for(int j = 0; j < m_sprites.Length; j++)
		{
			m_depths[j] = m_sprites[j].depth;
		}
	}

	public void Set(float sliderValue, string text)
	{
		
		if (slider != null) 
		{
			slider.sliderValue = sliderValue;
		}
		
		if (label != null) 
		{
			label.text = text;
		}
		
		float baseDepth = GridSpace.Instance.GetDepth(transform.position, null);
		for(int j = 0; j < m_sprites.Length; j++)
		{
			// The cached depth is scaled down so the children keep their order within a narrow
			// band. For example, a base depth of 50 and a cached depth of 3 give 50.03.
			m_sprites[j].depth  = baseDepth + .01f * m_depths[j];
		}
	}

}
