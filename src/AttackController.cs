/*
 * Drives the in-combat HUD: the attacked player's name and portrait, the victory percent and
 * stars, the victory and retreat buttons, and a retreat confirmation dialog. Showing or hiding it
 * also shows or hides the EffectsUIController, whose finder is switched through ShowFinder. The
 * retreat confirmation goes through ApocGUI.DialogBox, with handlers attached when the box is
 * ready and detached on close, and the outcome is reported through OnConfirmEndCombat or
 * OnCancelEndCombat.
 */
using System;
using UnityEngine;

public class AttackController : GUIController
{
    public Action OnConfirmEndCombat;
    public Action OnCancelEndCombat;

    public UILabel playerNameLabel;
    public Renderer fbPortrait;
    public Shader fbShader;
    public UIBasicButton retreatButton;

    public GameObject victoryButtonParent;
    public UIBasicButton victoryButton;
    public UILabel VictoryPercent;
    public GameObject VictoryStar1;
    public GameObject VictoryStar2;
    public GameObject VictoryStar3;

    EffectsUIController effectsController { get { return GUIControllers.GetController<EffectsUIController>(); } }

    public override void Show(bool show)
    {
        gameObject.SetActive(show);
        effectsController.Show(show);
        if (!show)
        {
            effectsController.ShowFinder(show);
        }
    }

    public void SetPlayerName(string name)
    {
        playerNameLabel.text = "[ffbb00]attacking:[-]\n" + name;
    }

    /// <summary>
    /// Each star shows once numStars reaches its index, e.g. 2 turns on stars 1 and 2 and hides
    /// star 3; unassigned labels or stars are skipped.
    /// </summary>
    public void SetVictoryStats(int percent, int numStars)
    {
        if (VictoryPercent != null)
        {
            VictoryPercent.text = percent + "%";
        }
        if (VictoryStar3 != null)
        {
            VictoryStar3.SetActive(numStars >= 3);
        }
        if (VictoryStar2 != null)
        {
            VictoryStar2.SetActive(numStars >= 2);
        }
        if (VictoryStar1 != null)
        {
            VictoryStar1.SetActive(numStars >= 1);
        }

    }

    /// <summary>
    /// A missing texture disables the portrait and destroys its shared material. Otherwise one
    /// material is made from fbShader on first need, marked DontSave, and only its texture is
    /// swapped on later calls.
    /// </summary>
    public void SetPictureUrl(string pictureUrl)
    {
        if (fbPortrait == null)
        {
            return;
        }

        Texture2D texture = PictureUrlManager.GetInstance().getTextureForUrl(pictureUrl);
        if (texture == null)
        {
            fbPortrait.enabled = false;
            if (fbPortrait.sharedMaterial != null)
            {
                Destroy(fbPortrait.sharedMaterial);
                fbPortrait.sharedMaterial = null;
            }
        }
        else
        {
            fbPortrait.enabled = true;
            if (fbPortrait.sharedMaterial == null)
            {
                Material newMaterial = new Material(fbShader);
                newMaterial.hideFlags = HideFlags.DontSave;
                fbPortrait.sharedMaterial = newMaterial;
            }

            fbPortrait.sharedMaterial.mainTexture = texture;
        }
    }

    /// <summary>
    /// Once the tutorial is complete the finder is always hidden; otherwise it is switched off
    /// first, then set to the requested state.
    /// </summary>
    public void ShowFinder(bool show)
    {
        if (MissionSystem.isTutorialComplete)
        {
            show = false;
        }
        effectsController.ShowFinder(false);
        effectsController.ShowFinder(show);
    }

    public void ShowPausePopup()
    {
        DialogBoxConfig config = new DialogBoxConfig();
        config.titleText = "Retreat?";
        config.bodyText = "Are you sure you want to retreat from combat?";
        config.onReadyCallback = OnShowPausePopup;
        config.button1Text = "Yes";
        config.button2Text = "No";

        ApocGUI.DialogBox(config);
        effectsController.ShowFinder(false);

    }

    /// <summary>
    /// Handlers go on when the queued box is ready and come off in ClosePausePopup, so they do not
    /// pile up on the shared box across pauses.
    /// </summary>
    private void OnShowPausePopup(DialogBox box)
    {
        box.Button1Clicked += OnAcceptPausePopup;
        box.Button2Clicked += OnCancelPausePopup;
    }

    /** Event Handlers */
    public void OnAcceptPausePopup(DialogBox box)
    {
        ClosePausePopup(box);
        if (OnConfirmEndCombat != null)
        {
            OnConfirmEndCombat.Invoke();
        }

    }

    public void OnCancelPausePopup(DialogBox box)
    {
        ClosePausePopup(box);
        if (OnCancelEndCombat != null)
        {
            OnCancelEndCombat.Invoke();
        }
        // Asks to show the finder again, which ShowFinder suppresses once the tutorial is
        // complete.
        ShowFinder(true);

    }

    void ClosePausePopup(DialogBox box)
    {
        box.Close();
        box.Button1Clicked -= OnAcceptPausePopup;
        box.Button2Clicked -= OnCancelPausePopup;
    }

    void RefreshVictoryAndRetreatButtons(bool victorious)
    {
        victoryButtonParent.SetActive(victorious);
        // Retreat appears only while not victorious, and only after the tutorial is complete.
        retreatButton.gameObject.SetActive(!victorious && MissionSystem.isTutorialComplete);
        // Make the button glow green
        if (victorious)
        {
            MissionListenerWidget buttonGlow = victoryButton.GetComponent<MissionListenerWidget>();
            if (buttonGlow != null) {
                buttonGlow.ToggleEffects(true);
            }
        }
    }

    public void ShowVictoryRetreatButtons(bool show, bool victorious) {
        if (show)
        {
            RefreshVictoryAndRetreatButtons(victorious);
        }
        else
        {
            victoryButtonParent.SetActive(false);
            retreatButton.gameObject.SetActive(false);
        }
    }
}
