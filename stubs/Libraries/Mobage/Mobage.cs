// Stands in for the Mobage SDK (sign-in, social, remote notifications, Bank billing). No network and no account:
// calls answer as an offline device would (Failure with an Error; logging out succeeds locally). The Bank's catalog
// has every product asked for; billing answers unpaid: only a test may make a debit complete, by setting
// BankDebit.TestPaymentsSucceed.
using System;

namespace Mobage
{
	public enum ServerEnvironment { Sandbox, Production }
	public enum SimpleAPIStatus { Success, Failure }
	public enum CancelableAPIStatus { Success, Failure, Cancelled }
	public enum TransactionState { New, Authorized, Completed, Canceled }

	public class Error
	{
		public int code;
		public string description, localizedDescription;

		internal static Error Offline()
		{
			return new Error { code = -1, description = "offline", localizedDescription = "The service cannot be reached." };
		}

		public override string ToString() { return "Error " + code + ": " + description; }
	}

	public class User { public string nickname; }

	public class ItemData
	{
		public string itemId, name, longDescription, imageUrl, originPriceLabel, originCurrencyLabel;
		public int price, originPrice;
		public bool itemForCash;
	}

	public class BillingItem
	{
		public ItemData item;
		public int quantity;
	}

	public class Transaction
	{
		public string transactionId;
		public TransactionState state;
	}

	public static class Mobage
	{
		public static void initializeMobageWithStandardParameters(ServerEnvironment env, string appName, string version, string consumerKey, string consumerSecret) { }
	}

	public static class SocialService
	{
		public static void showBalanceButton(int x, int y, int width, int height, Action<SimpleAPIStatus, Error> onComplete)
		{
			onComplete?.Invoke(SimpleAPIStatus.Failure, Error.Offline());
		}

		public static void hideBalanceButton() { }

		public static void showCommunityUI() { }

		public static void executeLogin(Action<CancelableAPIStatus, Error> onComplete)
		{
			onComplete?.Invoke(CancelableAPIStatus.Failure, Error.Offline());
		}

		public static void executeLogout(Action<SimpleAPIStatus, Error> onComplete)
		{
			onComplete?.Invoke(SimpleAPIStatus.Success, null);
		}
	}

	public static class People
	{
		public static void getCurrentUser(Action<SimpleAPIStatus, Error, User> onComplete)
		{
			onComplete?.Invoke(SimpleAPIStatus.Failure, Error.Offline(), null);
		}
	}

	public static class Auth
	{
		public static void authorizeToken(string requestToken, Action<SimpleAPIStatus, Error, string> onComplete)
		{
			onComplete?.Invoke(SimpleAPIStatus.Failure, Error.Offline(), null);
		}
	}

	public static class RemoteNotification
	{
		public static void setRemoteNotificationsEnabled(bool enabled, Action<SimpleAPIStatus, Error> onComplete)
		{
			onComplete?.Invoke(SimpleAPIStatus.Failure, Error.Offline());
		}
	}

	public static class BankInventory
	{
		/// <summary>The catalog holds the item for each product id asked for.</summary>
		public static void getItemForId(string itemId, Action<SimpleAPIStatus, Error, ItemData> onComplete)
		{
			onComplete?.Invoke(SimpleAPIStatus.Success, null, new ItemData { itemId = itemId, name = itemId });
		}
	}

	public static class BankDebit
	{
		/// <summary>Off by default; only a test sets it, to have debits complete.</summary>
		public static bool TestPaymentsSucceed;
		static int lastId;

		public static void createTransactionForItem(ItemData item, int quantity, string comment, Action<CancelableAPIStatus, Error, Transaction> onComplete)
		{
			if (onComplete == null) return;
			if (TestPaymentsSucceed)
				onComplete(CancelableAPIStatus.Success, null, new Transaction { transactionId = "test-" + ++lastId, state = TransactionState.Completed });
			else
				onComplete(CancelableAPIStatus.Failure, Error.Offline(), null);
		}
	}
}
