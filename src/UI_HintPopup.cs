/*
 * Mission popup that runs the base setup, then starts animating the body text at once, passing
 * allowUserDismiss to the text animation.
 */
using UnityEngine;

public class UI_HintPopup : MissionDisplayController
{
    public override void Init(string bodyText, string titleText, string spriteName, ContractStaticProperties rewardContract, 
        bool showCloseButton, float autoCloseSeconds, bool allowUserDismiss)
    {
        base.Init(bodyText, titleText, spriteName, rewardContract, showCloseButton, autoCloseSeconds, allowUserDismiss);
        AnimateText(bodyText, allowUserDismiss);
    }
}
