/*
 * UI for watching a combat replay. It shows the replayed player's name, portrait and elapsed/total
 * time, swaps the play/pause icon, and shows or enables the playback buttons. Showing or hiding it
 * does the same to the effects controller. The pause popup asks whether the viewer is done and
 * raises OnConfirmEndCombat or OnCancelEndCombat after the box closes and its handlers are
 * detached.
 */
using UnityEngine;

using System;

public class ReplayController : GUIController
{
	public UILabel playerNameLabel;
    public UILabel replayTimeLabel;
    public UILabel replayTotalTimeLabel;
	public Renderer fbPortrait;
	public Shader fbShader;
	public UIBasicButton cancelButton;
    public UIBasicButton playPauseButton;
    public UISprite     playPauseButtonIcon;
    public UIBasicButton fastForwardButton;
    public GameObject    fastForwardButtonLabelParent;
    public UILabel      fastForwardButtonLabel;
    public UIBasicButton plus30Button;
    public UIBasicButton restartButton;
    
    public event Action OnConfirmEndCombat;		// Raised when you confirm you are done viewing the replay
    public event Action OnCancelEndCombat;		// Raised when ending the replay is cancelled

	/// <summary>
	/// Looked up on every access rather than cached.
	/// </summary>
	EffectsUIController effectsController
	{
		get { return GUIControllers.GetController<EffectsUIController>(); }
	}
	
	public override void Show( bool show )
	{
		gameObject.SetActive( show );
		effectsController.Show( show );
	}
	
	public void SetPlayerName( string name )
	{
		playerNameLabel.text = name;
	}
	
	/// <summary>
	/// Times are truncated to whole seconds and shown as two-digit minutes:seconds; e.g. 125.7 and
	/// 600 give "02:05" and "/10:00". Minutes are not capped, so 6000 seconds shows "100:00".
	/// </summary>
	public void SetReplayTime( float currentTime, float totalTime )
	{
		int minutes = ((int) currentTime) / 60;
		int seconds = ((int) currentTime) % 60;
		int totalMinutes = ((int) totalTime) / 60;
		int totalSeconds = ((int) totalTime) % 60;
		replayTimeLabel.text = minutes.ToString("D2") + ":" + seconds.ToString("D2");
		replayTotalTimeLabel.text = "/" + totalMinutes.ToString("D2") + ":" + totalSeconds.ToString("D2");
	}
	
	/// <summary>
	/// Without a texture for the URL, the portrait is hidden and its material destroyed. With one,
	/// a material is made from fbShader only when none is set, and after that only its main texture
	/// is replaced.
	/// </summary>
	public void SetPictureUrl(string pictureUrl)
	{
		if (fbPortrait == null)
		{
			return;
		}
		
		Texture2D fbTexture = PictureUrlManager.GetInstance().getTextureForUrl( pictureUrl );
		if (fbTexture == null)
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
				// Runtime-created materials need to be marked as "don't save".  Otherwise we can get "material
				// has not been saved" error.  Apparenlty, unity assumes that resources created in runtime are
				// already be being persisted somewhere.  This causes problem when we change scene, as the
				// material and all of its assiciated resources are deleted, leaving the UI elements that
				// reference it without a material.
				Material fbMaterial = new Material(fbShader);
				fbMaterial.hideFlags = HideFlags.DontSave;
				
				fbPortrait.sharedMaterial = fbMaterial;
			}
			
			fbPortrait.sharedMaterial.mainTexture = fbTexture;
		}
	}
    
    public void UpdatePlayPauseButton(bool isPaused)
    {
        playPauseButtonIcon.spriteName = (isPaused ? "icon_play" : "icon_pause");
    }
    
    /// <summary>
    /// Setting the text also makes the label visible.
    /// </summary>
    public void SetFastForwardButtonLabel(string newLabel)
    {
        ShowFastForwardButtonLabel(true);
        fastForwardButtonLabel.text = newLabel;
    }

    public void ShowFastForwardButtonLabel(bool show)
    {
        fastForwardButtonLabelParent.SetActive(show);
    }
    
    public void ShowFinder(bool show)
    {
        effectsController.ShowFinder(show);
    }
	
	public void ShowPausePopup()
	{
		DialogBoxConfig config = new DialogBoxConfig ();
		config.titleText = "Done?";
		config.bodyText = "Are you sure you are done watching this replay?";
		config.onReadyCallback = OnShowPausePopup;
		config.button1Text = "Yes";
		config.button2Text = "No";
		
		ApocGUI.DialogBox( config );
	}
	
	/// <summary>
	/// Button handlers are attached only once the dialog reports ready through the config's
	/// onReadyCallback.
	/// </summary>
	private void OnShowPausePopup(DialogBox box)
	{
		box.Button1Clicked += OnAcceptPausePopup;
		box.Button2Clicked += OnCancelPausePopup;
	}
	
	public void OnAcceptPausePopup(DialogBox box)
	{
		ClosePausePopup(box);
		if (OnConfirmEndCombat != null) {
			OnConfirmEndCombat();
		}
	}
	
	public void OnCancelPausePopup(DialogBox box)
	{
		ClosePausePopup(box);
		if (OnCancelEndCombat != null) {
			OnCancelEndCombat();
		}
	}
	
	/// <summary>
	/// Detaching both handlers means neither can fire again from this box after it closes.
	/// </summary>
	private void ClosePausePopup(DialogBox box) {
		box.Close();
		box.Button1Clicked -= OnAcceptPausePopup;
		box.Button2Clicked -= OnCancelPausePopup;
	}
	
	public void ShowCancelButton( bool show )
	{
		cancelButton.gameObject.SetActive( show );
	}
    
    public void ShowPlaybackButtons(bool show)
    {
        playPauseButton.gameObject.SetActive( show );
        fastForwardButton.gameObject.SetActive( show );
        plus30Button.gameObject.SetActive( show );
    }
    
    /// <summary>
    /// restartButton is enabled here but is not shown or hidden by ShowPlaybackButtons.
    /// </summary>
    public void EnableButtons(bool enable)
    {
        cancelButton.EnableInteraction(enable);
        playPauseButton.EnableInteraction(enable);
        fastForwardButton.EnableInteraction(enable);
        plus30Button.EnableInteraction(enable);
        restartButton.EnableInteraction(enable);
    }
}
