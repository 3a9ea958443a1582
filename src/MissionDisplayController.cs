/*
 * Shows a mission dialog panel with body text, an optional title, icon and reward. It closes on
 * the close button, the back button, a timer or a forced close, and Closed fires only when a close
 * actually hides the panel. An unforced close during text animation ends the animation instead, so
 * the first tap completes the text and a second one closes. AnimateText types the body out frame
 * by frame and holds the frame rate at 60 while it runs.
 */
using UnityEngine;
using System.Collections;

public class MissionDisplayController : GUIController
{
	public UILabel titleLabel;
	public UILabel bodyLabel;
	public UISprite icon;
	public UI_RewardPanel rewardPanel;
	public UIBasicButton closeButton;
	public System.Action Closed;
	
	bool animatingText;
	bool waitingToAnimateText;
	bool backActionPushed;
	/// <summary>
	/// Incremented by each AnimateText call; a coroutine that sees a different value stops, so only
	/// the newest animation writes the label.
	/// </summary>
	int animationId;
	
	public virtual void Init(string bodyText, string titleText="", string spriteName="", ContractStaticProperties rewardContract = null, bool showCloseButton = true, float autoCloseSeconds = -1.0f, bool allowUserDismiss = false) {
		
		if(bodyLabel != null)
			bodyLabel.text = bodyText;
		
		if(titleLabel != null)
		{
			// Show/hide title
			if( !string.IsNullOrEmpty(titleText) )
			{
				titleLabel.gameObject.SetActive(true);
				titleLabel.text = titleText;
			}
			else
			{
				titleLabel.gameObject.SetActive(false);
			}
		}
		
		if(icon != null) {
			
			// Show/hide icon
			if( !string.IsNullOrEmpty(spriteName) ) {
				icon.gameObject.SetActive(true);
				icon.spriteName = spriteName;
				icon.MakePixelPerfect();
			}
			else {
				icon.gameObject.SetActive(false);
			}
		}		
		
		if(rewardPanel != null) {
			if(rewardContract != null) rewardPanel.Set(rewardContract);
			else rewardPanel.Hide();
		}
		
		if(closeButton) {
			closeButton.Show(showCloseButton);
			closeButton.Clicked = OnCloseButton;
			// The guard means repeated Init calls push ForceClose onto the back-button stack only
			// once; Close clears the flag when it pops it.
			if(!backActionPushed) {
				InputManager.Instance.PushBackButtonAction(ForceClose);
				backActionPushed = true;
			}
		}
		
		Show (true);
		
		// A coroutine started by name can only be stopped by name; this cancels the timer left by
		// any earlier Init.
		StopCoroutine("CloseAfterSeconds");
		
		if(autoCloseSeconds > 0.0f) {
			StartCoroutine("CloseAfterSeconds", autoCloseSeconds);
		}
	}
	
	public virtual void Init(string bodyText, string titleText="", ItemDisplayProperties iconDisplayProps = null, ContractStaticProperties rewardContract = null, bool showCloseButton = true, float autoCloseSeconds = -1.0f, bool allowUserDismiss = false)
	{
		// The icon offset is applied after the shared Init has set the sprite.
		Init(bodyText, titleText, iconDisplayProps != null ? iconDisplayProps.spriteName : "", rewardContract, showCloseButton, autoCloseSeconds, allowUserDismiss);
		
		if(icon != null && iconDisplayProps != null) {
			icon.transform.localPosition = iconDisplayProps.offset;
		}
	}
	
	IEnumerator CloseAfterSeconds(float seconds) {
		yield return new WaitForSeconds(seconds);
		ForceClose();
	}
	
	public void ForceClose() {
		Close(true);
	}
	
	public void Close(bool force) {
		
		if(waitingToAnimateText && !force) return;
		
		if(animatingText && !force) {
			// Clearing the flag makes the typing loop break, after which the coroutine writes the
			// full text.
			animatingText = false;
		}
		else {
			Show(false);
			InputManager.Instance.PopBackButtonAction(ForceClose);
			backActionPushed = false;
			if(Closed != null) Closed();
		}
	}
	
	void OnCloseButton(UIBasicButton obj) {
		ForceClose();
	}
	
	protected void AnimateText(string text, bool allowUserDismiss) {
		StartCoroutine(AnimateTextCoroutine(text, allowUserDismiss));
	}
	
	IEnumerator AnimateTextCoroutine(string text, bool allowUserDismiss) {
		
		int id = ++animationId;
		waitingToAnimateText = true;
		animatingText = true;
		bodyLabel.text = string.Empty;
		
		yield return new WaitForSeconds(0.4f);
		
		if(id != animationId) yield break;
		waitingToAnimateText = false;
		
		string appendText = string.Empty;
		string showText = string.Empty;
		
		// The number of characters advanced per frame scales with frame time: about 1 at 60 fps
		// and 2 at 30 fps.
		for(int i=0; i<text.Length; i+=Mathf.RoundToInt(60.0f * Time.deltaTime)) {	
			
			if(id != animationId) yield break;
			if(!animatingText) break;
			
			if(Application.targetFrameRate != 60) Application.targetFrameRate = 60;

			appendText = showText;
			showText = text.Substring(0, i);
			int dif = showText.Length - appendText.Length;
			if(dif > 0) {
				appendText = text.Substring(appendText.Length, dif);
				// Skips to just past the next closing bracket so a markup tag never shows
				// half-written: for "Hi [ff0000]red", reaching i=4 appends "[", i becomes
				// 4+6+1=11, and the label shows "Hi [ff0000]".
				if(appendText.Contains("[") && !appendText.Contains("]")) {
					i += text.Substring(i).IndexOf("]") + 1;
					showText = text.Substring(0, i);
				}
			}
			
			
			bodyLabel.text = showText;
			
			yield return 0;
		}
		
		animatingText = false;
		
		bodyLabel.text = text;
				
		// The dismiss prompt is typed after the full text once three seconds pass, and typing
		// stops if a newer animation starts.
		if(allowUserDismiss) {
		
			yield return new WaitForSeconds(3f);
			
			string dismissText = "<tap to continue>  ";
			
			for(int i=0; i<dismissText.Length; i+=Mathf.RoundToInt(60.0f * Time.deltaTime)) {
				
				if(animatingText || id != animationId) break;
				
				if(Application.targetFrameRate != 60) Application.targetFrameRate = 60;

				bodyLabel.text = text + dismissText.Substring(0, i);
				
				yield return 0;
			}
		}
		
		Application.targetFrameRate = 30;
	}
}
