/*
 * Offers a shared instance where registration, cancelling and the ID lookup do nothing or return
 * empty values; only scheduling reaches Etcetera's Android notification call.
 */
using System;
using System.Collections;
using UnityEngine;

namespace com.sydaza.adapters
{
	class NotificationServiceAdapter
	{
		public static NotificationServiceAdapter instance = new NotificationServiceAdapter();

		public void RegisterForNotifications()
		{
		}

		public ArrayList GetAllNotifications()
		{
			return new ArrayList();
		}

		public void CancelAllLocalNotifications()
		{

		}

		public void ScheduleLocalNotification(DateTime timeToSchedule, string messageText, string soundNameIn, string titleText = null)
		{
			// convert the requested time from local time to utc time then make it into seconds from now
			var utcTimeToSchedule = timeToSchedule.ToUniversalTime();
			// The cast truncates toward zero: a time 90.7 seconds ahead gives 90, and a time
			// already past gives a negative count.
			long secondsFromNow = (long)utcTimeToSchedule.Subtract(DateTime.UtcNow).TotalSeconds;

			// messageText fills both of the last two arguments.
			EtceteraAndroid.scheduleNotification(secondsFromNow, titleText, messageText, messageText);
		}

		public String NotificationServicesID()
		{
			return string.Empty;
		}
	}
}
