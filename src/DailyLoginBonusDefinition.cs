/*
 * Runs the daily login bonus from the player's comma-separated dailyLoginBonus string of server
 * ticks, client ticks, reward day and streak. CheckDailyLoginBonus parses it, compares the saved
 * client date with the local clock, then advances, keeps or resets to the last milestone. On a new
 * day it rewrites the string, grants the current day's reward and caches up to eight upcoming
 * rewards.
 */
using UnityEngine;
using System;

[Serializable]
public class DailyLoginBonusDefinition : ScriptableObject
{
	[BalancedExport]
	public DailyBonus[] rewards;

	/// <summary>
	/// Saved and current client times more than 50 hours apart force a reset instead of advancing.
	/// </summary>
	private static long DLB_TOLERANCE = new TimeSpan(50, 0, 0).Ticks;	//50 hrs, disconnect protection

	private static int MAX_REWARD_PREVIEWS = 7;
	
	/// <summary>
	/// Member order gives each field's index in the split string, and the member count must equal
	/// the field count or the data resets.
	/// </summary>
	private enum DLB
	{
		LastServerTicks,
		LastClientTicks,
		CurrentDay,
		Streak
	}

	public static void CheckDailyLoginBonus(long currentServerTicks)
	{
		bool newDay = false;
		bool reset = false;

		long savedServerTicks = 0;
		long savedClientTicks = 0;
		int savedDayStreak = 0;
		int savedStreakCount = 0;

		if (String.IsNullOrEmpty(Model.model.currentPlayer.dailyLoginBonus))
		{
			newDay = true;
			reset = true;
		}
		else
		{
			string[] values = Model.model.currentPlayer.dailyLoginBonus.Split(','); 
			
			if ( values == null || values.Length != Enum.GetValues(typeof(DLB)).Length)
			{
				reset = true;
			} 
			else 
			{
				if ( !long.TryParse(values[(int)DLB.LastServerTicks], out savedServerTicks) )
				{
					reset = true;
				}
				if ( !long.TryParse(values[(int)DLB.LastClientTicks], out savedClientTicks) )
				{
					reset = true;
				}
				if ( !int.TryParse(values[(int)DLB.CurrentDay], out savedDayStreak) )
				{
					reset = true;
				}
				if ( !int.TryParse(values[(int)DLB.Streak], out savedStreakCount) )
				{
					reset = true;
				}
			}
			newDay = reset;
		}

		// Past the final reward the streak wraps: with ten rewards and a milestone only at index
		// 6, saved day 9 becomes 6 here and 7 after the reset below.
		if ( savedDayStreak >= Model.dailyLoginBonus.rewards.Length - 1 )
		{
			reset = true;
			newDay |= new DateTime( savedClientTicks ).Date < DateTime.Now.Date;
			savedDayStreak = GetLastMilestone( Model.dailyLoginBonus.rewards.Length - 1 );
		}


		if ( ! reset )
		{
			DateTime savedDateTime = new DateTime( savedClientTicks );
			// Only a calendar-date change matters; a saved time ahead of now within tolerance
			// rewrites the times but keeps day and streak and grants nothing.
			DateTime currentDateTime = new DateTime( DateTime.Now.Ticks );

			// A new day is detected by calendar date change.
			if ( currentDateTime.Date != savedDateTime.Date )
			{
				//Login entry sequence starting here
				if (savedClientTicks > currentDateTime.Ticks)
				{
					//User saved clock is ahead of present
					if (savedDateTime.Subtract(currentDateTime).Ticks > DLB_TOLERANCE)
					{
						//user pushed ahead too much
						newDay = true;
						reset = true;
					}
					else
					{
						//roll with it
						Model.model.currentPlayer.dailyLoginBonus = currentServerTicks.ToString() + "," + DateTime.Now.Ticks.ToString() + "," + savedDayStreak.ToString() + "," + savedStreakCount.ToString();
					}
				}
				else if (currentDateTime.Subtract(savedDateTime).Ticks > DLB_TOLERANCE)
				{
					//user pushed back too much
					newDay = true;
					reset = true;
				}
				else
				{
					//everything is valid
					newDay = true;
					// A valid date change advances both counters, e.g. day 3 and streak 3 become 4
					// and 4.
					savedDayStreak++;
					savedStreakCount++;
				}
			}
		}

		//reset to the last milestone, save as previous + 1
		if ( reset )
		{
			// With a milestone at 3, day 5 resets to 4; with none, day becomes 0 and is not
			// incremented.
			savedStreakCount = 0;
			savedDayStreak = GetLastMilestone(savedDayStreak);
			if ( savedDayStreak > 0 )
				savedDayStreak++;
		}

		Model.model.currentPlayer.dlbCurrentDay = savedDayStreak;
		Model.model.currentPlayer.dlbStreak = savedStreakCount;

		if ( newDay )
		{
			Model.model.currentPlayer.gotNewDailyBonusThisSync = true;
			Model.model.currentPlayer.dailyLoginBonus = currentServerTicks.ToString() + "," + DateTime.Now.Ticks.ToString() + "," + savedDayStreak.ToString() + "," + savedStreakCount.ToString();

			bool distributeReward = true;
			Model.model.cachedDailyBonus.Clear();

			// The inclusive bound gives up to eight entries, e.g. days 4 to 11; only the first
			// grants a reward.
			for ( int i = savedDayStreak; i <= savedDayStreak + MAX_REWARD_PREVIEWS; ++i )
			{
				if ( i < 0 || i >= Model.dailyLoginBonus.rewards.Length )
				{
					break;
				}

				DailyBonus curReward = Model.dailyLoginBonus.rewards[i];

				if ( distributeReward )
				{
					distributeReward = false;

					ItemStaticProperties props;
					if (Model.dictionaryOfStaticProperties.TryGetValue(curReward.itemID, out props))
					{
						Model.model.currentPlayer.GiveContractReward(props, props.Reward, 1, false);
					}
					else
					{
						//missing reward!
						FlurryEvent.LogSoftError ("Daily Login Bonus Failed", "Missing Item: " + curReward.itemID);
						// Stops before caching anything, though the saved string and new-day flag
						// are already set.
						break;
					}
				}

				var newReward = new ServerDailyBonusObject();
				newReward.day = (SerializableLong) i;
				newReward.isMilestone = curReward.isMilestone;
				newReward.item = curReward.itemID;
				Model.model.cachedDailyBonus.Add(newReward);
			}
		}
	}

	/// <summary>
	/// Returns the highest milestone index from currentDay down to 1, or 0 when none exists or
	/// currentDay is out of range.
	/// </summary>
	public static int GetLastMilestone(int currentDay)
	{
		if ( currentDay <= 0 || currentDay >= Model.dailyLoginBonus.rewards.Length )
		{
			return 0;
		}

		for (int i = currentDay; i > 0; --i)
		{
			DailyBonus milestone = Model.dailyLoginBonus.rewards[i];
			if (milestone != null && milestone.isMilestone)
				return i;
		}

		return 0;
	}

}
