using System;
using System.Collections.Generic;

namespace com.sydaza.adapters.facebook
{
	/// <summary>
	/// The Facebook operations the game uses, whatever platform plugin carries them out.
	/// </summary>
	public interface IFacebookAdapter
	{
		void init();
		void login(Action<bool, string> loginSuccessCallbackIn = null);
		string getAccessToken();
		void logout();
		void showDialog(string dialogType, Dictionary<string, string> options);
		bool showFacebookComposer(string message);
		bool showFacebookComposer(string message, string imagePath, string link);
		bool ShareOnFacebook(string message, string image, string url);
	}
}
