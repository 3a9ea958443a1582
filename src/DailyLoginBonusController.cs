/*
 * A daily login bonus popup. SetRewards fills today's reward and the preview slots from the server
 * list. Claiming, by button or by back button, shows a loot preview of today's item, hides the
 * popup, refreshes home badges and calls OnDismissPopup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyLoginBonusController : GUIController {
  public UIBasicButton claimButton;

  public UILabel daysPlayedLabel;
  public UILabel hintLabel;

  public DailyRewardUI rewardToday;
  public DailyRewardUI[] rewardPreview;
  
  public Action OnDismissPopup;

  private ItemStaticProperties lastReward;

  public override void Show(bool show) {
    gameObject.SetActive(show);

    var effects = claimButton.GetComponent<EffectsWidget>();
    if (show) {
      claimButton.Clicked = OnClaimButton;
      InputManager.Instance.PushBackButtonAction(OnClaim);
    
      if (effects != null) {
        effects.Activate();
      }
    } else {
      InputManager.Instance.PopBackButtonAction(OnClaim);
      
      if (effects != null) {
        effects.Deactivate();
      }
    }

    BlurAndPause.Show(show);
  }

  public bool SetRewards(List<ServerDailyBonusObject> rewardList) {
    // A null or empty list fills nothing and returns false.
    if (rewardList == null || rewardList.Count <= 0) {
      return false;
    }

    daysPlayedLabel.text = string.Empty;
    if (Model.model.currentPlayer.dlbStreak > 0) {
      // The shown count includes today: a streak of 3 reads as 4 days.
      daysPlayedLabel.text = "You've played " + (Model.model.currentPlayer.dlbStreak + 1) + " days in a row!";
    } else {
      daysPlayedLabel.text = "You started a new streak!";
    }

    hintLabel.text = string.Empty;
    // The hint depends on whether today's reward day is odd or even.
    if (rewardList[0].day % 2 != 0) {
      hintLabel.text = "Reach a milestone to save your progress";
    } else {
      hintLabel.text = "Come back every day to earn better rewards!";
    }

    // Set first reward
    SetRewardUI(rewardToday, rewardList[0], rewardList[0].isMilestone ? "Jackpot!!\nYou reached\na new\nmilestone!" : "You win\nToday's\nreward!");
    // Kept for the loot preview on claim; it stays null if the item ID is unknown.
    Model.dictionaryOfStaticProperties.TryGetValue(rewardList[0].item, out lastReward);

    // Set preview rewards
    int i = 1;
    // i runs one ahead of j because list entry 0 is today's reward.
    for (int j=0; j<rewardPreview.Length; j++) {
      DailyRewardUI previewUI = rewardPreview[j];

      if (i < rewardList.Count) {
        int lastMilestone = -1;
        // lastMilestone stays -1 unless the streak is shorter than the current day.
        if (Model.model.currentPlayer.dlbStreak < Model.model.currentPlayer.dlbCurrentDay) {
          lastMilestone = DailyLoginBonusDefinition.GetLastMilestone(Model.model.currentPlayer.dlbCurrentDay - Model.model.currentPlayer.dlbStreak);
        }
        
        // Example: with lastMilestone at -1, day 5 reads as 6 Days; the first slot always reads
        // Tomorrow instead.
        long daysFromMilestone = rewardList[i].day - lastMilestone;
        SetRewardUI(previewUI, rewardList[i], j == 0 ? "Tomorrow" : daysFromMilestone + " Days");
      } else {
        // Slots beyond the end of the list are hidden.
        SetRewardUI(previewUI, null, string.Empty);
      }

      ++i;
    }

    return true;
  }

  private void SetRewardUI(DailyRewardUI rewardUI, ServerDailyBonusObject reward, string text) {
    if (rewardUI != null) {
      if (reward == null) {
        rewardUI.parent.SetActive(false);
      } else {
        rewardUI.parent.SetActive(true);
        rewardUI.SetReward(reward, text);
      }
    }
  }

  void OnClaim() {
    if (lastReward != null) {
      ApocGUI.LootPreview(lastReward);
    }

    Show(false);

    HomeController home = GUIControllers.GetController<HomeController>();
    home.CheckForNewBadges(false);

    if (OnDismissPopup != null) {
      OnDismissPopup();
    }
  }

  void OnClaimButton(UIBasicButton button) {
    OnClaim();
  }
}
