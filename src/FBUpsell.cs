/*
 * Offers a Facebook login prompt once, tracked in PlayerPrefs, unless a development setting
 * suppresses it or the player has logged into Facebook before.
 */
using UnityEngine;
using System;

public class FBUpsell : MonoBehaviour {

	public static void doFBUpsell(string message, Action<bool> complete) {
		if (DevelopmentSettings.getConfigurationBooleanSetting("suppressFacebookLogin"))
			return;

		if (Model.modelIsAvailable && Model.model.currentPlayer != null && Model.model.currentPlayer.userHasLoggedIntoFBEver)
			return;

		// The flag is saved before the dialog shows, so the prompt never repeats; skipped paths
		// never call complete.
		if (PlayerPrefs.GetInt("Facebook_Upsell_Done", 0) == 0) {
			PlayerPrefs.SetInt("Facebook_Upsell_Done", 1);
			EtcWrapper.ShowYesNo("Log into Facebook", "Please log in to facebook to blow up your friends!", (bool clickedOk) => {
				if (clickedOk) {
					Services.serverFBLoginCallReturnAfterFBLogin(complete);
				} else {
					if (complete != null)
						complete(false);
				}
			});
		}
	}
}
