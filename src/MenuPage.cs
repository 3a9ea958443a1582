using UnityEngine;

/// <summary>
/// Represents a page within a multi-page menu.
/// </summary>
public class MenuPage : MonoBehaviour
{
	public MenuController menuController;
	public string titleText; // Used to set the title text for this menu page.
	
	/// <summary>
	/// An empty title leaves the previous title showing.
	/// </summary>
	public virtual void Show(bool show)
	{
		gameObject.SetActive(show);
		if(show && !string.IsNullOrEmpty(titleText))
		{
			MenuBackground.SetTitleText(titleText);
		}
	}
}
