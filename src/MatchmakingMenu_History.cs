/*
 * Fills the shared player list with the current player's attack history, newest first. History
 * that is already loaded is shown at once. Otherwise a random flavour line is shown and a user
 * sync starts, and after five seconds a coroutine shows a timeout message if PopulateList has not
 * run. PopulateList acts only while this page is active; it drops incomplete entries, filters the
 * rest, and sorts a copy by timestamp.
 */
using System.Collections.Generic;
using UnityEngine;

public class MatchmakingMenu_History : MenuPage
{
    private static string[] retrievingFlavorText = new string[]
        {
            "Aggregating aggressors...",
            "Seeking revenge..."
        };

    private MatchmakingMenuController controller;
    /// <summary>
    /// Set false when a sync starts and true in PopulateList; WaitForHistoryData reads it to decide
    /// whether to show the timeout text.
    /// </summary>
    private bool heardBackFromServer;

    public override void Show(bool show)
    {
        base.Show(show);

        if (show)
        {
            OnShow();
        }
        else
        {
            OnHide();
        }
    }

    void OnShow()
    {
        if (controller == null)
        {
            controller = menuController as MatchmakingMenuController;
        }

        FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.MatchmakingHistory, null);
        GetAttackHistory();
    }

    void OnHide()
    {
        FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.MatchmakingHistory, null);
        controller.dataStatusLabel.gameObject.SetActive(false);
        controller.playerList.gameObject.SetActive(false);
    }

    void GetAttackHistory()
    {
        if (HaveAttackHistory())
        {
            PopulateList();
        }
        else
        {
            heardBackFromServer = false;
            controller.dataStatusLabel.text = Util.RandomObject(retrievingFlavorText);
            controller.dataStatusLabel.gameObject.SetActive(true);

			// The sync result comes back through MatchmakingFinished.
			Services.SyncUser(MatchmakingFinished, 0f);
            StartCoroutine(WaitForHistoryData(5.0f));
        }
    }

    void MatchmakingFinished(bool success)
    {
        if (success)
        {
            PopulateList();
        }
        else
        {
            controller.dataStatusLabel.text = "Getting history failed.";
        }
    }

    bool HaveAttackHistory()
    {
        return Model.model.currentPlayer.AttackHistory.Count > 0;
    }

    void PopulateList()
    {
        // A late sync result is ignored if the player has already switched to another tab.
        if (controller.activeMenuPage != this)
        {
            return;
        }

        // Marked before the empty check, so an empty history also counts as an answer and
        // suppresses the timeout text.
        heardBackFromServer = true;
        if(!HaveAttackHistory())
        {
            controller.dataStatusLabel.text = "No one has attacked you. Well, la dee da!";
            return;
        }

        controller.dataStatusLabel.gameObject.SetActive(false);
        controller.playerList.gameObject.SetActive(true);

        // Removal, filtering and sorting work on a copy, so the model's AttackHistory list is left
        // untouched.
        List<ServerAttackObject> sortedList = new List<ServerAttackObject>(Model.model.currentPlayer.AttackHistory);

        // Entries missing an attacker, an attacker player or a target, or with a zero timestamp,
        // are dropped before filtering.
        sortedList.RemoveAll((sao) => {
             return ((null == sao || null == sao.attacker || null == sao.attackerPlayer || null == sao.target || 0 == sao.timestamp));
        });

        Util.FilterAttackList(ref sortedList, false);
        // y is compared with x, so the sort is descending: timestamps 100, 300 and 200 become 300,
        // 200, 100.
        sortedList.Sort((x, y) => y.timestamp.CompareTo(x.timestamp));

        controller.playerList.Init(sortedList);
        controller.playerList.GetComponent<UIDraggablePanel>().ResetPosition();
    }

    System.Collections.IEnumerator WaitForHistoryData(float secondsToWait)
    {
        yield return new WaitForSeconds(secondsToWait);

        if(!heardBackFromServer)
        {
            controller.dataStatusLabel.text = "Getting history timed out.";
        }
    }
}
