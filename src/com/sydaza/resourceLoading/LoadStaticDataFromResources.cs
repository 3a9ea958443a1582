/*
 * Loads all static game data from Resources in a coroutine that yields between steps, so the work
 * is spread over several frames. Results are collected in a local DataNeededToFinishLoading and
 * assigned to dataToLoad only as the last step, so a caller polling dataToLoad keeps seeing its
 * earlier value until every part is loaded. The loads run in a fixed order: item property folders
 * first, then shop, curve, configuration, gift, tuning, bucket, login-bonus and translation data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.sydaza.resourceLoading
{
	class LoadStaticDataFromResources
	{
		public StaticDataLoader.DataNeededToFinishLoading dataToLoad;
		public LoadStaticDataFromResources()
		{
		}
		
		public IEnumerator loadFromResources()
		{
			// Defers all loading until the frame after the coroutine is started.
			yield return null;
			StaticDataLoader.DataNeededToFinishLoading localCopyOfWhatWeAreLoading = new StaticDataLoader.DataNeededToFinishLoading();//this is so that another thread doesn't get a half full data structure


			if (DevelopmentSettings.getActiveTags().Contains("TestAssetLoading"))
			{
				// GetTotalMemory(true) forces a garbage collection before measuring, and only runs
				// when the debug tag is active.
				Spam.Log("total memory before loading: "+System.GC.GetTotalMemory(true));
			}
			localCopyOfWhatWeAreLoading.items = new List<ItemStaticProperties>();


			// All five folders feed one items list in this order, with a frame yielded before each
			// folder.
			List<string>  listOfItemFoldersToLoad = new List<string>
			{
				"BuildingStaticProperties",
				"UnitStaticProperties",
				"MetaItemStaticProperties",
				"EquipmentStaticProperties",
				"AllianceSpecStaticProperties"
			};

			foreach (string folderName in listOfItemFoldersToLoad)
			{
				yield return null;
				localCopyOfWhatWeAreLoading.items.AddRange(ResourceLoader.getAllItems<ItemStaticProperties>(folderName));
			}

			localCopyOfWhatWeAreLoading.shops = ResourceLoader.getAllItems<ShopPlacementConfiguration>("ShopPlacementConfiguration");


			localCopyOfWhatWeAreLoading.levelCurve = ResourceLoader.getItem<LevelCurve>("LevelCurve", "LevelCurve");

			localCopyOfWhatWeAreLoading.missionCurves = ResourceLoader.getItem<MissionCurveManager>("Missions", "_MissionCurveManager");
			localCopyOfWhatWeAreLoading.baseDef= ResourceLoader.getItem<BaseDefinition>("BaseConfiguration", "BaseDefinition");
			localCopyOfWhatWeAreLoading.tips= ResourceLoader.getItem<LoadingTips>("BaseConfiguration", "LoadingTips");
			localCopyOfWhatWeAreLoading.socials = ResourceLoader.getItem<SocialMessages>("BaseConfiguration", "SocialMessages");

			localCopyOfWhatWeAreLoading.giftTables = ResourceLoader.getAllItems<GiftTableConfiguration>("GiftTableConfiguration");
			localCopyOfWhatWeAreLoading.currencyTuningDefinition = ResourceLoader.getItem<CurrencyTuningDefinition>("TuningValues", "CurrencyTuningDefinition");

			localCopyOfWhatWeAreLoading.bucketDef = ResourceLoader.getItem<BucketDefinition>("Bucket", "BucketConfig");
			localCopyOfWhatWeAreLoading.dailyLoginBonus = ResourceLoader.getItem<DailyLoginBonusDefinition> ("DailyLoginBonus", "DailyLoginBonusDefinition");

			// The loaded translation tables are copied into a new list.
			localCopyOfWhatWeAreLoading.TranslationTables = new List<ItemTranslationTable>(ResourceLoader.getAllItems<ItemTranslationTable>("ItemTranslationTable"));
			yield return null;
			if (DevelopmentSettings.isTagActive("TestAssetLoading"))
			{
				Spam.Log("total memory one frame loading: "+System.GC.GetTotalMemory(true));
			}

			yield return null;
			if (DevelopmentSettings.isTagActive("SlowLoadStates"))
			{
				// A debug tag adds a 3 s delay before the data is published.
				yield return new WaitForSeconds(3.0f);
			}

			// Assigning here, after every step, is what keeps partial data from being seen.
			dataToLoad = localCopyOfWhatWeAreLoading;
		}
	}
}
