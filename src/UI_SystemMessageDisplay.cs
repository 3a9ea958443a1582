/*
 * Shows a popup that is either a titled message, whose body is typed out a few characters per
 * frame, or an image downloaded from a URL. Both Set overloads reset the buttons through Init and
 * store a close callback. Close and Accept both go through Done, which first skips the text
 * animation and only closes on a later press. The callback is invoked once with true for accept or
 * false for close.
 */
using System;
using System.Collections;
using UnityEngine;

public class UI_SystemMessageDisplay : MonoBehaviour
{
	public GameObject loadingText;
	public GameObject imageParent;
	
	public GameObject textParent;
	public UILabel titleLabel;
	public UILabel bodyLabel;
	
	public UIBasicButton closeButton;
	public UIBasicButton acceptButton;
	
	private Action<bool> onClose;
	
	private bool animatingText;
	/// <summary>
	/// While this is true, during the initial 0.4 second delay, Done ignores button presses
	/// completely.
	/// </summary>
	private bool waitingToAnimateText;
	
	private IEnumerator AnimateTextCoroutine(string text)
	{
		waitingToAnimateText = true;
		animatingText = true;
		bodyLabel.text = string.Empty;
		
		yield return new WaitForSeconds(.4f); // give the box time to grow
		waitingToAnimateText = false;
		
		for (int i = 0; i < text.Length; )
		{
			if (!animatingText)
				break;
			if (Application.targetFrameRate != 60) Application.targetFrameRate = 60;
			bodyLabel.text = text.Substring(0, i);
			yield return 0;
			// The typing speed is tied to elapsed time. At 60 fps, deltaTime is about 0.0167, so
			// the loop advances 1 character per frame; at 30 fps it advances 2.
			i+= Mathf.RoundToInt(60*Time.deltaTime);
		}
		
		// continue at 30 fps
		Application.targetFrameRate = 30;
		
		animatingText = false;
		// The full text is assigned here, because the loop shows at most the first i characters
		// and may also stop early when a press skips the animation.
		bodyLabel.text = text;
	}
	
	private void Init()
	{
		closeButton.Clicked = Close;
		acceptButton.Clicked = Accept;
		
		acceptButton.gameObject.SetActive(true);
		closeButton.gameObject.SetActive(true);
		loadingText.SetActive(false);

		gameObject.SetActive(true);
	}
	
	public void Set(string titleText, string bodyText, string characterName, string buttonLabel, Action<bool> closeCallback)
	{
		Init();
		onClose = closeCallback;

		imageParent.SetActive(false);
		textParent.SetActive(true);
		
		titleLabel.text = titleText;
		acceptButton.label.text = buttonLabel;
		// An empty or null button label hides the accept button.
		acceptButton.gameObject.SetActive(!string.IsNullOrEmpty(buttonLabel));

		CharacterDisplay.Instance.ShowCharacter(characterName);
		
		StartCoroutine(AnimateTextCoroutine(bodyText));
	}
		
	public void Set(string imageURL, string buttonLabel, Action<bool> closeCallback)
	{
		Init();
		onClose = closeCallback;

		textParent.SetActive(false);
		imageParent.SetActive(false);
		loadingText.SetActive(true);
		
		acceptButton.label.text = buttonLabel;
		acceptButton.gameObject.SetActive(false);
		// Both buttons stay hidden until the download finishes, so the popup cannot be closed
		// while the image is loading.
		closeButton.gameObject.SetActive(false);

		StartCoroutine(ShowDownloadedImageCoroutine(imageURL, !string.IsNullOrEmpty(buttonLabel)));
	}
	
	private IEnumerator ShowDownloadedImageCoroutine(string imageURL, bool showAcceptButton)
	{
		float startTime = Time.time;
		WWW www = new WWW(imageURL);
		
		do
		{
			yield return 0;
		} while(!www.isDone && Time.time - startTime < 10f);
		
		if (!www.isDone || !string.IsNullOrEmpty(www.error)) 
		{
			Warning.Log("Failed to download image: " + www.error);
			// On failure the popup closes at once, and the callback is invoked with false.
			Done(false);
		} 
		else 
		{
			Texture tex = www.texture;
			imageParent.renderer.material.mainTexture = tex;
			// Scaling the texture by -1 on both axes flips it horizontally and vertically.
			imageParent.renderer.material.mainTextureScale = new Vector2 (-1, -1);
			// The display size follows the image's pixel size. For example, a 512×256 image gives
			// a scale of 51.2 by 25.6.
			imageParent.transform.localScale = new Vector3(tex.width*.1f, 1f, tex.height*.1f);			
			
			imageParent.SetActive(true);
			loadingText.SetActive(false);
			
			acceptButton.gameObject.SetActive(showAcceptButton);
			closeButton.gameObject.SetActive(true);
		}
	}
		
	private void Close(UIBasicButton button)
	{
		Done(false);
	}
	
	private void Accept(UIBasicButton button)
	{
		Done(true);
	}
	
	/// <summary>
	/// The first press during text animation only clears animatingText. The coroutine then breaks
	/// out and shows the full text, and a second press closes the popup.
	/// </summary>
	private void Done(bool doAction)
	{
		if (waitingToAnimateText)
			return;
		
		if (animatingText)
		{
			animatingText = false;
		}
		else
		{
			gameObject.SetActive(false);
			
			CharacterDisplay.Instance.ShowCharacter(null);
			
			if(onClose != null) 
			{
				onClose(doAction);	
				// The callback is cleared after it runs, so a repeated Done cannot invoke it
				// twice.
				onClose = null;
			}
		}
	}
}
