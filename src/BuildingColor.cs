using UnityEngine;

/// <summary>
/// This script globally maintains a color tint for buildings that are currently
/// being dragged.  It does so by taking whatever placeable is at the zero index
/// of the Grid objects.
/// That this methodology works is somewhat explictly evil, but it was
/// my previous instinct to do something even more explicit in setting the
/// color of each building that needed it, which is in many ways less maintainable.
/// </summary>
public class BuildingColor : MonoBehaviour
{

	private static BuildingColor ms_instance;
	public static BuildingColor Instance
	{
		get { return ms_instance; }
	}

	public Color m_color;
	
	void Awake()
	{
		ms_instance = this;
	}
	
	
	/// <summary>
	/// Runs after every Update so the tint reflects this frame's grid contents; a building tint
	/// with zero alpha falls back to m_color.
	/// </summary>
	void LateUpdate()
	{
		if (GridSpace.Instance.GridObjects != null && GridSpace.Instance.GridObjects.Count > 0)
		{
			Placeable p = GridSpace.Instance.GridObjects[0];
			if (p != null)
			{
				Shader.SetGlobalColor("_FogTintColor", p.me.EquippedProperties.FogTint);
				if (p.me.EquippedProperties.BuildingTint.a > 0)
				{
					Shader.SetGlobalColor("_MaskedTint", p.me.EquippedProperties.BuildingTint);
					// Returning here keeps the fallback below from overwriting the building's
					// tint.
					return;	
				}
			}
		}
		Shader.SetGlobalColor("_MaskedTint", m_color);
	}
}
