using System.Collections;
using System.Collections.Generic;

using UnityEngine;

#if DEVELOPMENT_BUILD || UNITY_EDITOR
using Debug = Studios.StrategyZ.Assertions.Debug;
#endif

/// <summary>
/// The main page for the Matchmaking menu. Lists users that the player can battle.
/// </summary>
public class MatchmakingMenu_Main : MenuPage
{
	private MatchmakingMenuController controller;

	private bool heardBackFromServer; // Set when the server either boots our background request or responds with an error or the list.

	private static readonly string[] retrievingFlavorText = new string[]
	{
		"Picking a fight...",
		"Resorting to violence...",
		"Throwing down the gauntlet..."
	};

	private static int NPC_COUNT = 61;
	public static int NPC_ID_OFFSET = 300;
	public static bool[] debugNPCwasAttacked = new bool[NPC_COUNT];

	public override void Show(bool show)
	{
		base.Show(show);

		if(show)
		{
			OnShow();
		}
		else
		{
			OnHide();
		}
	}

	private void OnShow()
	{
		if(controller == null)
		{
			controller = menuController as MatchmakingMenuController;
		}

		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.Matchmaking);
		controller.playerList.gameObject.SetActive(false);
		GetMatchmakingData();

		if(MissionSystem.isTutorialComplete && !Model.model.currentPlayer.userHasLoggedIntoFBEver)
		{
			FBUpsell.doFBUpsell("Please log in to Facebook to blow up your friends!", (bool accepted)=>
			{
				if(accepted)
				{
					GetMatchmakingData();
					controller.fbLoginButton.Show(false);
				}
			});
		}
	}
	private void OnHide()
	{
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.Matchmaking);
		controller.dataStatusLabel.gameObject.SetActive(false);
		controller.playerList.gameObject.SetActive(false);
	}

	/// <summary>
	/// Updates the initial data status flavor text and sends a request to the server for more data.
	/// </summary>
	private void GetMatchmakingData()
	{
		heardBackFromServer = false;
		controller.dataStatusLabel.text = Util.RandomObject(retrievingFlavorText);
		controller.dataStatusLabel.gameObject.SetActive(true);
		Services.GetMatchmakingList(MatchmakingCallFinished, timeout:0);
		StartCoroutine(WaitForMatchmakingData(5));
	}

	private bool HaveMatchmakingData()
	{
		ServerMatchmakingContainerVO matchmakingContainer = Model.model.cachedMatchmakingList;
		return (matchmakingContainer != null && (matchmakingContainer.matches != null && matchmakingContainer.matches.Count > 0 || matchmakingContainer.npcs != null && matchmakingContainer.npcs.Count > 0));
	}

	private void MatchmakingCallFinished(bool success, ServerMatchmakingContainerVO container)
	{
		heardBackFromServer = true; // If we happened to be waiting for this call to return/fail.

		if(!success)
		{
			Debug.LogWarning("Got no matchmaking data from the server!");
			controller.dataStatusLabel.text = "Matchmaking failed.";
			return;
		}

		TestFlightUnity.PassCheckpoint("Matchmaking List");

		PopulateList();
	}

	private void PopulateList()
	{
		if(controller.activeMenuPage != this)
		{
			return; // Give the background checking a chance to preempt...
		}
		if(!HaveMatchmakingData())
		{
			Debug.LogWarning("Got no matchmaking data from the server!");
			controller.dataStatusLabel.text = "No opponents found.";
			return;
		}

		var matchmakingList = new List<ServerUserListItem>();
		matchmakingList.AddRange(Model.model.cachedMatchmakingList.matches);

		Util.FilterPlayerList(ref matchmakingList);

		// Matchmaking returns them from lowest to highest rank.
		Util.Shuffle(matchmakingList);

		// Put the players at the top who would be the most fun to battle.
		matchmakingList.Sort(delegate(ServerUserListItem x, ServerUserListItem y){ return x.level.Current.CompareTo(y.level.Current); });

		controller.playerList.gameObject.SetActive(true);
		controller.playerList.Init(matchmakingList, isFriendly:false);
		controller.dataStatusLabel.gameObject.SetActive(false);

		// Reset the dragging region since the list may be shorter than previously
		controller.playerList.GetComponent<UIDraggablePanel>().ResetPosition();
	}

	// Notice: This doesn't send any fancy serialized MatchmakingVO container...so be aware of what this does.
	private void PopulateListWith(ServerUserListItem matchmakingEntry)
	{
		controller.playerList.gameObject.SetActive(true);
		UI_PlayerList playerList = controller.playerList;
		List<ServerUserListItem> _entry = new List<ServerUserListItem>();
		_entry.Add(matchmakingEntry);
		playerList.Init(_entry);
		controller.dataStatusLabel.gameObject.SetActive(false);
	}

	//Server doesnt think NPC missions should show up in matchmaking most of the time.
	private void PopulateListWithMissionNPCs(ref List<ServerUserListItem> matchList)
	{
		foreach(var missionPair in MissionSystem.activeMissions)
		{
			MissionObject mission = missionPair.Value;
			if(mission.npcBattle)
			{
				for(int j=0; j<matchList.Count; j++)
				{
					if(matchList[j].userId == mission.npcUserID)
					{
						matchList.RemoveAt(j);
						break;
					}
				}
				ServerUserListItem serverUserItem = new ServerUserListItem()
				{
					userId = mission.npcUserID,
					name = mission.npcUserName,
					allianceName = mission.npcAllianceName,
					level = mission.npcLevel,
					playerType = Player.Type.NPC
				};

				matchList.Insert(0, serverUserItem);
			}
		}

		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(controller.playerList.BadgeFirstListItem); //timing gets messy for awhile- list items get deleted and the first one changes multiple times
	}

	//Temporary test code to make sure badging the last NPC attacked works
	private void PopulateListWithAllNPCs(ref List<ServerUserListItem> matchList)
	{
		matchList.Clear();
		for(int i=1; i<=NPC_COUNT; i++)
		{
			ServerUserListItem serverUserItem = new ServerUserListItem()
			{
				userId = NPC_ID_OFFSET+i,
				name = "NPC-"+(NPC_ID_OFFSET+i),
				allianceName = "-------- " + debugNPCwasAttacked[i-1],
				level = 1,
				playerType = Player.Type.NPC
			};
			
			matchList.Add(serverUserItem);
		}
	}

	private IEnumerator WaitForMatchmakingData(float secondsToWait)
	{
		yield return new WaitForSeconds(secondsToWait);

		if(!heardBackFromServer)
		{
			controller.dataStatusLabel.text = "Getting match list timed out.";
		}
	}
}
