// Stands in for NGUI 2.x (the game's modified copy) widgets: UIWidget, UISprite, UIFilledSprite, UILabel and UIAtlas.
// They draw nothing and keep what is set on them.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public Color origColor;
	public float depth;
	UIPanel mPanel;

	public float alpha { get { return color.a; } set { color.a = value; } }

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
			{
				mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
				if (mPanel == null)
				{
					Transform root = transform;
					while (root.parent != null) root = root.parent;
					mPanel = root.gameObject.AddComponent<UIPanel>();
				}
			}
			return mPanel;
		}
	}

	public virtual Texture mainTexture { get { return null; } }
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName = "";
	public Rect outerUV = new Rect(0f, 0f, 1f, 1f);

	public override Texture mainTexture
	{
		get { return atlas != null && atlas.spriteMaterial != null ? atlas.spriteMaterial.mainTexture : null; }
	}

	/// <summary>
	/// Only the scale is set, to the outerUV part of the texture in pixels (0.25 of a 512-wide
	/// texture gives 128); NGUI's sprite also snaps the position to whole pixels.
	/// </summary>
	public void MakePixelPerfect()
	{
		Texture tex = mainTexture;
		if (tex != null)
			transform.localScale = new Vector3(Mathf.RoundToInt(Mathf.Abs(outerUV.width * tex.width)), Mathf.RoundToInt(Mathf.Abs(outerUV.height * tex.height)), 1f);
	}
}

public class UIFilledSprite : UISprite
{
	[SerializeField] float mFillAmount = 1f;
	public bool invert;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
}
