/*
 * Reloads the player's base from server game data through one lazily created BaseReloader. A
 * reload resets three dependency chains and leaves LoadModelState for its parent. It then rewrites
 * the stored player from the server blob, re-enters LoadModelState and waits for its callback.
 * Finally it switches to HomeState and runs the caller's callback. While the _reloadingBaseAlready
 * flag is set, further reload requests only log an error.
 */
using System.Collections;
using Assets.Scripts.States;
using UnityEngine;
namespace Assets.Scripts.States
{
    internal class BaseReloader : MonoBehaviour
    {
        /// <summary>
        /// Created on the first ReloadBase call and reused afterwards, so the busy flag is shared
        /// by every caller.
        /// </summary>
        private static BaseReloader m_loader;
        private bool _reloadingBaseAlready;

        /// <summary>
        /// OnDone runs only once HomeState has been entered; a null sessionInfo means no session
        /// IDs are added to the player.
        /// </summary>
        public static void ReloadBase(ServerUserObject suo, System.Action OnDone = null, GetSessionIdClass.SessionIdReturn sessionInfo = null)
        {
            if (m_loader == null)
            {
                m_loader = new GameObject("BaseReloader").AddComponent<BaseReloader>();
            }
            m_loader.ReloadBaseInternal(suo, OnDone, sessionInfo);
        }

        private void ReloadBaseInternal(ServerUserObject suo, System.Action OnDone, GetSessionIdClass.SessionIdReturn sessionInfo)
        {
            Debug.Log("Trying to reload base are we already trying to load: " + _reloadingBaseAlready);
            if (!_reloadingBaseAlready)
            {
                    // The coroutine runs on SimpleWaitAFrameThenCallback's instance, not on this
                    // component; Unity runs it synchronously up to its first yield, so the busy
                    // flag is already true when this call returns.
                    SimpleWaitAFrameThenCallback.instance.StartCoroutine(OnGotMyGameDataSuccess2(suo, OnDone, sessionInfo));
            }
            else
            {
                Error.Log("Trying to reload base while reloading base");
            }
        }

        private IEnumerator OnGotMyGameDataSuccess2(ServerUserObject suo, System.Action OnDone, GetSessionIdClass.SessionIdReturn sessionInfo)
        {
            _reloadingBaseAlready = true;
            Debug.Log("Before stop loading");
            ApocGUI.StopLoading();
            Debug.Log("After stop loading");

            Debug.Log("before set parent of loadmodelstate");

            DependencyChains.ResetDependency(RegularDependencyName.MODEL_IS_AVAILABLE);
            DependencyChains.ResetDependency(RegularDependencyName.GET_SYDAZA_ID);
            DependencyChains.ResetDependency(RegularDependencyName.SESSION_ID_TOKEN);
            // Leaving for LoadModelState's parent comes before the player data is rewritten, and
            // LoadModelState is set again only after the following frame, so it is re-entered with
            // the new data in place.
            State.setState(LoadModelState.instance.getStateNode().parentState, null, false, false);
            reloadPlayerWithoutChangingStates(suo.game_data.data, sessionInfo);
            Debug.Log("after set parent of loadmodelstate");
            yield return null;
            Debug.Log("pre reloading player");
            bool modelAvailableAgain = false;

            // The callback only flips a local flag; the loop below polls it once per frame, and
            // one more frame passes before going home.
            State.setState(LoadModelState.instance, (ignored) =>
                                                    {
                                                        modelAvailableAgain = true;
                                                    });


            Debug.Log("after reloading player");

            Debug.Log("after stop loading");

            while (!modelAvailableAgain)
            {
                yield return null;
            }
            yield return null;

            Debug.Log("Set go home params");
            LoadMapState.LoadMapStateParameters.ClearRefs();
            Debug.Log("after Set go home params");
            // The busy flag is cleared only here, after OnDone; if HomeState never calls back,
            // later reload requests keep being refused.
            State.setState(HomeState.instance, (foo) =>
            {
                Debug.Log("Pre on done");
                if (OnDone != null) OnDone();
                Debug.Log("after OnDone");
                _reloadingBaseAlready = false;
                Debug.Log("Post reload stop loading");
            });
            SyncInfo.Log("Setting player data again");

        }


        /// <summary>
        /// Builds a Player from the server JSON and clears its offline start times. It adds session
        /// IDs when given, then saves the blob under PLAYER_KEY and passes its playerID to
        /// setHackyUserId.
        /// </summary>
        private void reloadPlayerWithoutChangingStates(string playerBlobFromServer, GetSessionIdClass.SessionIdReturn sessionInfo)
        {
            Debug.Log("Tempreload");
            PlayerSerializationHelper.manuallyOverwritePlayerData();
            Debug.Log("clieared");
            Player playerFromServer = Player.newPlayerFromJson(playerBlobFromServer);
            if (playerFromServer.offlineStartTimes != null) { playerFromServer.offlineStartTimes.Clear(); }
            Debug.Log("adding session ids");

            // sessionInfo may be null because the public parameter defaults
            // to null.
            if (sessionInfo != null)
            {
                playerFromServer.addPreviousAndPastSessionIDs(sessionInfo.sessionId, sessionInfo.sessionIdUsedToSaveLastGameData);
            }
            PlayerPrefs.SetString("PLAYER_KEY", playerFromServer.getJsonBlob());
            ApiVersionClass.setHackyUserId(playerFromServer.playerID.ToString());
            Debug.Log("overwrote");
        }
    }
}
