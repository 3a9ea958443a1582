/*
 * Drives the HUD for placing a base expansion. It shows the resource bar and slides the cancel,
 * expansion and accept buttons in and out. It also fills the next expansion's cost labels and
 * previews that cost on the resource bar. Widgets that slide out are deactivated by
 * OnWidgetTransitionOut when their animation ends.
 */
using UnityEngine;

public class BaseExpansionUIController : GUIController 
{
	public GameObject acceptButtonParent;
	public UIBasicButton acceptButton;
	public GameObject cancelButtonParent;
	public UIBasicButton cancelButton;
	public GameObject expansionButtonParent;
	public UIBasicButton expansionButton;
	public UILabel scrapCostLabel;
	public UILabel oilCostLabel;
	public Color disabledColor = Color.grey;
	public Color lockedColor  = Color.red;

	ResourceHUDController resourceHUDController;

	public override void Show(bool show)
	{
	
		// The controller is fetched on every call, so SetExpansionCostDelta relies on Show having
		// run at least once.
		resourceHUDController = GUIControllers.GetController<ResourceHUDController>();
		resourceHUDController.Show(show);
		
		if(show)
		{
			base.Show(true);
			
			// The accept button starts hidden; ShowAcceptButton slides it in later.
			acceptButtonParent.SetActive(false);
			
			EffectsUIController.Animate(cancelButtonParent, EffectsUIController.EffectType.SlideInFromRight, 0.5f);
			EffectsUIController.SlideInFrom(expansionButtonParent, 0.3f, new Vector3(-200f, 0f, 0f));
		}
		else
		{
			EffectsUIController.Animate(cancelButtonParent, EffectsUIController.EffectType.SlideOutToRight, 0.5f, OnWidgetTransitionOut);
			
			EffectsUIController.SlideOutTo(expansionButtonParent, 0.3f, new Vector3(-200f, 0f, 0f), OnWidgetTransitionOut);
			
			// Clears any cost preview left on the bar by SetExpansionCostDelta.
			resourceHUDController.SetResourceOffsets(0, 0, 0, 0);
			
			ShowAcceptButton(show);
		}
	}
	
	void OnWidgetTransitionOut(GameObject obj)
	{
		obj.SetActive(false);
	}
	
	public void SetNextExpansionCost(int scrapCost, int oilCost, bool canAffordScrap, bool canAffordOil)
	{
		scrapCostLabel.text = scrapCost.ToString();
		oilCostLabel.text = oilCost.ToString();
		
		scrapCostLabel.color = canAffordScrap ? Color.white : disabledColor;
		oilCostLabel.color = canAffordOil ? Color.white : disabledColor;
	}
	
	public void SetExpansionCostDelta(int scrapDelta, int oilDelta)
	{
		// The bar starts at oil, then scrap
		resourceHUDController.SetResourceOffsets(0, -oilDelta, -scrapDelta, 0);
	}
	
	public void ShowAcceptButton(bool show)
	{
		// The activeSelf checks stop repeated calls from restarting the slide; on hide the object
		// stays active until OnWidgetTransitionOut runs.
		if(show && !acceptButtonParent.activeSelf)
		{
			acceptButtonParent.SetActive(true);
			EffectsUIController.Animate(acceptButtonParent, EffectsUIController.EffectType.SlideInFromRight, 0.2f); 
		}
		else if(!show && acceptButtonParent.activeSelf)
		{
			EffectsUIController.Animate(acceptButtonParent, EffectsUIController.EffectType.SlideOutToRight, 0.2f, OnWidgetTransitionOut); 
		}
	}
	
	public void ToggleExpansionButton(bool enable, bool locked)
	{
		// Locked takes precedence over enable: a locked button is tinted grey on the white sprite
		// whatever enable says.
		if(locked)
		{
			if(expansionButton.backgroundSprite)
			{
				expansionButton.backgroundSprite.spriteName = "btn_circle_white";
			}
			expansionButton.Tint(Color.grey);
		}
		else
		{
			expansionButton.ResetColors();
			if(expansionButton.backgroundSprite)
			{
				expansionButton.backgroundSprite.spriteName = enable ? "btn_circle_hilite" : "btn_circle";
			}
		}
	}
}
