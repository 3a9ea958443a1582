/*
 * Exposes config values and tags through static methods backed by one ConfigDataStoreReader,
 * created on first use. The cached settings dictionary is the reader's own table, and
 * getActiveTags returns the reader's cached tag list. So the debug setters change what later
 * lookups return without rebuilding anything.
 */
using System;
using System.Collections.Generic;


public class DevelopmentSettings
{
	static ConfigDataStoreReader configAssetReader;

	private static Dictionary<string, string> _cachedDevelopmentSettings;
	
	static void initDevelopmentSettings()
	{
		if(configAssetReader == null)
		{
			configAssetReader = new ConfigDataStoreReader();
			configAssetReader.Init();

			_cachedDevelopmentSettings = configAssetReader.internalValues;
		}
	}
	
	public static bool isTagActive(string tag)
	{
		return getActiveTags().Contains(tag);
	}

	public static List<string> getActiveTags()
	{
		if(configAssetReader == null)
		{
			configAssetReader = new ConfigDataStoreReader();
			configAssetReader.Init();
			
			_cachedDevelopmentSettings = configAssetReader.internalValues;
		}

		return configAssetReader.getAllActiveAndPrivateTags();
	}

	/// <summary>
	/// getActiveTags is called here so that the reader and its table exist before they are written.
	/// </summary>
	public static void DEBUG_SET_KEY_VALUE(string key, string value)
	{
		getActiveTags();
		if(_cachedDevelopmentSettings.ContainsKey(key))
		{
			_cachedDevelopmentSettings[key] = value;
		}
		else
		{
			_cachedDevelopmentSettings.Add(key,value);
		}
	}

	/// <summary>
	/// Edits the reader's cached tag list in place, so isTagActive sees the tag at once; config
	/// values are not recomputed.
	/// </summary>
	public static void DEBUG_SET_TAG(string key)
	{
		getActiveTags();
		if(getActiveTags().Contains("!"+key))
		{
			getActiveTags().Remove("!"+key);
		}
		if(!getActiveTags().Contains(key))
		{
			getActiveTags().Add(key);
		}
	}

	
	static public string getConfigurationSetting(string settingName)
	{
		initDevelopmentSettings();

		if( _cachedDevelopmentSettings.ContainsKey (settingName) )
		{
			return _cachedDevelopmentSettings[settingName];
		}
		
		return string.Empty;
	}

	public static bool getConfigurationBooleanSetting(string settingName)
	{
		// Only the exact lowercase string "true" counts; "True" or "1" returns false.
		if(getConfigurationSetting(settingName) == "true")
			return true;
		return false;
	}

	public static bool getConfigurationBooleanSetting(DevelopmentSettingTypes settingName)
	{
		return getConfigurationBooleanSetting(settingName.ToString());
	}

	public static string getConfigurationSetting(DevelopmentSettingTypes settingName)
	{
		return getConfigurationSetting(settingName.ToString());
	}
}
