using System.Collections.Generic;
using UnityEngine;

public class UI_VolumeSlider : MonoBehaviour
{
	public List<string> categoriesToModify = new List<string>();
	public string audioItemOnDrop = string.Empty;
	
	private UISlider slider;
    
	private void OnEnable()
	{
		// With no categories the slider isn't looked up, so OnDisable also skips unsubscribing.
		if(categoriesToModify.Count == 0)
		{
			return;
		}
		
		slider = GetComponent<UISlider>();
		
		// Just use the first category as the default volume
		slider.sliderValue = AudioController.GetCategoryVolume(categoriesToModify[0]);
		
		// Normally OnPress is supposed to work, but I can't get it to. So get them this way.
		UIEventListener sliderListener = UIEventListener.Get(slider.thumb.gameObject);
		
		// The handler is added on every enable and removed on every disable so the subscriptions
		// stay balanced.
		sliderListener.onPress += OnSliderPress;
	}

	private void OnDisable()
	{
		if(slider == null)
		{
			return;
		}
		
		UIEventListener sliderListener = UIEventListener.Get(slider.thumb.gameObject);
		sliderListener.onPress -= OnSliderPress;
	}
	
	// Can't use UIEventListener because of a bug with UISlider, and really can't delete these fields - at least
	// one has a method bound to it in a prefab.
	public void OnSliderChange(float sliderValue) 
    {
		if(categoriesToModify.Count == 0)
		{
			return;
		}
		
        // Each category is written both to the player settings and to the audio controller.
        foreach(string s in categoriesToModify)
		{
			// This way, volumes will never be out of sync the next time the game is opened.
			Player player = Model.model.currentPlayer;
			
            switch(s)
			{
			case "Music":
				player.musicVolume = sliderValue;
				break;
				
			case "SFX":
			// SFX and Ambience share the same player volume setting.
			case "Ambience":
				player.sfxVolume = sliderValue;
				break;
			case "UI":
				player.uiVolume = sliderValue;
				break;
			}
			
			AudioController.SetCategoryVolume(s, sliderValue);
        }
    }
	
	private void OnSliderPress(GameObject go, bool pressed)
	{
		// The drop sound plays on release only, not while dragging.
		if(!pressed)
		{
			if(!string.IsNullOrEmpty(audioItemOnDrop))
			{
				AudioController.Play(audioItemOnDrop);
			}
		}
	}
}
