/*
 http://developer.apple.com/library/ios/#documentation/Twitter/Reference/TWTweetComposeViewControllerClassRef/Reference/Reference.html 
 */

namespace com.sydaza.adapters.facebook
{
	class TwitterAdapter
	{
		public static TwitterAdapter instance = new TwitterAdapter();

		/// <summary>
		/// Returns false for every input without posting anything; image and url default to null.
		/// </summary>
		public bool postTwitterMessage(string message, string image = null, string url = null)
		{
			return false;
		}
	}
}
