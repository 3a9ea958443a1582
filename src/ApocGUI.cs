/*
 * Acts as a scene-wide singleton that builds and shows shared UI popups: error and general
 * dialogs, text input, loot previews, hints, shout-outs, system messages, the equipment upsell
 * dialog and the loading screen. Static entry points forward to the instance set in Awake and
 * dereference it without a null check, except StopLoading. Most popups are created from prefabs
 * under mainPanel on first use and then reused, while the input dialog is rebuilt on every
 * request. Error and general dialogs go through a DialogQueue wrapped around one DialogBox each,
 * and the input, error, dialog and loot-preview paths stop building UI once OnApplicationQuit has
 * set isQuitting.
 */
using System;
using System.Collections;
using UnityEngine;

public class ApocGUI : MonoBehaviour
{
    /// <summary>
    /// Parent under which every lazily created popup is placed; it must be assigned before any
    /// popup is requested.
    /// </summary>
    public GameObject mainPanel;

    [SerializeField] EquipmentDialogBox equipmentDialogPrefab = null;
    /// <summary>
    /// Created on the first UpsellDialog call, initialised against mainPanel once, and reused by
    /// later calls.
    /// </summary>
    EquipmentDialogBox _equipmentDialogInstance = null;
    
    #region User Input Dialog

    /// <summary>
    /// userInputDialog is destroyed and rebuilt on each InputPopup call; inputPopupHandler only
    /// records that SetUpInputPopupHandler has run.
    /// </summary>
    public GameObject userInputDialogPrefab;
    DialogBox userInputDialog;
    bool inputPopupHandler = false;
    #endregion

    #region Error Dialog

    public GameObject errorDialogPrefab;
    /// <summary>
    /// Built once and wrapped by errorQueue, so new errors are added to the queue rather than
    /// written into the box directly.
    /// </summary>
    DialogBox errorDialog;
    DialogQueue errorQueue;
    bool errorPopupHandlerSetUp = false;

    #endregion

    #region Dialog Box

    public GameObject dialogBoxPrefab;
    /// <summary>
    /// Shared by every DialogBox request; callers attach their own button handlers through the
    /// config's onReadyCallback.
    /// </summary>
    DialogBox dialogBox;
    DialogQueue dialogBoxQueue;
    bool popupHandlerSetUp = false;

    #endregion

    #region Loot Preview

    public GameObject lootPreviewPrefab;
    UI_LootPreviewPopup lootPreview;

    #endregion

    /// <summary>
    /// Set by the first Awake; every static entry point reaches the popups through it.
    /// </summary>
    private static ApocGUI instance;
    public static ApocGUI Instance
    {
        get { return instance; }
    }

    private bool isQuitting;

    /// <summary>
    /// Holds the callback for the loading timeout currently shown, from DoLoadingTimeout until the
    /// OK button is tapped.
    /// </summary>
    private Action timeoutAcknowledgedCallback;

    #region Hint Popups (short, and usually with an icon + text)

    public enum HintSide { Left, Right }

    public GameObject hintPopupPrefabLeft;
    public GameObject hintPopupPrefabRight;
    UI_HintPopup hintPopupLeft;
    UI_HintPopup hintPopupRight;

    #endregion

    #region Large Shout Out Box (large text, with a character portrait, and optionally a contract to show and accept)

    public GameObject largeShoutOutPrefab;
    UI_LargeShoutOut largeShoutOutObj;

    #endregion

    #region Small Shout Out Box (small text, and either a contract, or an icon/item type [of varying props])

    public GameObject smallShoutOutPrefab;
    UI_SmallShoutOut smallShoutOutObj;

    #endregion

    #region System Message Display (image or text, with a "tap to continue" thing, basically just a screen interstitial before loading a screen, or dismissing the social overlay)

    public GameObject systemMessagePrefab;
    UI_SystemMessageDisplay systemMessageObj;

    #endregion

    public static Color COLOR_COMMON = new Color(0.8549019607843137f, 0.8549019607843137f, 0.8549019607843137f);

    public static Color COLOR_UNCOMMON = new Color(0.11764705882352941f, 0.8666666666666667f, 0.09803921568627451f);

    public static Color COLOR_RARE = new Color(0.9411764705882353f, 0.0196078431372549f, 0.9529411764705882f);

    public static Color COLOR_MYTHIC = new Color(0.9411764705882353f, 0.8117647058823529f, 0.01568627450980392f);

    /// <summary>
    /// Each hex tag must give the same RGB as the matching Color in 255ths, e.g. DA is 218 and
    /// 218/255 ≈ 0.8549 for each channel of COLOR_COMMON.
    /// </summary>
    public static string COLOR_COMMON_HEX = "[DADADA]";

    public static string COLOR_UNCOMMON_HEX = "[1EDD19]";

    public static string COLOR_RARE_HEX = "[F005F3]";

    public static string COLOR_MYTHIC_HEX = "[F0CF04]";
    
    public class EquipmentUpsellDialogState
    {
        static Vector3 localPosition = new Vector3(0, 0, -200);
        static Vector3 localScale = Vector3.one;
        public Transform parentGO { get; set; }
    }

    /// <summary>
    /// Unknown rarity values log an error and fall back to opaque white, so callers always get a
    /// usable Color.
    /// </summary>
    public static Color GetRarityColor(ItemRarity rarity)
    {
        switch (rarity)
        {
        case ItemRarity.COMMON:
            return COLOR_COMMON;
        case ItemRarity.UNCOMMON:
            return COLOR_UNCOMMON;
        case ItemRarity.RARE:
            return COLOR_RARE;
        case ItemRarity.MYTHIC:
            return COLOR_MYTHIC;
        default:
            Error.Log("Invalid rarity!");
            return new Color(1f, 1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Mirrors GetRarityColor but returns a bracketed hex tag for label text; unknown values give a
    /// white tag after logging.
    /// </summary>
    public static string GetRarityColorHex(ItemRarity rarity)
    {
        switch(rarity)
        {
            case ItemRarity.COMMON:
                return COLOR_COMMON_HEX;
            case ItemRarity.UNCOMMON:
                return COLOR_UNCOMMON_HEX;
            case ItemRarity.RARE:
                return COLOR_RARE_HEX;
            case ItemRarity.MYTHIC:
                return COLOR_MYTHIC_HEX;
            default:
                Error.Log("Invalid rarity!");
                return "[FFFFFF]";
        }
    }

    /// <summary>
    /// The dialog object is created and parented only on the first call. onDialogFinished receives
    /// the props on the bought path and null on the not-bought path, so callers test for null to
    /// tell the two apart.
    /// </summary>
    public void UpsellDialog(ItemStaticProperties props, Action<ItemStaticProperties> onDialogFinished)
    {
        if (null == _equipmentDialogInstance)
        {
            _equipmentDialogInstance = Instantiate(equipmentDialogPrefab) as EquipmentDialogBox;
            _equipmentDialogInstance.Init(mainPanel.gameObject.transform);
        }
        _equipmentDialogInstance.Show(true);
        UILog.Log("upsell dialog");
        // Starts the store purchase flow alongside the dialog; its success flag is passed on to
        // OnEquipmentTriesToBuyThing together with the props.
        StoreUpsellFlow.Start(props, (success) => { OnEquipmentTriesToBuyThing(success, props); });
        _equipmentDialogInstance.setItem(props, 0, () =>
            {
                UILog.Log("bought thing");
                if (onDialogFinished != null)
                {
                    onDialogFinished(props);
                }
            },
            () =>
            {
                UILog.Log("DId not buy thing");
                if (onDialogFinished != null)
                {
                    onDialogFinished(null);
                }
            });
    }

    private void OnEquipmentTriesToBuyThing(bool success, ItemStaticProperties props)
    {
        
    }

    /**
     * returnUserInput returns the text the user has entered directly when they close the dialog. An empty string means the user had empty text, null means something went wrong
     */
    public static void InputPopup(string title, string defaultText, Action<string> returnTextFunc)
    {
        // Button 1 submits; button 2 is enabled and only hides the box, so a cancel never reaches
        // returnTextFunc.
        DialogBoxConfig config = new DialogBoxConfig();
        config.titleText = title;
        config.bodyText = defaultText;
        config.button1Text = "submit";
        config.button2Enabled = true;

        // defaultText is passed twice: as the body text shown, and as the value that counts as no
        // input on submit.
        instance.InputPopupInternal(config, returnTextFunc, defaultText);
    }

    /**
     * Preconditions:
     * All UI System already set up
     */
    void InputPopupInternal(DialogBoxConfig config, Action<string> returnTextFunc, string defaultTextOfSmackButton)
    {
        if (isQuitting)
        {
            return;
        }
        // Any earlier input dialog is destroyed so each request gets a fresh box with fresh
        // handlers and fresh first-click state.
        if (userInputDialog != null)
        {
            Destroy(userInputDialog.gameObject);
        }
        // Create the dialog box from the prefab.
        GameObject obj = Instantiate(userInputDialogPrefab) as GameObject;

        // Set it inactive to speed up placement.
        obj.SetActive(false);

        // Setting parent keeps the world placement, so the prefab's local position, scale and
        // rotation are copied afterwards to place it as authored under mainPanel.
        obj.transform.parent = mainPanel.transform;
        obj.transform.localPosition = userInputDialogPrefab.transform.localPosition;
        obj.transform.localScale = userInputDialogPrefab.transform.localScale;
        obj.transform.localRotation = userInputDialogPrefab.transform.localRotation;

        userInputDialog = obj.GetComponent<DialogBox>();
        // Captured by the click handler below and created once per built dialog, so the default
        // text is cleared only on the first tap into the field.
        bool firstClickThisTimeShown = true;
        UIEventListener.Get(userInputDialog.userInput.gameObject).onClick = delegate(GameObject go)
        { // Reset default text so we don't have to backspace and delete first
            if (firstClickThisTimeShown)
            {
                userInputDialog.userInput.text = string.Empty;
                firstClickThisTimeShown = false;
            }
        };
        userInputDialog.Button1Clicked = delegate(DialogBox box)
        { // Close dialog.
            box.Show(false);

            if (returnTextFunc != null)
            {
                // Null, empty or unchanged default text all count as no input and produce
                // string.Empty; e.g. default "Name" submitted unchanged returns "".
                if (box.textLabel.text != null && box.textLabel.text != "" && box.textLabel.text != defaultTextOfSmackButton)
                {
                    // Removed the cursor if it's there.
                    string cleanedText = box.textLabel.text;
                    // Removes every '|' from the label text, e.g. "Bob|" becomes "Bob"; a '|' the
                    // user typed is removed as well.
                    if (cleanedText.Contains("|"))
                        cleanedText = cleanedText.Replace("|", string.Empty);

                    returnTextFunc(cleanedText);
                }
                else
                {
                    returnTextFunc(string.Empty);
                }
            }
            else
            {
                Error.Log("no callback from user input?  not supported right now");
            }
            // Restored after the callback so the label shows the default again if this box is
            // shown later.
            box.textLabel.text = defaultTextOfSmackButton;
        };
        userInputDialog.Button2Clicked = delegate(DialogBox box) { // Close dialog.
            box.Show(false);
        };

        SetUpInputPopupHandler();

        // Config the dialog.
        userInputDialog.Init(config);
        // Init applies the config before the box is made visible.
        userInputDialog.Show(true);
    }

    void SetUpInputPopupHandler()
    {
        // Only set up once.
        if (inputPopupHandler) return;
        inputPopupHandler = true;
    }

    /*
     * Public method to create a Message Dialog
     */
    public static void ErrorPopup(string title, string text)
    {
        // Logged before the isQuitting check, so the text is recorded even when no dialog will
        // appear.
        Warning.Log(text);
        DialogBoxConfig config = new DialogBoxConfig();
        config.titleText = title;
        config.bodyText = text;
        config.button1Text = "Okay";
        config.button2Enabled = true;
        // Button 2 is the feedback button; its handler is attached per error by the
        // onReadyCallback set in ErrorPopupInternal.
        config.button2Text = "Feedback";

        instance.ErrorPopupInternal(config);
    }

    /**
     * Preconditions:
     * All UI System already set up
     */
    void ErrorPopupInternal(DialogBoxConfig config)
    {
        if (isQuitting)
        {
            return;
        }
        // The error box is built on the first error and kept for the life of this object; later
        // errors reuse it.
        if (errorDialog == null)
        {
            // Create the dialog box from the prefab.
            GameObject obj = Instantiate(errorDialogPrefab) as GameObject;

            // Set it inactive to speed up placement.
            obj.SetActive(false);

            obj.transform.parent = mainPanel.transform;
            obj.transform.localPosition = errorDialogPrefab.transform.localPosition;
            obj.transform.localScale = errorDialogPrefab.transform.localScale;
            obj.transform.localRotation = errorDialogPrefab.transform.localRotation;

            errorDialog = obj.GetComponent<DialogBox>();
        }
        if (errorQueue == null)
        {
            errorQueue = new DialogQueue(errorDialog);
        }
        // The box drops its click handlers whenever it closes, so FEEDBACK goes on each error as the queue shows
        // it; OKAY is the queue's own close.
        config.onReadyCallback = box => box.Button2Clicked += OnErrorPopupFeedbackButton;
        errorQueue.Add( config );
    }

    /**
     * One time setup
     */
    void SetUpErrorPopupHandler()
    {
        // Only set up once.
        if (errorPopupHandlerSetUp) return;
        // The flag is set first so a repeat call returns before the handlers are added a second
        // time.
        errorPopupHandlerSetUp = true;

        // OK just means close.
        errorDialog.Button1Clicked += OnErrorPopupCloseButton;

        errorDialog.Button2Clicked += OnErrorPopupFeedbackButton;
    }

    /**
     * Event handler for the close button.
     */
    void OnErrorPopupCloseButton(DialogBox box)
    {
        errorDialog.Close();
    }

    /**
     * Event handler for the feedback button. Triggers Testflight feedback window.
     */
    void OnErrorPopupFeedbackButton(DialogBox box)
    {
        TestFlightUnity.GetFeedback();
        // Closes the shared error box for whichever error it is showing; the box argument is not
        // read.
        errorDialog.Close();
    }

    /**
     * Preconditions:
     * All UI System already set up
     */
    void SetUpPopupHandler()
    {
        // Only set up once.
        if (popupHandlerSetUp) return;
        popupHandlerSetUp = true;
    }

    /**
     * Simple one-button alert. You can seriously put anything you want in here.
     */
    public static void DialogBox(DialogBoxConfig config)
    {
        // Forwards to the registered instance; with no ApocGUI registered this throws a
        // NullReferenceException.
        instance.DialogBoxInternal(config);
    }

    void DialogBoxInternal(DialogBoxConfig config)
    {
        if (isQuitting)
        {
            return;
        }
        // Built once and reused like the error box; the queue is likewise created once around it.
        if (dialogBox == null)
        {
            // Create the dialog box from the prefab.
            GameObject obj = Instantiate(dialogBoxPrefab) as GameObject;

            // Set it inactive to speed up placement.
            obj.SetActive(false);

            obj.transform.parent = mainPanel.transform;
            obj.transform.localPosition = dialogBoxPrefab.transform.localPosition;
            obj.transform.localScale = dialogBoxPrefab.transform.localScale;
            obj.transform.localRotation = dialogBoxPrefab.transform.localRotation;

            dialogBox = obj.GetComponent<DialogBox>();
        }
        dialogBox.Show(true);
        SetUpPopupHandler();
        if ( dialogBoxQueue == null )
        {
            dialogBoxQueue = new DialogQueue( dialogBox );
        }
        // Configs go through the queue around the shared box instead of being applied to the box
        // directly.
        dialogBoxQueue.Add( config );
    }

    public static void LootPreview(ItemStaticProperties props)
    {
        instance.LootPreviewInternal(props);
    }

    void LootPreviewInternal(ItemStaticProperties props)
    {
        if (isQuitting)
        {
            return;
        }
        // Created once and reused; each call passes the new props to Go on the same preview
        // object.
        if (lootPreview == null)
        {
            GameObject obj = Instantiate(lootPreviewPrefab) as GameObject;

            obj.transform.parent = mainPanel.transform;
            obj.transform.localPosition = lootPreviewPrefab.transform.localPosition;
            obj.transform.localScale = lootPreviewPrefab.transform.localScale;
            obj.transform.localRotation = lootPreviewPrefab.transform.localRotation;

            lootPreview = obj.GetComponent<UI_LootPreviewPopup>();
        }
        lootPreview.Go(props);
    }

    public static void Notification(string text)
    {
        // Defaults to white text, which the next overload shows for 2 seconds.
        Notification(text, Color.white);
    }

    public static void Notification(string text, Color color)
    {
        GUIControllers.GetController<NotificationController>().ShowNotification(text, color, 2.0f);
    }

    public static void Notification(string text, Color color, float secondsToShow)
    {
        GUIControllers.GetController<NotificationController>().ShowNotification(text, color, secondsToShow);
    }

    /// <summary>
    /// Keeps the first instance; a later one logs an error and destroys only its own ApocGUI
    /// component, leaving its GameObject in place.
    /// </summary>
    void Awake()
    {
        if (Instance != null)
        {
            Error.Log("Tried to instantiate more than one of singleton ApocGUI. Destroying duplicates.");
            Destroy(this);
        }
        else
        {
            instance = this;
        }
    }

    void OnApplicationQuit()
    {
        // Read by the input, error, dialog and loot-preview paths, which then return without
        // building any UI.
        isQuitting = true;
    }

    /// <summary>
    /// Both arguments may be null; a timeout is started only when timeoutInfo is non-null with time
    /// above zero.
    /// </summary>
    public static void StartLoading(string text = null, LoadingTimeout timeoutInfo = null)
    {
        instance.StartLoading_Internal(text, timeoutInfo);
    }

    public static void StopLoading()
    {
        // Checks Instance first, so the call does nothing when no ApocGUI is registered.
        if (Instance != null)
        {
            instance.StopLoading_Internal();
        }
    }

    private void StartLoading_Internal(string text, LoadingTimeout timeoutInfo = null)
    {
        LoadingScreenController.StartLoading(text);
        if (timeoutInfo != null && timeoutInfo.time > 0.0f)
        {
            // Started by name so StopLoading_Internal can stop it by the same name; e.g. time 10
            // ends loading with the timeout message after 10 seconds unless StopLoading comes
            // first.
            StartCoroutine("DoLoadingTimeout", timeoutInfo);
        }
    }

    private IEnumerator DoLoadingTimeout(LoadingTimeout timeoutInfo)
    {
        yield return new WaitForSeconds(timeoutInfo.time);

        // StopLoading stops this coroutine, so an earlier load's timer cannot fire on a later one.
        LoadingScreenController.DoneLoading(true, timeoutInfo.timeoutMessage);
        if (timeoutInfo.callback != null)
        {
            timeoutAcknowledgedCallback = timeoutInfo.callback;
            // Replaces the OK button's Clicked handler so that tapping it runs the stored
            // callback.
            LoadingScreenController.ms_instance.okButton.Clicked = OnTimeoutAcknowledged;
        }
    }

    private void OnTimeoutAcknowledged(UIBasicButton obj)
    {
        // The handler is removed before the callback runs, so a second tap cannot invoke it again,
        // and the stored callback is cleared afterwards.
        obj.Clicked = null;
        timeoutAcknowledgedCallback();
        timeoutAcknowledgedCallback = null;
    }

    private void StopLoading_Internal()
    {
        StopCoroutine("DoLoadingTimeout");
        // Ends the load without the timeout flag and with an empty message.
        LoadingScreenController.DoneLoading(false, string.Empty);
    }

    #region Hints API

    public static UI_HintPopup Hint(ItemDisplayProperties iconProps, string text, HintSide side, float autoCloseTimeInSeconds, bool allowUserDismiss)
    {
        return instance.Hint_Internal(iconProps, text, side, autoCloseTimeInSeconds, allowUserDismiss);
    }

    private UI_HintPopup Hint_Internal(ItemDisplayProperties iconProps, string text, HintSide side, float autoCloseTimeInSeconds, bool allowUserDismiss)
    {
        // Both sides are created on the first call whichever side is asked for, so ForceClose on
        // the other side always has an object to act on.
        if (hintPopupLeft == null) { hintPopupLeft = InstantiateGUIPrefab<UI_HintPopup>(hintPopupPrefabLeft, mainPanel); }
        if (hintPopupRight == null) { hintPopupRight = InstantiateGUIPrefab<UI_HintPopup>(hintPopupPrefabRight, mainPanel); }

        // The other side's hint is force-closed before this side is initialised, and the popup
        // that was initialised is returned.
        if (side == HintSide.Left)
        {
            hintPopupRight.ForceClose();
            hintPopupLeft.Init(text, null, iconProps, null, false, autoCloseTimeInSeconds, allowUserDismiss);
            return hintPopupLeft;
        }
        else
        {
            hintPopupLeft.ForceClose();
            hintPopupRight.Init(text, null, iconProps, null, false, autoCloseTimeInSeconds, allowUserDismiss);
            return hintPopupRight;
        }
    }

    /// <summary>
    /// Dereferences both hint popups directly, so Hint must have run at least once beforehand.
    /// </summary>
    public static void CloseHint()
    {
        instance.hintPopupLeft.ForceClose();
        instance.hintPopupRight.ForceClose();
    }

    #endregion

    #region Large Shout Outs API

    public static UI_LargeShoutOut LargeShoutOut(string bodyText, string titleText, string characterName, ContractStaticProperties rewardContract = null)
    {
        return instance.LargeShoutOut_Internal(bodyText, titleText, characterName, rewardContract);
    }

    private UI_LargeShoutOut LargeShoutOut_Internal(string bodyText, string titleText, string characterName, ContractStaticProperties rewardContract = null)
    {
        // Created once under mainPanel and reinitialised with the new text on each call; the same
        // object is returned every time.
        if (largeShoutOutObj == null) { largeShoutOutObj = InstantiateGUIPrefab<UI_LargeShoutOut>(largeShoutOutPrefab, mainPanel); }

        largeShoutOutObj.Init(bodyText, titleText, characterName, rewardContract, true, -1, false);
        return largeShoutOutObj;
    }

    #endregion

    /// <summary>
    /// Hides each listed popup only if it has been created; nothing is destroyed, so the lazily
    /// built objects are reused later.
    /// </summary>
    public void Cleanup()
    {
        if (largeShoutOutObj != null)
        {
            largeShoutOutObj.Show(false);
        }
        if (hintPopupLeft != null)
        {
            hintPopupLeft.Show(false);
        }
        if (smallShoutOutObj != null)
        {
            smallShoutOutObj.Show(false);
        }
        if (userInputDialog != null)
        {
            userInputDialog.Show(false);
        }
        if (_equipmentDialogInstance != null)
        {
            _equipmentDialogInstance.Show(false);
        }
    }

    #region SmallShoutOut API

    public static UI_SmallShoutOut SmallShoutOut(string bodyText, string titleText, ItemDisplayProperties iconProps, bool showCloseButton, float autoCloseTimeInSeconds, ContractStaticProperties rewardContract = null)
    {
        return instance.SmallShoutOut_Internal(bodyText, titleText, iconProps, showCloseButton, autoCloseTimeInSeconds, rewardContract);
    }

    private UI_SmallShoutOut SmallShoutOut_Internal(string bodyText, string titleText, ItemDisplayProperties iconProps, bool showCloseButton, float autoCloseTimeInSeconds, ContractStaticProperties rewardContract = null)
    {
        // Created once and reinitialised on each call, so every caller gets back the same
        // shout-out object.
        if (smallShoutOutObj == null) { smallShoutOutObj = InstantiateGUIPrefab<UI_SmallShoutOut>(smallShoutOutPrefab, mainPanel); }

        smallShoutOutObj.Init(bodyText, titleText, iconProps, rewardContract, showCloseButton, autoCloseTimeInSeconds, false);
        return smallShoutOutObj;
    }

    #endregion

    #region System Message Display API (for ad interstitials)

    public static void SystemMessage(string titleText, string bodyText, string characterName, string buttonLabel, Action<bool> closeCallback)
    {
        instance.SystemMessage_Internal(titleText, bodyText, characterName, buttonLabel, closeCallback);
    }

    private void SystemMessage_Internal(string titleText, string bodyText, string characterName, string buttonLabel, Action<bool> closeCallback)
    {
        // Both SystemMessage overloads share one lazily created display object; each call re-sets
        // it with either text fields or an image URL.
        if (systemMessageObj == null) { systemMessageObj = InstantiateGUIPrefab<UI_SystemMessageDisplay>(systemMessagePrefab, mainPanel); }

        systemMessageObj.Set(titleText, bodyText, characterName, buttonLabel, closeCallback);
    }

    public static void SystemMessage(string imageURL, string buttonLabel, Action<bool> closeCallback)
    {
        instance.SystemMessage_Internal(imageURL, buttonLabel, closeCallback);
    }

    private void SystemMessage_Internal(string imageURL, string buttonLabel, Action<bool> closeCallback)
    {
        if (systemMessageObj == null) { systemMessageObj = InstantiateGUIPrefab<UI_SystemMessageDisplay>(systemMessagePrefab, mainPanel); }

        systemMessageObj.Set(imageURL, buttonLabel, closeCallback);
    }

    #endregion

    #region (Private) Prefab Utility methods

    /// <summary>
    /// Returns component T from an inactive copy of prefab placed under parent with the prefab's
    /// local transform. If T is missing, the copy is destroyed, an error is logged and null is
    /// returned, which callers such as Hint_Internal would then store.
    /// </summary>
    public static T InstantiateGUIPrefab<T>(GameObject prefab, GameObject parent) where T : MonoBehaviour
    {
        GameObject obj = Instantiate(prefab) as GameObject;

        obj.SetActive(false);

        obj.transform.parent = parent.transform;
        obj.transform.localPosition = prefab.transform.localPosition;
        obj.transform.localScale = prefab.transform.localScale;
        obj.transform.localRotation = prefab.transform.localRotation;

        T test = obj.GetComponent<T>();
        if (test == null)
        {
            Error.Log("Instantiated a prefab that didn't have the specified component!");
            Destroy(obj);
            return null;
        }

        return test;
    }

    #endregion
}
