/*
 * A debug menu of test and cheat buttons, drawn as an IMGUI window scaled to the screen height.
 * Awake registers the instance only in the editor or in debug builds, and every instance starts
 * disabled. The static Show property is therefore the only way to open it, and it does nothing
 * when no instance registered. OnGUI draws the window only while LoadModelState is an active
 * branch. Menu lays out the buttons inside a scroll view; each one acts directly on the current
 * player, the services layer or the game state. Two helpers place a chosen factory and start an
 * attack on the player's own base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.sydaza.adapters.mobage;
using com.sydaza.adapters.facebook;

public class TestMenu : MonoBehaviour
{
    /// <summary>
    /// Set only by Awake in the editor or in debug builds. While it is null, Show reads false and
    /// ignores writes.
    /// </summary>
    private static TestMenu ms_instance;

    //A static getter/setter for the whole menu
    public static bool Show
    {
        get
        {
            return (ms_instance != null) && ms_instance.enabled;
        }
        set { if (ms_instance != null) ms_instance.enabled = value; }
    }
    /// <summary>
    /// Static, so the choice survives closing the menu. It is pushed to CampaignController whenever
    /// the button toggles it.
    /// </summary>
    public static bool debugAllNPCs = false;

    void Awake()
    {
        if (Application.isEditor || UnityEngine.Debug.isDebugBuild)
        ms_instance = this;
        // This runs in every build, so the component never draws until Show turns it on.
        enabled = false;
    }

	
	private int levelToSet = 1;

	private Vector2 scroll = Vector2.zero;


	/// <summary>
	/// Null until Model.modelIsAvailable. Most buttons below read it without a check, so they need
	/// a loaded model.
	/// </summary>
	private Player player
	{
		get
		{
			if (Model.modelIsAvailable)
			{
				return Model.model.currentPlayer;
			}
			return null;
		}
	}

    /// <summary>
    /// Window callback for GUILayout.Window. IMGUI calls it for each GUI event, so a button's block
    /// runs on the event in which that button was clicked.
    /// </summary>
    private void Menu(int w)
    {
        if (GUILayout.Button("CLOSE", new GUILayoutOption[0]))
        {
            Show = false;
        }

        // The vertical scrollbar is always shown, and scroll carries the position from one frame
        // to the next.
        scroll = GUILayout.BeginScrollView(scroll,false,true);

		// Clears the stored previous session ids and resets the session-id token dependency, then
		// syncs the user with no callback.
		if ( GUILayout.Button("corrupt session history"))
		{
			Model.model.currentPlayer.previousSessionIds.Clear();
			DependencyChains.ResetDependency(RegularDependencyName.SESSION_ID_TOKEN);
			Services.SyncUser(null);
		}
		
		if (GUILayout.Button("reset session in 10 seconds"))
		{
			// After a 10 second wait, sets the fakePositive flag on the time check, then does the
			// same token reset and sync as the button above.
			SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(
			() =>
			{
				TimeCheckForServices.fakePositive = true;
                DependencyChains.ResetDependency(RegularDependencyName.SESSION_ID_TOKEN);
				Services.SyncUser(null);
			}
			, 10.0f);
			
		}

		
		if ( GUILayout.Button("Unlock All NPCs: "+ debugAllNPCs))
		{
			debugAllNPCs = !debugAllNPCs;

			var c = GUIControllers.GetController<CampaignController>();
			if ( c != null )
			{
				c.debugUnlockAllNPCs = debugAllNPCs;
			}
				
		}

		if (GUILayout.Button("Refill Scrap/Oil Buildings"))
		{
			Util.RefillAllResourceGenerators();
		}


		if ( GUILayout.Button("Daily Bonus - Fwd 24hrs"))
		{
			// dailyLoginBonus holds four comma-separated fields: the shifted time in ticks twice,
			// then the current day and streak unchanged. One day is 864,000,000,000 ticks, so now
			// = T gives "T-864000000000,T-864000000000,day,streak".
			DateTime now = DateTime.Now; //i called it 'now' to be less confusing
			DateTime dateTime = now.Subtract(new TimeSpan(1, 0, 0, 0));
			Player currentPlayer = player;
			currentPlayer.dailyLoginBonus = string.Concat(new string[]
			{
				dateTime.Ticks.ToString(),
				",",
				dateTime.Ticks.ToString(),
				",",
				player.dlbCurrentDay.ToString(),
				",",
				player.dlbStreak.ToString()
			});
			ApocGUI.Notification("+24hrs - reload home state");
		}

		if ( GUILayout.Button("Daily Bonus - Fwd 72hrs"))
		{
			DateTime now = DateTime.Now; //i called it 'now' to be less confusing
			// Same format, but shifted three days into the past.
			DateTime dateTime = now.Subtract(new TimeSpan(3, 0, 0, 0));
			Player currentPlayer = player;
			currentPlayer.dailyLoginBonus = string.Concat(new string[]
			{
				dateTime.Ticks.ToString(),
				",",
				dateTime.Ticks.ToString(),
				",",
				player.dlbCurrentDay.ToString(),
				",",
				player.dlbStreak.ToString()
			});
			ApocGUI.Notification("+72hrs - reload home state");
		}

		if ( GUILayout.Button("Daily Bonus - Back 24hrs"))
		{
			// The Back buttons shift the time into the future, the opposite direction to the Fwd
			// buttons.
			DateTime dateTime = DateTime.Now.Add(new TimeSpan(1, 0, 0, 0));
			Player currentPlayer = player;
			currentPlayer.dailyLoginBonus = string.Concat(new string[]
			{
				dateTime.Ticks.ToString(),
				",",
				dateTime.Ticks.ToString(),
				",",
				player.dlbCurrentDay.ToString(),
				",",
				player.dlbStreak.ToString()
			});
			ApocGUI.Notification("-24hrs - reload home state");
		}

		if ( GUILayout.Button("Daily Bonus - Back 72hrs"))
		{
			DateTime dateTime = DateTime.Now.Add(new TimeSpan(3, 0, 0, 0));
			Player currentPlayer = player;
			currentPlayer.dailyLoginBonus = string.Concat(new string[]
			{
				dateTime.Ticks.ToString(),
				",",
				dateTime.Ticks.ToString(),
				",",
				player.dlbCurrentDay.ToString(),
				",",
				player.dlbStreak.ToString()
			});
			ApocGUI.Notification("-72hrs - reload home state");
		}

		if ( GUILayout.Button("Daily Bonus - Reset"))
		{
			player.dailyLoginBonus = string.Empty;
			ApocGUI.Notification("reset bonus - reload home state");
		}

        if ( GUILayout.Button("OAUTH_EXCEPTION") )
        {
            ServerProtocolErrorHandler.handleErrorCode(101);
        }

        if ( GUILayout.Button("SESSION_EXPIRED") )
        {
            ServerProtocolErrorHandler.handleErrorCode(301);
        }


        if ( GUILayout.Button("Flag This Session") )
        {
            TestFlightUnity.PassCheckpoint("Test Flag");
        }
		
		
		if ( GUILayout.Button("Tweet") )
		{
			TwitterAdapter.instance.postTwitterMessage("Join my alliance in APOC Wars for iOS!", null, null);
		}

		if ( GUILayout.Button("FB Share") )
		{
			FacebookAdapter.instance.showFacebookComposer("Join my alliance in APOC Wars for iOS!");
		}
		
		
		
        if (GUILayout.Button("Play Random Replay"))
        {
            // The callback's success flag decides between launching the replay and showing an
            // error popup. A launched replay goes back home when its completion delegate runs.
            Services.GetRandomReplay( (success, replay) => {
                if(success) {
                    D.Log("got replay "+replay.replay.url);
                    D.Log("got user "+replay.user_id);
                    Replay.Launch(replay.replay.url, replay.replay.version, true, delegate {
                        ReplayState.instance.GoHome();
                    });
                } else {
                    ApocGUI.ErrorPopup("Oops", "No replays available on the server");
                }
            }, 10);
        }

        if (GUILayout.Button("Play Arbitrary Replay"))
        {
            // Launches a fixed replay URL at version 2 and goes home when it finishes.
            Replay.Launch("https://replays.example/replays/2/100675_100697-1369070924310", 2, true, delegate {
                ReplayState.instance.GoHome();
            });
        }

		
		
		if (GUILayout.Button("make fucked up session2"))
		{
			Debug.Log("Making fucked up session");
			// The player's data is saved before the access token is overwritten. Game data is then
			// requested while the placeholder token is in place.
			Services.SaveMyData();
			GetMobageAccessToken.instance.mobageAccessToken = "blarg_dev_testing";
			Services.GetPlayerGameData(null, 1);
		}
		if (GUILayout.Button("make fucked up session3"))
		{
			Debug.Log("Making fucked up session");
			Services.SaveMyData();
			GetMobageAccessToken.instance.mobageAccessToken = "blarg_dev_testing";
			// In addition, the verifier and request tokens are replaced before the request.
			GetMobageVerifierToken.instance.mobageVerifierString ="blarg_dev_testing2";
			GetMobageRequestToken.instance.mobageRequestTokenString ="blarg_dev_testing3";
			Services.GetPlayerGameData(null, 1);
		}
		if (GUILayout.Button("make fucked up fb token"))
		{
			Debug.Log("Making fucked up fb token");
			LoginToFacebookOrExtendToken.access_token = "30580381A";
		}
		if (GUILayout.Button("make fucked up session"))
		{
			Debug.Log("Making fucked up session");
			Services.SaveMyData();
            // Instead of overwriting values, this resets all three login token dependencies and
            // the session token, then requests game data.
            DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_REQUEST_TOKEN);
            DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_VERIFIER_TOKEN);
            DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_ACCESS_TOKEN);
            DependencyChains.ResetDependency(RegularDependencyName.SESSION_ID_TOKEN);

			Services.GetPlayerGameData(null, 1);
		}
		if (GUILayout.Button("log out of mobage+quit"))
		{
			// The overwrite-and-crash pair runs both inside the logout callback and straight after
			// the call, without waiting for the logout to finish.
			MobageAdapter.instance.executeLogout(() =>
			{
				PlayerSerializationHelper.manuallyOverwritePlayerData();
				CrashClient.doCrash();
			});
			PlayerSerializationHelper.manuallyOverwritePlayerData();
			CrashClient.doCrash();
		}
		if (GUILayout.Button("downgrade command center"))
		{
            // Leaves to the parent of the map-loading state first. One second later, each
            // command-center item is swapped for its previous version and the game returns home.
            State.setState(LoadMapState.instance.getStateNode().parentState, null, false, false);
			SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback( () => {
				// The lookup by itemTypeIDString throws if an item type is missing from the static
				// properties dictionary.
				foreach (SerializedItemInstance temp in player.itemInstances) {
					if(Model.hardcodedGUIDs.IsCommandCenter(Model.dictionaryOfStaticProperties[temp.itemTypeIDString])){
						// Each command center is swapped for its previous version.
						string previousCommandCenterID = Util.GetPreviousCommandCenterVersion(Model.dictionaryOfStaticProperties[temp.itemTypeIDString]).itemId.DefinitionID;
						Warning.Log("Downgrading command center : " + temp.itemTypeIDString + " to " + previousCommandCenterID);
						temp.itemTypeIDString = previousCommandCenterID;
					}
				}
                State.setState(HomeState.instance, null, false, false);
			}, 1.0f);
			
		}


		
		if (GUILayout.Button("Test login to fb"))
		{
			Services.serverFBLoginCallReturnAfterFBLogin();
		}
		if (GUILayout.Button("Test get data"))
		{
			Model.staticDataLaoder.DoLoadResources();
		}
		if (GUILayout.Button("Send Feedback"))
		{
			TestFlightUnity.GetFeedback();
		}

		if (GUILayout.Button("REset hud"))
		{
			GUIControllers.GetController<ResourceHUDController>().UpdateHUD();
		}

        if (GUILayout.Button("Refill Resources"))
        {
            // These buttons set fixed amounts; they do not add to the current ones.
            player.cashMoney = 100;
            player.oil = 10000;
            player.scrap = 10000;
        }
        if (GUILayout.Button("Clear Resources"))
        {
            player.cashMoney = 0;
            player.oil = 0;
            player.scrap = 0;
        }
        if (GUILayout.Button("Debug Build Menu"))
        {
            BuildController bc = GUIControllers.GetController<BuildController>();
            // The build menu opens with the debug shop in place of the current shop.
            bc.currentShop = bc.debugShop;
            State.setState(BuildState.instance, null, false, false);
        }
        if (GUILayout.Button("Build Evil War Factory v1"))
        {
            BuildEvilWarFactory(0);
        }
        if (GUILayout.Button("Build Evil War Factory v2"))
        {
            BuildEvilWarFactory(1);
        }
        if (GUILayout.Button("Build Evil War Factory v3"))
        {
            BuildEvilWarFactory(2);
        }
        if (GUILayout.Button("Build Evil War Factory v4"))
        {
            BuildEvilWarFactory(3);
        }
        // The toggle shows the inverse of overrideRequirements, so ticking "Build Requirements"
        // means requirements apply.
        ItemStaticProperties.overrideRequirements = !GUILayout.Toggle(!ItemStaticProperties.overrideRequirements, "Build Requirements");
        ItemStaticProperties.accelerateGenerators = GUILayout.Toggle(ItemStaticProperties.accelerateGenerators, "Accelerate Generators");

        GUILayout.Label("Time Scale " + SimpleContractInstanceHandler.timeScale);
        // The slider value from 1 to 50 is truncated to an int; for example, 12.7 becomes 12.
        SimpleContractInstanceHandler.timeScale = (int)GUILayout.HorizontalSlider(SimpleContractInstanceHandler.timeScale, 1f, 50f);

        if (GUILayout.Button("Attack You(" + player.playerID + ")"))
        {
            AttackYourOwnBase();
        }

        if (GUILayout.Button("Test Taunt"))
        {
            // myName and myAlliance are set in the initializer and then overwritten. myAlliance
            // becomes the alliance id as text when allianceId > 0; otherwise it keeps the cached
            // alliance name, or "No Alliance" when there is none.
            Dictionary<string, string> varsToSubstitute = new Dictionary<string, string>() {
                {"myName", player.playerID.ToString()},
                {"myAlliance", player != null && Model.model.currentPlayer.CachedAllianceInfo != null ? Model.model.currentPlayer.CachedAllianceInfo.name : "No Alliance"}
            };
            varsToSubstitute["myName"] = player.playerID.ToString();
            varsToSubstitute["otherName"] = "Him";
            if (player.allianceId > 0)
            {
                varsToSubstitute["myAlliance"] = player.allianceId.ToString();
            }
            varsToSubstitute["otherAlliance"] = "Them";
            SocialMessages social = Model.allStaticDataLoaded.socials;
            string message = social.RandomMessageOfType("TwitterTaunt", varsToSubstitute);

            Debug.Log("TAUNT: " + message);
            string imagePath = social.RandomImageOfType("TwitterAlliance");
            string url = social.URLForType("TwitterAlliance");
            // A false return is logged as a failed Twitter result, and the user is told to sign in
            // through iOS settings.
            if (!TwitterAdapter.instance.postTwitterMessage(message, imagePath, url))
            {
                FlurryEvent.LogSocialNetworkResult(FlurryEvent.SocialNetworkType.Twitter, FlurryEvent.ResultType.Fail);
                ApocGUI.ErrorPopup("TWITTER", "You must log into Twitter through iOS settings to use the tweet feature.");
            }
        }

        GUILayout.Space(20.0f);
		GUILayout.Label("Level " + levelToSet);
		// The value is truncated to 1..20. The levels list is read from index 0, so level 5 reads
		// levels[4].xpRequired.
		levelToSet = (int)GUILayout.HorizontalSlider(levelToSet, 1.0f, 20.0f);
        if (GUILayout.Button("Set Level"))
        {
            player.xp = Model.levelCurve.levels[levelToSet-1].xpRequired;
        }

	
		if (GUILayout.Button("Post GameDataToServer"))
		{
			Services.SaveMyData(delegate(bool success)
			{
				if (!success)
				{
				ApocGUI.ErrorPopup("Error", "Did not save");
				}
			});
		}


		if (GUILayout.Button("Sync User"))
		{
			Services.SyncUser(null);
		}

		GUILayout.Space(20.0f);


		if (GUILayout.Button("Give Equipment"))
		{
			List<ItemStaticProperties> itemsWithTags = Util.GetItemsWithTags(ItemTags.Equipment);
			// Integer Random.Range excludes its upper bound, so the index stays within 0..Count-1.
			// At least one equipment item must exist.
			player.inactiveEquipment.Add((string)itemsWithTags[UnityEngine.Random.Range(0, itemsWithTags.Count)].itemId);
		}
		if (GUILayout.Button("Damage All Buildings"))
		{
			foreach (Placeable p in GridSpace.Instance.GridObjects)
			{
                // Decorations and walls are skipped; every other placed object is flagged as
                // needing repair.
                if (Util.HasTag(p.me.Properties.itemTags, ItemTags.Decoration)||Util.HasTag(p.me.Properties.itemTags, ItemTags.Wall))
                {
                    continue;
                }
                p.me.NeedsRepair = true;
			}
		}
		if (GUILayout.Button("test viral"))
		{
			Dictionary<string, string> facebookVars = new Dictionary<string, string>
			{
				{
					"message",
					"check out apoc wars, it's awesome!"
				}
			};
			FacebookAdapter.instance.showDialog("apprequests", facebookVars);
		}

        if (GUILayout.Button("Reset Mission Progress"))
        {
            MissionSystem.ResetAllMissionProgress();
        }
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Show Character"))
        {
            CharacterDisplay.Instance.ShowCharacter("GunnerCharacter");
        }
        if (GUILayout.Button("Hide"))
        {
            CharacterDisplay.Instance.ShowCharacter(null);
        }
        GUILayout.EndHorizontal();
        // Before the tutorial is complete, only skip and tutorial-finish buttons appear. After
        // that, the buttons finish quick, normal or long missions.
        if (MissionSystem.isTutorialComplete)
        {
            if (GUILayout.Button("Finish Quick Mission"))
            {
                MissionSystem.DebugFinishMissionImmediately(MissionType.Quick);
            }
            if (GUILayout.Button("Finish Normal Mission"))
            {
                MissionSystem.DebugFinishMissionImmediately(MissionType.Normal);
            }
            if (GUILayout.Button("Finish Long Mission"))
            {
                MissionSystem.DebugFinishMissionImmediately(MissionType.Long);
            }
        }
        else
        {
            if (GUILayout.Button("Skip Entire Tutorial"))
            {
                MissionSystem.SkipEntireTutorial();
            }
            if (MissionSystem.isTutorialBattle)
            {
                if (GUILayout.Button("Skip Combat Tutorial"))
                {
                    MissionSystem.SkipCombatTutorial();
                    // Home state is entered, after setting the go-home parameters, only if it is
                    // not already active as a leaf or branch.
                    if (!State.stateIsActiveAsLeafOrBranch(HomeState.instance)) {
                        LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
                        State.setState(HomeState.instance, null, true, false);
                    }
                }
            }
            else
            {
                if (GUILayout.Button("Skip Build Tutorial"))
                {
                    MissionSystem.SkipBuildTutorial();
                }
            }
            if (GUILayout.Button("Finish Tutorial Mission"))
            {
                MissionSystem.DebugFinishMissionImmediately(MissionType.Tutorial);
            }
        }

        // A single button shows the opposite of the current analytics logging state and switches
        // it.
        if (FlurryWrapper.sydazaAnalyticsEnabled) {
            if (GUILayout.Button("Disable Analytics Blog")) {
                FlurryWrapper.DisableSydazaAnalyticsLogging();
            }
        } else {
            if (GUILayout.Button("Enable Analytics Blog")) {
                FlurryWrapper.EnableSydazaAnalyticsLogging();
            }
        }
        if (GUILayout.Button((FlurryWrapper.sydazaAnalyticsDebugEnabled ? "Disable" : "Enable") + " Analytics Debug")) {
            FlurryWrapper.sydazaAnalyticsDebugEnabled = !FlurryWrapper.sydazaAnalyticsDebugEnabled;
        }

		GUILayout.Label("http://update-server.example/update.php");

        GUILayout.EndScrollView();
    }

	void OnGUI()
	{
		// Scales the GUI so the screen is 500 units tall. On a 1000-pixel-high screen ratioX is 2,
		// and the 200-unit-wide window sits against the right edge at x = width/2 - 200.
		float ratioX = Screen.height / 500f;
		GUI.matrix = Matrix4x4.Scale(Vector3.one * ratioX);
		var r = new Rect((Screen.width / ratioX) - 200, 75, 200, 300);

        if (State.stateIsActiveAsBranch(LoadModelState.instance)) GUILayout.Window(0, r, Menu, "Test Menu");
	}

    /// <summary>
    /// The player's own items, terrain and active equipment are set as the attack target. The
    /// attack is then requested from the server by the player's id, and the game moves to staging.
    /// </summary>
    private void AttackYourOwnBase()
    {
        LoadMapState.LoadMapStateParameters.SetAttackParameters(player.itemInstances, player.terrainParameters, player.activeEquipment);
        AttackState.instance.userWeAreAttacking = player;
        Services.RequestToAttackUser(null, player.playerID);
        State.setState(StagingState.instance, null, true, false);
    }

    private void BuildEvilWarFactory(int index)
    {
        string itemID = string.Empty;
        // Maps indexes 0..3 to fixed item ids; any other index leaves itemID as it was first set.
        switch (index)
        {
            case 0:
                itemID = "92db039e36cbc45689978169519a8f39"; //Evil War Factory v1
                break;
            case 1:
                itemID = "26c87fcf542494b14b05e13b98d4a3a2"; //Evil War Factory v2
                break;
            case 2:
                itemID = "f3a4bb556c45544479cbbf55a23111c5"; //Evil War Factory v3
                break;
            case 3:
                itemID = "78654b0e034fb470e8ee86903c87f488"; //Evil War Factory v4
                break;
        }
        ItemStaticProperties evilWarFactory;
        // If the item is found, requirement checks are switched off before placing so placement is
        // not blocked. If not, only a notice is shown.
        if(Model.dictionaryOfStaticProperties.TryGetValue(itemID, out evilWarFactory))
        {
            ApocGUI.Notification("build requirement override enabled!");
            ItemStaticProperties.overrideRequirements = true;

            PlaceBuildingState.PlaceNewBuilding(evilWarFactory);
        }
        else
        {
            ApocGUI.Notification("Evil War Factory v" + (index + 1) + " doesn't exist");
        }
    }
}
