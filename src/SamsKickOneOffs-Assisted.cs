/*
 * Defines standalone dependencies that DependencyChains drives. Each ExternalDependency subclass
 * reports through hasDependencyImpl whether its result is already present. When asked, its
 * startToGetToken launches the work and ends by calling DependencyChains.DependencyRetrieved or
 * DependencyFailed, usually from a server callback. Most classes expose a static instance and keep
 * shared state in static fields, such as the alliance target, the purchase details or the Facebook
 * token, which callers set before triggering the request. Facebook and Mobage setup follow a chain
 * of initialization, then login, then token handling, and Mobage login passes
 * MOBAGE_INITIALIZATION in its dependency list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;

using UnityEngine;

public class SydazaID : ExternalDependency
{
    /// <summary>
    /// Holds the last parsed response of the new-user call and is read only inside
    /// onDependencyRetrieved.
    /// </summary>
    private ServerNewUserContainerVO newUserIdObject;

    /// <summary>
    /// Stays false until an id request succeeds, then takes the server's is_new flag on each
    /// success.
    /// </summary>
    public static bool isANewUser = false;

    public static SydazaID instance = new SydazaID();

    /// <summary>
    /// Each access builds a new replacement strategy. The player id is read only when the delegate
    /// is invoked, not when the property is read. The getter and the delegate use different limiter
    /// keys, so each is checked separately.
    /// </summary>
    public static StringReplacementStrategy2 SydazaIDStringReplacement
    {
        get
        {
            LimitPerFrameUsage.nameToLimiterMap["SydazaIDStringReplacement1"].inifiteRecursionCheck(900);
            return new StringReplacementStrategy2(delegate() {
                LimitPerFrameUsage.nameToLimiterMap["SydazaIDStringReplacement"].inifiteRecursionCheck(900);
                D.assert(Model.modelIsAvailable);
                // When the model or current player is missing, this returns "-1" and logs a hard
                // error instead of throwing.
                if (Model.modelIsAvailable && Model.model.currentPlayer != null)
                {
                    return Model.model.currentPlayer.playerID.ToString();
                }
                else
                {
                    // this really shouldn't be possible but just being safe.
                    FlurryEvent.LogHardError("tried_to_get_sydaza_id_when_player_id_is_not_available");
                    return "-1";
                }
            }, RegularDependencyName.GET_SYDAZA_ID);
        }

    }

    public override bool hasDependencyImpl()
    {
        LimitPerFrameUsage.nameToLimiterMap["GLOOPSID_HAS_DEPENDENCY"].inifiteRecursionCheck(900);
        // Satisfied only once the model is loaded, a current player exists and that player holds a
        // positive id. An id of 0 or -1 means it still has to be fetched from the server.
        return ModelIsAvailableExternalProcess.instance.hasDependencyImpl() && Model.model.currentPlayer != null && Model.model.currentPlayer.playerID > 0;
    }

    public override void startToGetToken()
    {
        // The response handler writes into Model.model.currentPlayer. Without a model this returns
        // after logging and reports neither success nor failure.
        if (!ModelIsAvailableExternalProcess.instance.hasDependency())
        {
            Error.Log.Invoke("I can't handle this");
            return;
        }

        // In a Facebook configuration, an empty Mobage access token replacement fails this call.
        // The failure is handed to SimpleWaitAFrameThenCallback with a 1f argument rather than
        // reported synchronously.
        if (ServerURLs.isConfiguredForFacebook() && string.IsNullOrEmpty(GetMobageAccessToken.mobageAccessTokenReplacement))
        {
            D.assert(!string.IsNullOrEmpty(GetMobageAccessToken.instance.mobageAccessToken), "Tried to get a user id before we have a non-null access token -- not supported right now");
            SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(delegate () {
                DependencyChains.DependencyFailed(this);
            }, 1f);
            return;
        }

        LimitPerFrameUsage.nameToLimiterMap["GLOOPSID_START_TO_GET_DEPENDENCY"].inifiteRecursionCheck(900);

        // Posts to v<api>/new with the auth token and the device's unique identifier as query
        // parameters and the device info as form fields. The handler is typed to deliver a
        // ServerNewUserContainerVO to onDependencyRetrieved.
        ServerParameters parameters = new ServerParameters()
        {
            url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/new",
            getParameters = new List<ServerGETParameter>() { ServerURLs.authTokenGET, new ServerGETParameter("uuid", SystemInfo.deviceUniqueIdentifier) },
            postParameters = ServerURLs.deviceInfoForServer(),
            requestType = ServerRequestType.POST_REQUEST,
        };

        ServerProtocolHandler<ServerNewUserResponseVO, ServerNewUserContainerVO> handler = new ServerProtocolHandler<ServerNewUserResponseVO, ServerNewUserContainerVO>(parameters);
        handler.send(onDependencyRetrieved, onFailure);
    }

    public void onDependencyRetrieved(object response)
    {
        newUserIdObject = response as ServerNewUserContainerVO;
        LimitPerFrameUsage.nameToLimiterMap["GLOOPSID_GOT_DEPENDENCY"].inifiteRecursionCheck(900);

        // A missing user, a missing id or an id below 1 is routed to onFailure. For example, an id
        // of 0 fails here, so this path never writes a non-positive id to the player.
        if (newUserIdObject.user == null || newUserIdObject.user.id == null || newUserIdObject.user.id < 1)
        {
            onFailure("invalid id sent from server");
            return;
        }

        Model.model.currentPlayer.playerID = newUserIdObject.user.id;
        FlurryEvent.LogUserId(Model.model.currentPlayer.playerID);

        // The server's new-account flag and creation time are stored on the current player before
        // the dependency is reported retrieved.
        isANewUser = newUserIdObject.is_new;
        Model.model.currentPlayer.timeCreated = newUserIdObject.time;
        Model.model.currentPlayer.playerID = newUserIdObject.user.id;

        // Retrieval is reported first, then the data is saved, and the specialization dependency
        // is requested last, so that request sees the new id already in place.
        DependencyChains.DependencyRetrieved(this);
        Services.SaveMyData(null, 0f);

        DependencyChains.GetDependencyByName(RegularDependencyName.ACTIVATE_SPECIALIZATION);
    }

    public void onFailure(string message)
    {
        LimitPerFrameUsage.nameToLimiterMap["GLOOPSID_FAILED_DEPENDENCY"].inifiteRecursionCheck(900);
        Warning.Log.Invoke("figure out the right way to handle this:" + message);
        DependencyChains.DependencyFailed(this);
    }
}
/// <summary>
/// Facebook setup step, satisfied outright when not configured for Facebook and otherwise only once
/// isInitialized is set.
/// </summary>
public class InitializeFacebook : ExternalDependency
{
    /// <summary>
    /// Static initializers run in text order, so this field must stay above isInitialized, which
    /// reads it. Moved below, it would still be null when isInitialized is computed.
    /// </summary>
    static string tmpAccessToken = DevelopmentSettings.getConfigurationSetting("FACEBOOK_ACCESS_TOKEN");

    /// <summary>
    /// Starts true when a token comes from the configuration setting or was stored in PlayerPrefs
    /// by an earlier run.
    /// </summary>
    static bool isInitialized = 
        !String.IsNullOrEmpty(InitializeFacebook.tmpAccessToken) || !String.IsNullOrEmpty(PlayerPrefs.GetString("FACEBOOK_ACCESS_TOKEN"));
    public static InitializeFacebook instance = new InitializeFacebook();

    public override bool hasDependencyImpl()
    {
        if (!ServerURLs.isConfiguredForFacebook())
        {
            return true;
        }
        else
        {
            return InitializeFacebook.isInitialized;
        }
    }

    /// <summary>
    /// Clears both stored token keys and the flag. The next hasDependencyImpl in a Facebook
    /// configuration then returns false, and startToGetToken runs the adapter init again.
    /// </summary>
    public void resetTokenImpl()
    {
        PlayerPrefs.SetString("FACEBOOK_ACCESS_TOKEN", string.Empty);
        PlayerPrefs.SetString("kFacebookLibAccessToken", string.Empty);
        InitializeFacebook.isInitialized = false;
    }

    public override void startToGetToken()
    {

        Debug.Log("about to logout of fb");

        // A token stored in PlayerPrefs skips adapter initialization and reports success at once.
        if (!String.IsNullOrEmpty(PlayerPrefs.GetString("FACEBOOK_ACCESS_TOKEN")))
        {
            isInitialized = true;
            DependencyChains.DependencyRetrieved(this);
            return;
        }

        Debug.Log("InitializeFB startToGetToken");
        com.sydaza.adapters.facebook.FacebookAdapter.instance.init();

        // The flag is set before the deferred success report, so hasDependencyImpl already returns
        // true while that callback is pending.
        InitializeFacebook.isInitialized = true;
        SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(delegate ()
        {
            DependencyChains.DependencyRetrieved(this);
        }, 1f);
    }
}
/// <summary>
/// hasDependencyImpl is always false, so every trigger sends a fresh invite.
/// </summary>
public class InviteToMyAlliance : ExternalDependency
{
    /// <summary>
    /// Set this to the target player before triggering. The replacement strategy below returns the
    /// field's value at the moment it is resolved, not its value at class load.
    /// </summary>
    public static string UserToInviteToOurAlliance = string.Empty;
    public static StringReplacementStrategy2 UserToInviteToOurAllianceString = new StringReplacementStrategy2(delegate () {
        return UserToInviteToOurAlliance;
    }, RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY);

    public static InviteToMyAlliance instance = new InviteToMyAlliance();

    public override bool hasDependencyImpl()
    {
        return false;
    }

    public override void startToGetToken()
    {

        var postParameters = new List<ServerPOSTParameter>() { new ServerPOSTParameter("target_id", UserToInviteToOurAllianceString) };
        // Without Facebook, the inviter's player id is sent explicitly as a form field.
        if (!ServerURLs.isConfiguredForFacebook())
        {
            postParameters.Add(new ServerPOSTParameter("user_id", Model.model.currentPlayer.playerID.ToString()));
        }

        ServerParameters parameters = new ServerParameters()
        {
            url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/alliance/" + ServerURLs.MyCurrentAllianceString + "/invite",
            getParameters = ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor,
            postParameters = postParameters,
            requestType = ServerRequestType.POST_REQUEST,
        };

        ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object> handler = new ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object>(parameters);
        handler.send(onDependencyRetrieved, onFailure);
    }

    public void onDependencyRetrieved(object response)
    {
        DependencyChains.DependencyRetrieved(this, true);
    }

    public void onFailure(string message)
    {
        Warning.Log.Invoke("figure out the right way to handle this:" + message);
        DependencyChains.DependencyFailed(this);
    }
}
/// <summary>
/// Satisfied while the player has a positive alliance id. LeaveAllianceCall sets it to -1, which
/// makes this false again.
/// </summary>
public class JoinAllianceCall : ExternalDependency
{

    /// <summary>
    /// Must be set to a numeric id string before triggering, because it goes into the URL and later
    /// through int.Parse. For example, "42" becomes allianceId 42, while a non-numeric value throws
    /// FormatException in onDependencyRetrieved.
    /// </summary>
    public string AllianceIDToJoin;

    public static JoinAllianceCall instance = new JoinAllianceCall();

    public override bool hasDependencyImpl()
    {
        return Model.model.currentPlayer.allianceId > 0;
    }

    public override void startToGetToken()
    {
        D.assert(!string.IsNullOrEmpty(AllianceIDToJoin));
        var getParameters = ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor;

        // Outside auth builds, the player's id is added as a query parameter to the list taken
        // from ServerURLs.
        if (!ServerURLs.isAuthBuild())
        {
            getParameters.Add(new ServerGETParameter("user_id", Model.model.currentPlayer.playerID.ToString()));
        }

        ServerParameters parameters = new ServerParameters()
        {
            url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/alliance/" + AllianceIDToJoin + "/join",
            requestType = ServerRequestType.POST_REQUEST,
            getParameters = getParameters,
        };
        ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object> handler = new ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object>(parameters);
        handler.send(onDependencyRetrieved, onFailure);
    }

    public void onDependencyRetrieved(object response)
    {
        // The alliance id is written only after the server accepts the join.
        Model.model.currentPlayer.allianceId = int.Parse(this.AllianceIDToJoin);
        DependencyChains.DependencyRetrieved(this, false);
    }

    public void onFailure(string message)
    {
        Warning.Log.Invoke("figure out the right way to handle this:" + message);
        DependencyChains.DependencyFailed(this);
    }
}
/// <summary>
/// hasDependencyImpl is always false, so each trigger sends a leave request for the alliance named
/// by ServerURLs.MyCurrentAllianceString.
/// </summary>
public class LeaveAllianceCall : ExternalDependency
{
    public static LeaveAllianceCall instance = new LeaveAllianceCall();

    public override bool hasDependencyImpl()
    {
        return false;
    }

    public override void startToGetToken()
    {

        var getParameters = ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor;

        if (!ServerURLs.isAuthBuild())
        {
            getParameters.Add(new ServerGETParameter("user_id", Model.model.currentPlayer.playerID.ToString()));
        }
        ServerParameters parameters = new ServerParameters()
        {
            url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/alliance/" + ServerURLs.MyCurrentAllianceString + "/leave",
            getParameters = getParameters,
            requestType = ServerRequestType.POST_REQUEST,
        };
        ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object> handler = new ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object>(parameters);
        handler.send(onDependencyRetrieved, onFailure);
    }

    void onDependencyRetrieved(object response)
    {
        // -1 marks no alliance, which turns JoinAllianceCall.hasDependencyImpl false. The cached
        // alliance spec is dropped as well.
        Model.model.currentPlayer.allianceId = -1;
        Model.model.currentPlayer.AllianceSpecCalculated = null;
        DependencyChains.DependencyRetrieved(this, false);
    }

    void onFailure(string message)
    {
        D.Log.Invoke("Failed to leave alliance, probably not good");
        Warning.Log.Invoke("figure out the right way to handle this:" + message);
        DependencyChains.DependencyFailed(this);
    }
}
/// <summary>
/// Facebook login and token validation. startToGetToken either short-circuits, reuses an existing
/// Android session or logs in, prompting first-time players. afterLoginCall then checks the token,
/// and OnGotBackFromCheckingFBToken reports the result and requests an extended token.
/// </summary>
public class LoginToFacebookOrExtendToken : ExternalDependency
{

    /// <summary>
    /// Declared before access_token so it is initialized first. access_token starts as a copy of it
    /// and is later replaced by session, login or extended tokens.
    /// </summary>
    public static string access_token_from_config_data = DevelopmentSettings.getConfigurationSetting("FACEBOOK_ACCESS_TOKEN");
    public static string access_token = LoginToFacebookOrExtendToken.access_token_from_config_data;

    /// <summary>
    /// Returned by hasDependencyImpl in Facebook configurations without a configured token. It is
    /// set true only once the token check succeeds.
    /// </summary>
    public bool successfullyLoggedIn;
    /// <summary>
    /// Guards against overlapping login attempts. It is set at the start of startToGetToken and
    /// cleared only by resetState or resetTokenImpl.
    /// </summary>
    public bool isRetrievingToken;
    /// <summary>
    /// Cleared after a failed login, so later attempts in this session fail at once instead of
    /// prompting again.
    /// </summary>
    bool tryToLoginAgainThisSession = true;

    /// <summary>
    /// True only between doLogin and afterLoginCall for a player who had never logged in. It tells
    /// afterLoginCall how to restore userHasLoggedIntoFBEver.
    /// </summary>
    bool firstTimeLoggingIn = false;

    public static LoginToFacebookOrExtendToken instance = new LoginToFacebookOrExtendToken();

    public override bool hasDependencyImpl()
    {
        // Login is skipped entirely outside Facebook configurations or when a token comes from the
        // configuration settings.
        if (! ServerURLs.isConfiguredForFacebook() || !string.IsNullOrEmpty(LoginToFacebookOrExtendToken.access_token_from_config_data))
        {
            return true;
        }
        else
        {
            return successfullyLoggedIn;
        }
    }

    public void resetTokenImpl()
    {
        Debug.Log("Reset login to fb token");
        // restore to original state;
        PlayerPrefs.SetString("FACEBOOK_ACCESS_TOKEN", string.Empty);
        PlayerPrefs.SetString("kFacebookLibAccessToken", string.Empty);

        // Only a token obtained at run time is discarded. A configured token is kept, and on the
        // macOS editor or player a reset throws instead.
        if (string.IsNullOrEmpty(access_token_from_config_data))
        {
            LoginToFacebookOrExtendToken.access_token = string.Empty;
            removeEventListeners();


            FBLogin.instance.reset();
            FBTokenIsValid.reset();


            com.sydaza.adapters.facebook.FacebookAdapter.instance.logout();


            this.successfullyLoggedIn = false;
            this.isRetrievingToken = false;

            D.Log.Invoke("FB logout from resetAuth");
        }
        else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // editor should never ask for a new facebook token, since we're always reading from config data.
            throw new Exception("Tried to reset a token (fb access token) that was manually set from the config data, correct behaviour unknown");
        }

    }

    void removeEventListeners()
    {
    }

    public override void startToGetToken()
    {

        DependencySpam.Log.Invoke(" starting to get token for fb ");

        if (!tryToLoginAgainThisSession)
        {
            // we're failing this dependency to avoid annoying players.
            DependencyChains.DependencyFailed(this);
            return;
        }

        // A second call while a login is in flight returns without reporting anything, leaving the
        // first attempt's callbacks to report the outcome.
        if (!isRetrievingToken)
        {
            isRetrievingToken = true;
        }
        else
        {
            Debug.Log("Almost double-called logging into fb ");
            return;
        }



        if (!ServerURLs.isConfiguredForFacebook() || !string.IsNullOrEmpty(LoginToFacebookOrExtendToken.access_token_from_config_data))
        {
            LimitPerFrameUsage.nameToLimiterMap["LoginToFacebookOrExtendTokenStart"].inifiteRecursionCheck(900);

            // we can just log in assuming sydaza in all cases interal.
            this.successfullyLoggedIn = true;
            D.Log.Invoke("not logging into facebook as we are not configured for it or already logged in");
            // Copies the current token, possibly the configured one, into the library's preference
            // key before reporting success.
            PlayerPrefs.SetString("kFacebookLibAccessToken", LoginToFacebookOrExtendToken.access_token);
            DependencyChains.DependencyRetrieved(this);
            return;
        }

        bool needToDoFBLogin = true;
        // An existing Android session with a non-empty token skips the login UI and goes straight
        // to validation through afterLoginCall(true).
        if (FacebookAndroid.isSessionValid())
        {
            string accessToken = FacebookAndroid.getAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                Debug.Log("Facebook access token is present.  Skipping login...");
                access_token = accessToken;
                needToDoFBLogin = false;
            }
        }

        if (needToDoFBLogin == false)
        {
            afterLoginCall(true);
        }
        else
        {
            Debug.Log("No Facebook access token.  Logging in...");



            // Returning players log in directly. First-time players are asked first, and declining
            // fails the dependency without attempting a login.
            if (Model.model.currentPlayer.userHasLoggedIntoFBEver)
            {
                Debug.Log("User has logged into Facebook before, so don't ask if they want to.");
                doLogin();
            }
            else
            {
                Debug.Log("User has not logged into Facebook before, so ask if they want to.");

                EtcWrapper.ShowNoCool("Log into Facebook", "Please log in to facebook blow up your friends!", delegate(bool clickedOk) {
                    if (clickedOk)
                    {
                        doLogin();
                    }
                    else
                    {
                        DependencyChains.DependencyFailed(this);
                    }
                });
            }


        }


    }

    void doLogin()
    {
        // Remembers whether this is the first login, then clears userHasLoggedIntoFBEver until
        // afterLoginCall sets it from the outcome.
        firstTimeLoggingIn = !Model.model.currentPlayer.userHasLoggedIntoFBEver;
        Model.model.currentPlayer.userHasLoggedIntoFBEver = false;
        Debug.Log("Configured for facebook, logging in next frame");
        D.Log.Invoke("Configured for facebook, logging in next frame");

        FBLogin.instance.doLogin(this.afterLoginCall);

    }

    public void afterLoginCall(bool success)
    {
        // For a first-time player the flag becomes the login result. For a returning player it is
        // set back to true even when this login failed. A first login that fails therefore leaves
        // it false, so a later session prompts again.
        if (firstTimeLoggingIn)
        {
            Model.model.currentPlayer.userHasLoggedIntoFBEver = success;
            firstTimeLoggingIn = false;
        }
        else
        {
            Model.model.currentPlayer.userHasLoggedIntoFBEver = true;
        }

        if (success)
        {

            TestFlightUnity.PassCheckpoint("Facebook login");

            D.Log.Invoke("Successfully logged in -- going to check to see if our access token is valid");

            string tokenForFbToCheck = com.sydaza.adapters.facebook.FacebookAdapter.instance.getAccessToken();

            Debug.Log("Successfully logged in -- checking that access token is valid");

            // Success here only means the login flow finished. The adapter's token is then
            // checked, and the outcome arrives in OnGotBackFromCheckingFBToken.
            FBTokenIsValid.testToken(tokenForFbToCheck, this.OnGotBackFromCheckingFBToken);


        }
        else
        {
            D.Log.Invoke("Failed to log in to facebook");
            // Failure disables retries for the session and discards run-time token state before
            // failing the dependency.
            this.tryToLoginAgainThisSession = false;
            resetTokenImpl();
            DependencyChains.DependencyFailed(this);
        }
    }

    public void OnGotBackFromCheckingFBToken(bool callSuccess)
    {
        this.successfullyLoggedIn = callSuccess;
        ServerSpam.Log.Invoke("Our test to /me returned with status: " + callSuccess);

        if (this.successfullyLoggedIn)
        {
            // resetState clears the in-flight guard but also clears successfullyLoggedIn, which is
            // why that flag is set back to true right after.
            resetState();
            this.successfullyLoggedIn = true;
            // A token stored in PlayerPrefs takes precedence over the adapter's current token.
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("FACEBOOK_ACCESS_TOKEN")))
            {
                LoginToFacebookOrExtendToken.access_token = com.sydaza.adapters.facebook.FacebookAdapter.instance.getAccessToken();
            }
            else
            {
                LoginToFacebookOrExtendToken.access_token = PlayerPrefs.GetString("FACEBOOK_ACCESS_TOKEN");
            }

            if (string.IsNullOrEmpty(LoginToFacebookOrExtendToken.access_token))
            {
                // we should really never end up here because if we have a username to us, then we should have an access token.
                D.Log.Invoke("Should have valid token in LoginToFB, but only have an empty access_token here -- failing hard :(");
                FlurryEvent.LogHardError("loginToFb_empty_access_token");
                removeEventListeners();
                DependencyChains.DependencyFailed(this);
                return;
            }
            else
            {
                D.Log.Invoke("Our token was valid");

                TestFlightUnity.PassCheckpoint("Facebook login");
                removeEventListeners();

                // Success is reported while access_token still holds the short-lived token. The
                // extended token, if it arrives, replaces it afterwards.
                DependencyChains.DependencyRetrieved(this);

                if (Model.model != null && Model.model.currentPlayer != null)
                {
                    Model.model.currentPlayer.userHasLoggedIntoFBEver = true;
                }


                // GET the extended token (for the APIv2+ servers)
                GetFacebookExtendedToken.instance.getFBExtendedToken(LoginToFacebookOrExtendToken.access_token, this.OnGotBackFromExtendedCall);

            }
        }
        else
        {
            resetState();
            D.Log.Invoke("Our token was invalid ");
            // An invalid token also resets INITIALIZE_FACEBOOK through DependencyChains before
            // this dependency is failed.
            DependencyChains.ResetDependency(RegularDependencyName.INITIALIZE_FACEBOOK);
            DependencyChains.DependencyFailed(this);
        }
    }

    public void OnGotBackFromExtendedCall(bool success, string newToken)
    {
        // The extended token is accepted only if the call succeeded and the value is neither empty
        // nor the literal text null. Otherwise the earlier token stays in access_token.
        if (success && !string.IsNullOrEmpty(newToken) && newToken != "null")
        {
            LoginToFacebookOrExtendToken.access_token = newToken;
        }
        else
        {
            D.Log.Invoke("Failed to extend token, this is probably a crazy edge case -- figure this out");
        }
    }

    private void resetState()
    {
        this.isRetrievingToken = false;
        this.successfullyLoggedIn = false;
    }
}
/// <summary>
/// Mobage setup as a RegularDependency built from a satisfied-check and a start action over the
/// static mobageInitialized flag.
/// </summary>
public class MobageInitialization
{
    public static bool mobageInitialized = false;

    /// <summary>
    /// The start lambda reads mobageInitialization when it runs, not when it is created.
    /// </summary>
    public static RegularDependency mobageInitialization = new RegularDependency(RegularDependencyName.MOBAGE_INITIALIZATION, () => mobageInitialized,
        () => {
            // The flag is set before the work starts and goes back to false when the device is
            // offline, just before the dependency is failed.
            mobageInitialized = true;
            if (ServerURLs.isConfiguredForMobage())
            {
                // this is just a sanity check in case an emulator is off
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    mobageInitialized = false;
                    DependencyChains.DependencyFailed(mobageInitialization);
                    DependencySpam.Log.Invoke("failed out mobageInitialization");
                    return;
                }

                D.Log.Invoke("before_mobage_init");
                FlurryWrapper.logEvent("mobage_init", true);

                DependencySpam.Log.Invoke("initializing mobage with standard parameters on frame:" + Time.frameCount);
                D.Log.Invoke(" mobage_consumer_key set:" + !string.IsNullOrEmpty(DevelopmentSettings.getConfigurationSetting("mobage_consumer_key")));
                D.Log.Invoke(" mobage_consumer_secret set:" + !string.IsNullOrEmpty(DevelopmentSettings.getConfigurationSetting("mobage_consumer_secret")));

                com.sydaza.adapters.mobage.MobageAdapter.instance.init();

                FlurryWrapper.endTimedEvent("mobage_init");

                SetupManagersState.frameInitializedMobageOn = Time.frameCount;

                DependencySpam.Log.Invoke("Initialized mobage on frame:" + Time.frameCount);

                DependencyChains.DependencyRetrieved(mobageInitialization);

            }
            else
            {
                Debug.Log("not configured for mobage, overriding and setting all this to retrieved");

                // Without Mobage, the three Mobage token dependencies and this one are marked
                // retrieved directly, without any Mobage call.
                DependencyChains.DependencyRetrieved(GetMobageAccessToken.instance);
                DependencyChains.DependencyRetrieved(GetMobageVerifierToken.instance);
                DependencyChains.DependencyRetrieved(GetMobageRequestToken.instance);
                DependencyChains.DependencyRetrieved(mobageInitialization);


            }
        }, null);
}

/// <summary>
/// Mobage login as a RegularDependency whose check, start action and MOBAGE_INITIALIZATION
/// dependency are wired in the static constructor.
/// </summary>
public class MobageLogin
{
    public static bool loggedIntoMobage;

    public static RegularDependency loginToMobage;

    static MobageLogin()
    {
        // Starts logged in outside Mobage configurations and false otherwise.
        loggedIntoMobage = !ServerURLs.isConfiguredForMobage() ? true : false;

        // Outside Mobage, the check also forces the flag to true.
        Func<bool> weAreLoggedInToMobageFunc = delegate () {
            if (!ServerURLs.isConfiguredForMobage())
            {
                loggedIntoMobage = true;
                return true;
            }
            return loggedIntoMobage;
        };

        Action afterLoginFunc = delegate ()
        {
            // we're abandoning any previous attempts to make contact with mobage.
            loggedIntoMobage = false;

            // When offline, the attempt fails at once with the flag left false.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                DependencyChains.DependencyFailed(loginToMobage);
                DependencySpam.Log.Invoke("failed out loginToMobage");
                return;
            }

            DependencySpam.Log.Invoke("Logging into mobage");

            D.Log.Invoke("mobage_login");

            FlurryWrapper.logEvent("mobage_login", true);

            FlurryEvent.LogSocialNetworkSelect(FlurryEvent.SocialNetworkType.Mobage);

            FlurryEvent.LogInfo("mobage_login_frame_before_spinOnMobage");
			// The configuration is checked again here. Outside Mobage the login is reported
			// retrieved without calling the adapter.
			if (ServerURLs.isConfiguredForMobage()) {
				com.sydaza.adapters.mobage.MobageAdapter.instance.executeLogin(delegate(string userName){
					OnSuccessfullyLoggedIn(userName);
				}, delegate(string status, string error) {
					OnLoginFailure(status, error);
				});
			} else {
				DependencyChains.DependencyRetrieved(loginToMobage);
			}

        };

        loginToMobage = new RegularDependency(RegularDependencyName.MOBAGE_LOGIN, weAreLoggedInToMobageFunc, afterLoginFunc, new List<RegularDependencyName>() { RegularDependencyName.MOBAGE_INITIALIZATION });
    }

    /// <summary>
    /// Only clears the flag; it does not reset the dependency in DependencyChains.
    /// </summary>
    public static void resetDependencyManually()
    {
        loggedIntoMobage = false;
    }

    /// <summary>
    /// Ends the timed login event, logs the status and error, then fails the dependency.
    /// Notifications are enabled on failure as well as on success.
    /// </summary>
    static void OnLoginFailure(string status, string error)
    {

        FlurryWrapper.endTimedEvent("mobage_login");

        FlurryEvent.LogInfo("Mobage_login_complete_" + status);

        var errorSB = new StringBuilder();
        errorSB.Append(error);

        FlurryEvent.LogSoftError("mobage_login_failure", status, null, null, null, null, errorSB.ToString());


        FlurryEvent.LogSocialNetworkResult(FlurryEvent.SocialNetworkType.Mobage, FlurryEvent.ResultType.Fail);

        DependencyChains.DependencyFailed(loginToMobage);
		com.sydaza.adapters.mobage.MobageAdapter.instance.setNotificationsEnabled();
    }
		
	static void OnSuccessfullyLoggedIn(string userName) {
		FlurryWrapper.endTimedEvent("mobage_login");
		
		FlurryEvent.LogSocialNetworkResult(FlurryEvent.SocialNetworkType.Mobage, FlurryEvent.ResultType.Success);

		// The flag is set before DependencyRetrieved is called, so the check already returns true
		// at that point.
		loggedIntoMobage = true;

		Model.model.currentPlayer.hasEverTriedToLogIntoMobage = true;

		DependencyChains.DependencyRetrieved(loginToMobage);
        com.sydaza.adapters.mobage.MobageAdapter.instance.setNotificationsEnabled();
	}
}
/// <summary>
/// Reports a Mobage purchase to the server. hasDependencyImpl is always false, so each trigger
/// posts again.
/// </summary>
public class MobagePurchaseServerCall : ExternalDependency
{
    /// <summary>
    /// transactionID, itemToPurchase and isCash must be set before triggering. The first two are
    /// read when startToGetToken builds the form, while isCash is read through a replacement
    /// strategy when that value is resolved.
    /// </summary>
    public static string transactionID;
    public static string itemToPurchase = "BLOODMONEY10";
    public static bool isCash = true;

    public static MobagePurchaseServerCall instance = new MobagePurchaseServerCall();

    public override bool hasDependencyImpl()
    {
        return false;
    }

    public override void startToGetToken()
    {
        var postParameters = new List<ServerPOSTParameter>();

        postParameters.Add(new ServerPOSTParameter("user_id", Model.model.currentPlayer.playerID.ToString()));
        postParameters.Add(new ServerPOSTParameter("transaction_id", transactionID));
        postParameters.Add(new ServerPOSTParameter("product_id", itemToPurchase));
        postParameters.Add(new ServerPOSTParameter("is_cash", new StringReplacementStrategy2(()=>{ return isCash.ToString(); }, RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY)));
        postParameters.Add(new ServerPOSTParameter("app_version", ServerURLs.AppversionContainer));
        postParameters.Add(new ServerPOSTParameter("auth_token", GetMobageAccessToken.mobageAccessTokenReplacement));

        ServerParameters parameters = new ServerParameters()
        {
            url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/purchase/mobage_update",
            postParameters = postParameters,
            getParameters = ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor,
            requestType = ServerRequestType.POST_REQUEST,
        };
        ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object> handler = new ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object>(parameters);

        handler.send(onDependencyRetrieved, onFailure);
    }

    public void onDependencyRetrieved(object response)
    {
        DependencyChains.DependencyRetrieved(this);
    }

    public void onFailure(string message)
    {
        DependencyChains.DependencyFailed(this);
    }
}

/// <summary>
/// Waits for the player model, and other dependencies such as the player-id request check its
/// instance.
/// </summary>
public class ModelIsAvailableExternalProcess : ExternalDependency
{
    public ModelIsAvailableExternalProcess() : base(RegularDependencyName.MODEL_IS_AVAILABLE)
    {
    }

    public static ModelIsAvailableExternalProcess instance = new ModelIsAvailableExternalProcess();

    /// <summary>
    /// Resolves to the current player's JSON blob and is tagged with MODEL_IS_AVAILABLE as its
    /// dependency.
    /// </summary>
    public static StringReplacementStrategy2 GetGameData = new StringReplacementStrategy2(delegate () { return Model.model.currentPlayer.getJsonBlob(); }, RegularDependencyName.MODEL_IS_AVAILABLE);

    public override bool hasDependencyImpl()
    {
        return Model.modelIsAvailable;
    }

    public override void startToGetToken()
    {
        DependencySpam.Log.Invoke("trying to get model current state:" + State.currentState.GetType().Name);

        // Removing the handler before adding it keeps at most one subscription, even if this is
        // called several times before the model initializes.
        if (!Model.modelIsAvailable)
        {
            Model.OnModelInitialized -= modelInitializedCallback;
            Model.OnModelInitialized += modelInitializedCallback;
        }
        else
        {
            // previously this was never called unless the model is initialized, now it's called before, which makes us safe, but let's keep an eye on it.
            DependencySpam.Log.Invoke("This used to be a failure case, but I think it's ok.  keep an eye on this and remove it after all-clear");
        }
    }

    /// <summary>
    /// Unsubscribes first so a later initialization event does nothing. It then polls in a
    /// coroutine hosted by SimpleWaitAFrameThenCallback.instance.
    /// </summary>
    void modelInitializedCallback()
    {
        Model.OnModelInitialized -= modelInitializedCallback;
        SimpleWaitAFrameThenCallback.instance.StartCoroutine(waitForModelToBeAvailable());

    }



    /// <summary>
    /// Yields one frame per iteration until the model is available, then until it has a current
    /// player, and only then reports retrieved.
    /// </summary>
    IEnumerator waitForModelToBeAvailable()
    {
        while (!Model.modelIsAvailable)
        {
            yield return null;
        }

        while (Model.model.currentPlayer == null)
        {
            yield return null;
        }

        DependencyChains.DependencyRetrieved(this);
        yield return null;


    }
}

/// <summary>
/// Fetches a random replay with ServerURLs.BucketContainer as the bucket query parameter.
/// hasDependencyImpl is always false, so each trigger requests again.
/// </summary>
public class RandomReplayCall : ExternalDependency
{
    /// <summary>
    /// Overwritten by every response, including ones that then fail for lacking a replay.
    /// </summary>
    public ServerReplayObject lastRequestedReplay;

    public static RandomReplayCall instance = new RandomReplayCall();

    public override bool hasDependencyImpl()
    {
        return false;
    }

    public override void startToGetToken()
    {
        ServerParameters parameters = new ServerParameters()
        {
            url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/random_replay",
            getParameters = new List<ServerGETParameter>() { new ServerGETParameter("bucket", ServerURLs.BucketContainer) },
        };
        ServerProtocolHandler<ServerReplayResponseVO, ServerReplayObject> handler = new ServerProtocolHandler<ServerReplayResponseVO, ServerReplayObject>(parameters);
        handler.send(onDependencyRetrieved, onFailure);
    }

    public void onDependencyRetrieved(object response)
    {
        lastRequestedReplay = response as ServerReplayObject;

        // A response without a replay counts as a failure and is logged as no replay for this
        // user.
        if (lastRequestedReplay != null && lastRequestedReplay.replay != null)
        {
            DependencyChains.DependencyRetrieved(this, false);
        }
        else
        {
            D.Log.Invoke("No replay for this user");
            DependencyChains.DependencyFailed(this);
        }

    }

    public void onFailure(string message)
    {
        DependencyChains.DependencyFailed(this);
    }
}
