/*
 * Plays the UI_ButtonClick sound through AudioController each time OnActivate runs, whatever
 * checked state it receives.
 */
using UnityEngine;

public class UI_NotificationToggle : MonoBehaviour
{
    private const string audioItemOnClick = "UI_ButtonClick";

    UICheckbox checkbox;

    private void OnEnable() 
    {
   
	}
    
    private void OnDisable()
    {
        
	}

	private void OnActivate(bool bChecked)
	{
		if (!string.IsNullOrEmpty (audioItemOnClick)) {
            AudioController.Play( audioItemOnClick );
        }
    }
}
