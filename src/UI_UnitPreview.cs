/*
 * Shows a unit's icon and name, replacing any icon created by an earlier Init.
 */
using UnityEngine;

public class UI_UnitPreview : MonoBehaviour
{
	public GameObject iconParent;
	public UILabel nameLabel;

	private GameObject art = null;
	
	public void Init(ItemStaticProperties props)
	{
		if(art != null)
		{
			// The previous icon is destroyed so that repeated Init calls do not pile up icons
			// under iconParent.
			Object.Destroy(art);
		}

		art = props.Shoppable.LoadIcon(iconParent);
		nameLabel.text = props.itemId.Name;
	}
}
