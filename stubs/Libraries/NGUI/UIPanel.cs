// Stands in for NGUI 2.x UIPanel, UIDraggablePanel and UIGrid: the panel keeps its clip range, the draggable panel
// moves its contents and can move them back, the grid lays its children out in cells.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange;

	public void Refresh() { }
	public void SetDirty() { }
}

public class UIDraggablePanel : MonoBehaviour
{
	Vector3 mMoved;

	public void Drag(Vector3 delta)
	{
		mMoved += delta;
		transform.localPosition += delta;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector4 cr = panel.clipRange;
			cr.x -= delta.x;
			cr.y -= delta.y;
			panel.clipRange = cr;
		}
	}

	public void ResetPosition()
	{
		Drag(-mMoved);
	}
}

public class UIGrid : MonoBehaviour
{
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;
	public bool hideInactive = true;

	public void Reposition()
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) children.Add(t);
		}
		if (sorted) children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		for (int i = 0; i < children.Count; i++)
		{
			int x = maxPerLine > 0 ? i % maxPerLine : i, y = maxPerLine > 0 ? i / maxPerLine : 0;
			children[i].localPosition = new Vector3(cellWidth * x, -cellHeight * y, children[i].localPosition.z);
		}
	}
}
