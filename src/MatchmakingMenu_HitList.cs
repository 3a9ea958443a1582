/*
 * Shows the alliance hit list in the shared player list. A player outside an alliance only gets a
 * message. Otherwise a flavour line shows while Services.GetHitList runs with PopulateList as its
 * callback. PopulateList stops any loading screen and ignores the result if another page is
 * active. It then reports a failure or an empty list, or filters the cached attackers in place and
 * shows them.
 */
using UnityEngine;

public class MatchmakingMenu_HitList : MenuPage
{
    private static string[] retrievingFlavorText = new string[]
        {
            "Finding people to kill...",
            "Retrieving \"to-kill\" list..."
        };

    private MatchmakingMenuController controller;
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

        FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.MatchmakingHitList, null);
        GetHitListData();
        
    }

    void OnHide()
    {
        FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.MatchmakingHitList, null);
        controller.dataStatusLabel.gameObject.SetActive(false);
        controller.playerList.gameObject.SetActive(false);
    }
    
    void GetHitListData()
    {
        // The list is hidden and the status label shown, so the label carries every outcome until
        // attackers are ready.
        controller.playerList.gameObject.SetActive(false);
        controller.dataStatusLabel.gameObject.SetActive(true);

        if(!Model.model.currentPlayer.IsInAlliance())
        {
            controller.dataStatusLabel.text = "You're a loner, so you have no hit list. Join an alliance to find a purpose!";
        }
        else
        {
            heardBackFromServer = false;
            controller.dataStatusLabel.text = Util.RandomObject(retrievingFlavorText);

            Services.GetHitList(PopulateList, 20);
        }
        
    }

    /// <summary>
    /// False for a missing cache, a missing attackers list or an empty one.
    /// </summary>
    bool HaveHitListData()
    {
        ServerHitListContainer hitList = Model.model.cachedHitList;
        return (hitList != null && hitList.attackers != null && hitList.attackers.Count > 0);
    }

    void PopulateList(bool success)
    {
        // Loading stops before the active-page check, so it is dismissed even when the result is
        // then ignored.
        ApocGUI.StopLoading();

        if (controller.activeMenuPage != this)
        {
            return;
        }

        // Any answer, success or failure, sets the flag.
        heardBackFromServer = true;

        if (!success)
        {
            controller.dataStatusLabel.text = "Error getting hit list.";
            return;
        }

        if (!HaveHitListData())
        {
            controller.dataStatusLabel.text = "There's no one on your hit list. Maybe you haven't made enough enemies?";
            return;
        }
        else
        {
            controller.dataStatusLabel.gameObject.SetActive(false);
            // The filter works by ref on the cached attackers list itself, so the model's cached
            // hit list keeps the filtered result.
            Util.FilterAttackList(ref Model.model.cachedHitList.attackers, true);
            controller.playerList.gameObject.SetActive(true);

            controller.playerList.Init(Model.model.cachedHitList.attackers);
            controller.playerList.GetComponent<UIDraggablePanel>().ResetPosition();
        }
    
    }

    System.Collections.IEnumerator WaitForHitListData(float secondsToWait)
    {
        yield return new WaitForSeconds(secondsToWait);

        if(!heardBackFromServer)
        {
            controller.dataStatusLabel.text = "Getting hit list timed out.";
        }
    }

}
