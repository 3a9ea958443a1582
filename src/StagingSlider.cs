/*
 * Drives one unit-type slider on the staging screen. Its step count comes from the unit's
 * capacity, it turns the slider position into a whole unit count, and it reports every change back
 * to the owning StagingController, which in turn pushes a budget limit back through SetLimit.
 */
using UnityEngine;

public class StagingSlider : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel countLabel;
	public UISlider limitSlider;

	private UISlider	slider;
	private StagingController stagingController;

	private int prevCount;
	private int maxCount;
	private int currentCount;
	public int MaxCount { get
		{
			return maxCount;
		}

		set
		{
			// Clamping to at least 1 keeps the division in SetLimit defined and gives the slider
			// at least two steps.
			maxCount = Mathf.Clamp(value, 1, 999);
		}
	}
	public int CurrentCount { get { return currentCount; } }

	private ItemStaticProperties itemProperties;
	public ItemStaticProperties ItemProperties { get { return itemProperties; } }

	public void Init(StagingController owningController, ItemStaticProperties props, int max )
	{
		itemProperties = props;
		nameLabel.text = props.itemId.Name;
		MaxCount = max;
		prevCount = 0;

		slider = gameObject.GetComponent<UISlider>();
		slider.sliderValue = 0;
		// One step per unit, zero included. For example, a max of 10 gives 11 positions.
		slider.numberOfSteps = maxCount + 1;
		slider.clickSoundName = "ui_slider_change";

		limitSlider.ignoreUserInput = true;
		
		stagingController = owningController;
	}

	public void OnSliderChange(float sliderValue)
	{
		// Rounds the normalized position to a count. For example, 0.34 with a max of 10 gives 3.
		currentCount = (int) Mathf.Round(sliderValue * maxCount);
		
		countLabel.text = currentCount.ToString() + " / " + maxCount;

		if (stagingController != null) {
			stagingController.UpdateSlider(this);	
		}

		// prevCount only moves upward, so each unit count is logged as an add at most once. Going
		// 0→5 logs five events, while 5→2→5 logs none.
		if (currentCount > prevCount) {
			for (int i = prevCount; i < currentCount; i++) {
				FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.STAGING_AddUnit, null);
			}
			
			prevCount = currentCount;
		}

	}

	public void SetLimit(int limit)
	{
		// Turns the unit limit into the slider's 0–1 range. For example, a limit of 6 with a max
		// of 10 gives 0.6, and the same value goes to both the display slider and the input
		// slider.
		float normalizedLimit = (float) limit / maxCount;
		limitSlider.sliderValue = normalizedLimit;
		slider.limit = normalizedLimit;
	}
	
	public void SetToMax()
	{
		slider.sliderValue = maxCount;
	}

	public void EnableInteraction(bool enable)
	{
		slider.enabled = enable;
	}
}
