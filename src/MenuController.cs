using System;
using UnityEngine;

public class MenuController : GUIController
{
	public Texture backgroundTexture;
	public string titleText;

	public UIBasicButton closeButton;

	public bool rememberLastPageOnClose; // If true, return to the page you left the menu on the next time it's opened.
	public MenuPage startMenuPage; // Multi-paged menus must specify a starting page.

	[HideInInspector][NonSerialized]
	public MenuPage activeMenuPage; // Currently-displayed page for multi-paged menus. Don't initialize.
	private bool pagedMenuInitialized = false;

	public Action<MenuController> Closed;

	public override void Show(bool show)
	{
		MenuBackground.Show(show, backgroundTexture);
		
		// Having either a start page or an active page marks this as a multi-page menu.
		if(activeMenuPage || startMenuPage)
		{
			// We're a multi-page menu; Switch to the appropriate page instead of just hiding/showing.
			if(show)
			{
				// The menu object must be active before a page is switched in, or the page's
				// activation would stay hidden under an inactive parent.
				gameObject.SetActive(true);
				// Runs once, deactivating every child, so only the page chosen below is visible.
				if(!pagedMenuInitialized)
				{
					InitializePagedMenu();
				}
				// Without remembering, every open starts again at startMenuPage.
				if(rememberLastPageOnClose && activeMenuPage)
				{
					SwitchMenuPage(activeMenuPage);
				}
				else
				{
					SwitchMenuPage(startMenuPage);
				}
			}
			

			else
			{
				if(activeMenuPage != null)
				{
					activeMenuPage.Show(false);
				}

				// Paged menus never set the title here; each page sets its own in MenuPage.Show.
				base.Show(false);
			}
		}
		else
		{
			if(show)
			{
				MenuBackground.SetTitleText(titleText);
			}
			else
			{
				MenuBackground.HideTitleText();
			}
		
			base.Show(show);
		}

		if(closeButton != null)
		{
			closeButton.Show(show);
			if(show)
			{
				// Reassigned on every show, replacing any earlier handler rather than adding to
				// it.
				closeButton.Clicked = OnCloseButton;
			}
		}

		// Don't allow dragging around the hex battle area when this menu is displayed.
		CameraControl.AllowDrag = !show;
	}

	// The back button is enabled when active, disabled when not active.
	// Override for specific behavior, and callback with SetBackButtonCallback
	protected void EnableBackButton(bool enable = true)
	{
		// Registration follows the object's enabled state through OnEnable and OnDisable; each
		// push must be paired with a pop of the same delegate.
		if (enable) {
			InputManager.Instance.PushBackButtonAction(OnBackButton); 
		} else {
			InputManager.Instance.PopBackButtonAction(OnBackButton);
		}
	}

	private void OnEnable()
	{
		EnableBackButton (true);
	}

	private void OnDisable()
	{
		EnableBackButton (false);
	}

	protected virtual void OnBackButton()
	{
		// Back acts like the close button only while that button is visible and interactive, so
		// menus that hide it cannot be closed by back.
		if (closeButton != null && closeButton.gameObject.activeSelf && closeButton.InteractionEnabled())
		{
			Close ();
		}
	}
	
	private void InitializePagedMenu()
	{
		pagedMenuInitialized = true; // Set this when we switch to MenuPage objects.
		int numChildren = transform.GetChildCount();
		for(int i=0; i<numChildren; i++)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
	}

	public virtual void OnCloseButton(UIBasicButton button)
	{
		Close();
	}

	public virtual void Close()
	{
		// Skips an already-hidden menu, so Closed fires once per visible close.
		if(gameObject.activeInHierarchy)
		{
			Show(false);
			if(Closed != null)
			{
				Closed(this);
			}
		}
    }

	/// <summary>
	/// The previous page is hidden before the new one is shown, so at most one page is active.
	/// </summary>
	public virtual void SwitchMenuPage(MenuPage page) // Deactivate the current page if there is one.
	{
		if(activeMenuPage)
		{
			activeMenuPage.Show(false);
		}
	
		activeMenuPage = page;
		
		page.Show(true);
	}
}
