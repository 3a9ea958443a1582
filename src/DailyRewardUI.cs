/*
 * Fills one daily reward slot: a milestone or normal background, the caption, and the reward
 * item's sprite and offset, looked up by item ID.
 */
using UnityEngine;

public class DailyRewardUI : MonoBehaviour {
  public GameObject parent;
  public GameObject bgNormal;
  public GameObject bgMilestone;

  public UISprite rewardImage;
  public UILabel label;

  public void SetReward(ServerDailyBonusObject reward, string description) {
    if (bgNormal != null) {
      bgNormal.SetActive(!reward.isMilestone);
    }
    if (bgMilestone != null) {
      bgMilestone.SetActive(reward.isMilestone);
    }

    if (label != null) {
      label.text = description;
    }

    ItemStaticProperties itemProperties;
    if (Model.dictionaryOfStaticProperties.TryGetValue(reward.item, out itemProperties) && itemProperties != null) {
      string spriteName = itemProperties.Shoppable.display.spriteName;
      Vector3 imageOffset = itemProperties.Shoppable.display.offset;

      // When the reward's first contract item is equipment, that equipment's sprite and offset are
      // shown instead, and the item is flagged for the new-equipment badge.
      if (itemProperties.Reward.involvedInContract != null && itemProperties.Reward.involvedInContract.Count > 0 && itemProperties.Reward.involvedInContract[0] != null && itemProperties.Reward.involvedInContract[0].Equipment.isEquipment) {
        spriteName = itemProperties.Reward.involvedInContract[0].Shoppable.display.spriteName;
        imageOffset = itemProperties.Reward.involvedInContract[0].Shoppable.display.offset;

        BadgeManager.hasNewEquipment = true;
        BadgeManager.ToggleItemBadge(itemProperties, true);
      }

      if (rewardImage != null) {
        rewardImage.gameObject.SetActive(true);
        rewardImage.spriteName = spriteName;
        rewardImage.MakePixelPerfect();
        rewardImage.transform.localPosition = imageOffset;
	  }
    } else {
      // An unknown or null item hides the whole slot and logs the day and the ID.
      Warning.Log("Invalid reward item in daily login bonus day " + reward.day + ": " + reward.item);
      parent.SetActive(false);
    }
  }
}
