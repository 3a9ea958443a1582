/*
 * Full-screen mission shout-out: Init stores the body text and shows the character sprite.
 * Show(true) registers a back-button handler, blurs and pauses, and stamps the panel in before
 * typing out the text. Show(false) removes the back-button handler, hides the character and stops
 * coroutines. While the popup is visible, a coroutine keeps its handler at the top of the
 * back-button stack, so the back button closes it.
 */
using UnityEngine;
using System;
using System.Collections;

public class UI_LargeShoutOut : MissionDisplayController
{
    public GameObject animationParent;
    
    public float animationTime = 0.3f;

    private string bodyTextToAnimate;
    private bool showing;
    
    public override void Init(string bodyText, string titleText, string spriteName, ContractStaticProperties rewardContract, 
        bool showCloseButton, float autoCloseSeconds, bool allowUserDismiss = false)
    {
            
        base.Init(bodyText, titleText, spriteName, rewardContract, showCloseButton, autoCloseSeconds, allowUserDismiss);
        // The text is kept for AnimateIn rather than animated here, because the label is cleared
        // and only filled once the stamp-in effect finishes.
        bodyTextToAnimate = bodyText;
        CharacterDisplay.Instance.ShowCharacter(spriteName);
    }

    public void BackButtonAction()
    {
        Show(false);
    }

    public override void Show(bool show)
    {
        base.Show(show);

        if (show)
        {
            InputManager.Instance.PushBackButtonAction(BackButtonAction);
            StartCoroutine(whereIsBackButton());

            gameObject.SetActive(true);
            AnimateIn();
        }
        else
        {
            InputManager.Instance.PopBackButtonAction(BackButtonAction);
            CharacterDisplay.Instance.ShowCharacter(null);

            // This also ends whereIsBackButton, so a hidden popup stops re-pushing its handler.
            StopAllCoroutines();
        }

        BlurAndPause.Show(show, null);
    }

    private IEnumerator whereIsBackButton()
    {
        yield return null; // make sure we run after we are added, or removed from the BackButton stack
        float startTime = Time.time;
        var contains = InputManager.Instance.OnBackButton.Contains(BackButtonAction);
        // The loop ends once the handler leaves the stack, for example after Show(false) pops it,
        // or after 5 seconds; it re-checks every 0.3 seconds.
        while (contains && startTime + 5.0f > Time.time) // 5 seconds is a lot of time to synchronize this...I don't see it ever taking longer than a frame
        {
            contains = InputManager.Instance.OnBackButton.Contains(BackButtonAction);
            var index = InputManager.Instance.OnBackButton.IndexOf(BackButtonAction);
            var totalCount = InputManager.Instance.OnBackButton.Count;

            Spam.Log("Back button : + " + contains + " index: " + index + " total count " + totalCount + " is last" + (index == totalCount - 1));

            // if I'm not last (on top) then make me last
            if (contains && index != totalCount - 1)
            {
                InputManager.Instance.PopBackButtonAction(BackButtonAction);
                InputManager.Instance.PushBackButtonAction(BackButtonAction);
            }

            yield return new WaitForSeconds(0.3f);
            contains = InputManager.Instance.OnBackButton.Contains(BackButtonAction);
        }

        Spam.Log("End of where is back button " + contains + " and time " + Time.time + " starttime " + startTime);
    }
    
    void AnimateIn()
    {
        // Show activates the object right before calling this, so the check passes on that path.
        if( gameObject.activeSelf )
        {
            bodyLabel.text = string.Empty;
            
            EffectsUIController.Animate( animationParent,
                                        EffectsUIController.EffectType.StampIn,
                                        animationTime, ( go )=>
                                        {
                                            AnimateText( bodyTextToAnimate, false );
                    
                                        });
        }
    }
}
