using UnityEngine;
using com.sydaza.adapters;
using System.Collections.Generic;
using System;
using com.sydaza.adapters.facebook;

#if UNITY_EDITOR
using UnityEngine;
#else
using System;
using System.Collections.Generic;
#endif

#pragma warning disable 0162

public class GameFlowBehaviour : MonoBehaviour {
	
	public static MonoBehaviour instance;
	
	public List<GameObject> dontDestroy;

	private DateTime lastTimeIWasInTheGame = DateTime.MinValue;
	
	private TimeSpan minTimeAwayBeforeForcingASync = new TimeSpan (0, 5, 0);
	
	private TimeSpan flurrySessionTimeout = new TimeSpan(0, 0, 60);
	private void Awake () {

		Application.runInBackground = false;
		
		if (!string.IsNullOrEmpty(ApiVersionClass.getHackyUserId ()) && DevelopmentSettings.isTagActive("resetPlayer"))
		{
			ApiVersionClass.setHackyUserId (string.Empty);	
		}
		
		TestFlightUnity.TakeOff(DevelopmentSettings.getConfigurationSetting ("TESTFLIGHT_TOKEN"));
		
		if (!string.IsNullOrEmpty(DevelopmentSettings.getConfigurationSetting("FAKE_USERID")))
		{
			DevelopmentSettings.DEBUG_SET_KEY_VALUE("detection", "false");
			DevelopmentSettings.DEBUG_SET_TAG("skipCSVinEditor");
			
			PlayerSerializationHelper.manuallyOverwritePlayerData();
			
			Model.OnFirstFrameUserCaresAbout += delegate {
				Model.bucketDefinition.canSkipTutorial = true;
				MissionSystem.SkipEntireTutorial();
				
				SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(delegate {
					Services.SyncUser(null);
				}, 0.5f);
			};
		}
			
		
		
		D.assert(instance == null);
		instance = this;
		
		SimpleContractInstanceHandler.GetNotifications();
		
		FacebookAdapter.instance.init();
	}

	
	
	private void Start () {
		for (int localI = 0; localI < dontDestroy.Count; localI++)
		{
			DontDestroyOnLoad(dontDestroy[localI]);
		}
		
		DependencyChains.initializeAllDependencies();
		
		State.setState(HomeState.instance);
		Model.OnFirstFrameUserCaresAbout += delegate {
			if( DevelopmentSettings.isTagActive("turnOffSound") && SingletonMonoBehaviour<AudioController>.Instance != null )
			{
				SingletonMonoBehaviour<AudioController>.Instance.DisableAudio = true;
				SingletonMonoBehaviour<AudioController>.Instance.Volume = 0;	
			}
		};
		
		
		
		Model.OnFirstFrameUserCaresAbout += turnOffLoader;
		Model.OnFirstFrameUserCaresAbout += delegate {
			GameCenterAdapter.instance.TryToLogin ();
		};
		
		Model.OnFirstFrameUserCaresAbout += logFlurryId;
	}
	
	private void logFlurryId() {
		if( Model.modelIsAvailable && Model.model.currentPlayer != null && Model.model.currentPlayer.playerID > 0)
		{
			FlurryEvent.LogUserId( Model.model.currentPlayer.playerID );	
		}	
		
	}
	
	private void turnOffLoader() {
		Model.OnFirstFrameUserCaresAbout -= turnOffLoader;
		
		BootstrapLoader l_bootstrap = GameObject.FindObjectOfType( typeof(BootstrapLoader) ) as BootstrapLoader;
		
		Camera.main.nearClipPlane = 100;
		Camera.main.farClipPlane = 250;
		Camera.main.backgroundColor = Color.black;
		
		if ( l_bootstrap != null )
		{
			l_bootstrap.clearSelf();
		}
		
		Perf.Log ("startup_time: " + Time.realtimeSinceStartup);
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.AppStartup);
		FlurryWrapper.logEventWithParameters ("startup_time_with_params", new Dictionary<string, string> {
			{"startup_time", Time.realtimeSinceStartup.ToString()},
			{"frame_number", Time.frameCount.ToString()},
			{"device_model", SystemInfo.deviceModel}
		});
	}
	
	private void testDelayedInvalidationOfServiceToken() {
		SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback (delegate {
			DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_ACCESS_TOKEN);
			Warning.Log("Invalidating session");
		}, 5);
	}

	void OnApplicationPause(bool pause) {
		if ( pause )
		{
			if ( Model.model != null )
			{
				FlurryWrapper.endSession();
				Model.model.save();
				lastTimeIWasInTheGame = DateTime.UtcNow;
				
				//if FB logged in, but the user cancelled after FB login - try again
				if( Model.modelIsAvailable && Model.model.currentPlayer != null 
					&& Model.model.currentPlayer.userHasLoggedIntoFBEver  && Model.model.currentPlayer.hasCompletedTutorial
					&& !DependencyChains.dependenciesBeingFetched.Contains( LoginToFacebookOrExtendToken.instance ) )
				{
					SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(delegate () {
						Services.serverFBLoginCallReturnAfterFBLogin(
							delegate( bool successFullyReturned ) {
								if ( !successFullyReturned )
								{
									Services.serverFBLoginCallReturnAfterFBLogin(null);
								}
							});
					});
				}
			}
		}
		else
		{
			TimeSpan timeSinceLastPause = DateTime.UtcNow.Subtract(lastTimeIWasInTheGame);
			
			SimpleContractInstanceHandler.GetNotifications();
			
			if ( timeSinceLastPause.TotalSeconds < -10 )
			{
				FlurryEvent.LogSoftError( "runtime back", null, null, null, null, null, null);
				
				SyncError.Log("back on resume " + timeSinceLastPause.TotalSeconds);
				PlayerSerializationHelper.manuallyOverwritePlayerData();
				CrashClient.doCrash();
			}
			
			bool hasCompletedTutorial = false;
			if ( Model.model != null  && Model.model.currentPlayer != null && Model.model.currentPlayer != null )
			{
				hasCompletedTutorial = Model.model.currentPlayer.hasCompletedTutorial;
			}
			
			if ( (lastTimeIWasInTheGame.Equals(DateTime.MinValue) == false)
				&& timeSinceLastPause.TotalHours > 1
				&& hasCompletedTutorial )
			{
				SyncInfo.Log("away for more than an hour, resetting session1" + timeSinceLastPause.TotalHours);
				DependencyChains.ResetDependency(RegularDependencyName.SESSION_ID_TOKEN);
			}
			
			//log flurry id
			logFlurryId();
			
			if( timeSinceLastPause > flurrySessionTimeout && Model.model != null && Model.model.currentPlayer != null )
				FlurryEvent.LogSessionStart();
			
			//force resync
			if ( State.currentState == HomeState.instance && hasCompletedTutorial )
			{	
				if ( DateTime.UtcNow.Subtract(lastTimeIWasInTheGame) > minTimeAwayBeforeForcingASync 
				    || SimpleContractInstanceHandler.ms_resync )
				{
					if (State.stateIsActiveAsLeafOrBranch(HomeState.instance) == true)
					{
						SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback2(delegate {
							State.setState(LoadModelState.instance);
							
							SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback2(delegate {
								State.setState(HomeState.instance);
							});
						});
					}
				}
			}
			
			SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(delegate {
				BlurAndPause.Show(false);
			}, 1.0f);
		}
	}
	
	public void OnApplicationQuit() {
		
		if( Model.model != null && Model.modelIsAvailable && Model.model.currentPlayer != null )
			Model.model.save ();
			
		FlurryWrapper.endSession ();
	}	
}
