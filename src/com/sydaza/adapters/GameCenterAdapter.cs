/*
 * Provides a shared instance whose login, achievement, score and UI methods all have empty bodies,
 * so every call returns with no effect and TryToLogin never runs its callback.
 */
using System;
using com.sydaza;
using UnityEngine;

namespace com.sydaza.adapters
{
	class GameCenterAdapter
	{
		public static GameCenterAdapter instance = new GameCenterAdapter();

		public void TryToLogin(Action<bool> afterLoginTry = null){}

		public void ReportAchievementProgressIfAuthenticated(string whatIsProgressing, float percentComplete)
		{
		}

		public void ReportScore(long score, string scoreName)
		{
		}
		
		public void ShowAchievementsUI()
		{
		}

		public void SaveScore(long score)
		{
		}
	}
}
