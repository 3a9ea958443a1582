/*
 * Holds config data as an asset: an ordered tag list and tag/key/value entries, which the reader
 * turns into one key-value table. The private tags and private override values are fixed here, and
 * each read gives a new empty list. The private-settings flag always reads false and ignores
 * writes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ConfigDataStore : ScriptableObject
{
	public List<string> activeTags;
	public List<string> privateTags{ get{ return getPrivateTags();}}
	public List<TagKeyValue> taggedKeyValuePairs;
	public List<TagKeyValue> overrideData{get{ return getPrivateOverrideValues();}}
	public static List<string> getPrivateTags()
	{
		List<string> output = new List<string>();
		return output;
	}

	public static List<TagKeyValue> getPrivateOverrideValues()
	{
		List<TagKeyValue> output = new List<TagKeyValue>();
		return output;
	}


	public bool usePrivateSettings
	{
		get{ return false;}
		set{ }
	}
}

[Serializable]
public class TagKeyValue
{
	public string Tag;
	public string Key;
	public string Value;
}

[Serializable]
public class SetOfConfigValues
{
	public string Tag;
	public KeyValuePair<string,string> configValues;
}
