// Stands in for NGUI 2.x NGUITools: the helpers the game calls.
using UnityEngine;

public static class NGUITools
{
	public static string EncodeColor(Color c)
	{
		return string.Format("{0:X2}{1:X2}{2:X2}", Byte(c.r), Byte(c.g), Byte(c.b));
	}

	static int Byte(float v) { return Mathf.RoundToInt(Mathf.Clamp01(v) * 255f); }

	public static void SetActive(GameObject go, bool state) { go.SetActive(state); }

	/// <summary>
	/// A null object throws here, where NGUI's own FindInParents returns null.
	/// </summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}
}
