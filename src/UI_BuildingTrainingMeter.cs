using UnityEngine;

/// <summary>
/// The bar over a training building: the unit in training, its progress, and how many are queued.
/// </summary>
public class UI_BuildingTrainingMeter : MonoBehaviour {
	public UISprite unitIcon;
	public UISlider progressBar;
	public UILabel queueCountLabel;

	private ContractInstance currentContract;

	public void Show(bool show) {
		gameObject.SetActive(show);
	}

	public void SetCurrentUnit(ItemStaticProperties unit, ContractInstance contract) {
		currentContract = contract;
		if (unit != null) {
			unitIcon.spriteName = unit.Shoppable.display.spriteName;
		}
		UpdateProgress();
	}

	public void UpdateQueueCount(int count) {
		queueCountLabel.text = count.ToString();
	}

	void Update() {
		UpdateProgress();
	}

	private void UpdateProgress() {
		if (currentContract != null && currentContract.millisecondsTotalToFinishContract > 0) {
			progressBar.sliderValue = Mathf.Clamp01((float)currentContract.millisecondsAcitve / currentContract.millisecondsTotalToFinishContract);
		}
	}
}
