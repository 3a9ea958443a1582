/*
 * Builds a flat key-to-value table from the ConfigDataStore asset. Init loads the asset, works out
 * the active tag list and groups the entries by tag. It then walks the tags in list order, adding
 * each key the first time a tag supplies it and letting override entries replace earlier values.
 * The tag list is computed once and cached, and getConfigValue and getConfigBooleanValue call Init
 * on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConfigDataStoreReader
{
	private ConfigDataStore store;

	public Dictionary<string, string> internalValues;
	private List<string> cachedAllActiveAndPrivateTags;

	public void Init()
	{
		// Once a store is loaded, later calls return at once, so each reader builds its table only
		// once.
		if(store == null)
		{
			store = ResourceLoader.getAsset<ConfigDataStore>("Debug","ConfigDataStore", false);
		}
		else
		{
			return;
		}
		if(internalValues != null)
			Warning.Log("trying to reinitialize config data store.  probably not good.");

		internalValues = new Dictionary<string, string>();
		getAllActiveAndPrivateTags();


		var taggedKVPairs = new Dictionary<string, List<TagKeyValue>>();
		foreach(var pair in store.taggedKeyValuePairs)
		{
			if(!taggedKVPairs.ContainsKey(pair.Tag))
			{
				taggedKVPairs.Add(pair.Tag,new List<TagKeyValue>());
			}
			taggedKVPairs[pair.Tag].Add(pair);
		}

		var overrideKVPairs = new Dictionary<string, List<TagKeyValue>>();
		foreach(var pair in store.overrideData)
		{
			if(!overrideKVPairs.ContainsKey(pair.Tag))
			{
				overrideKVPairs.Add(pair.Tag,new List<TagKeyValue>());
			}
			overrideKVPairs[pair.Tag].Add(pair);
		}

		var currentTags = getAllActiveAndPrivateTags();
		// Tag order decides ties. With tags A then B both setting key K, A's value stays, but an
		// override under B replaces it.
		foreach( string tag in currentTags )
		{
			var pairs = new List<TagKeyValue>();
			if(taggedKVPairs.ContainsKey(tag))
			{
				pairs = taggedKVPairs[tag];
			}
			foreach(TagKeyValue tagKV in pairs)
			{
				if(!internalValues.ContainsKey(tagKV.Key))
				{
					internalValues.Add(tagKV.Key,tagKV.Value);
				}
			}
			if(overrideKVPairs.ContainsKey(tag))
			{

				pairs = overrideKVPairs[tag];
				foreach(TagKeyValue tagKV in pairs)
				{
					if(!internalValues.ContainsKey(tagKV.Key))
					{
						internalValues.Add(tagKV.Key,tagKV.Value);
					}
					else
					{
						internalValues[tagKV.Key] = tagKV.Value;
					}
				}
			}
		}
	}

	public bool isTagActive(string tag)
	{
	  return getAllActiveAndPrivateTags().Contains(tag);
	}

	public List<string> getAllActiveAndPrivateTags()
	{
		// A tag that starts with '!' removes a tag added earlier in the list, so order matters. A
		// then !A leaves nothing, while !A then A logs a warning and keeps A.
		if(cachedAllActiveAndPrivateTags == null)
		{
			cachedAllActiveAndPrivateTags = new List<string>();
			
			foreach(string tag in store.activeTags)
			{
				if(tag.IndexOf('!') == 0)
				{
					string neggedTag = tag.Substring(1);
					if(cachedAllActiveAndPrivateTags.Contains(neggedTag))
					{
						cachedAllActiveAndPrivateTags.Remove(neggedTag);
					}
					else
					{
						Warning.Log("tag being negated is not in the current list of tags");
					}
				}
				else
				{
					cachedAllActiveAndPrivateTags.Add(tag);
				}
			}

			if(store.usePrivateSettings)
			{
				foreach(string tag in store.privateTags)
				{
					if(tag.IndexOf('!') == 0)
					{
						string neggedTag = tag.Substring(1);
						if(cachedAllActiveAndPrivateTags.Contains(neggedTag))
						{
							cachedAllActiveAndPrivateTags.Remove(neggedTag);
						}
						else
						{
							Warning.Log("tag being negated is not in the current list of tags");
						}
					}
					else
					{
						cachedAllActiveAndPrivateTags.Add(tag);
					}
				}
				cachedAllActiveAndPrivateTags.AddRange(store.privateTags);
			}
		}
		// Returns the cached list itself, so a caller that changes it also changes later results.
		return cachedAllActiveAndPrivateTags;
	}

	public string getConfigValue(string keyName)
	{
		if(internalValues == null)
		{
			Init();
		}
		
		if(internalValues.ContainsKey(keyName))
		{
			return internalValues[keyName];
		}
		return string.Empty;
	}
	public bool getConfigBooleanValue(string keyName)
	{
		if(internalValues == null)
		{
			Init();
		}
		if(internalValues.ContainsKey(keyName))
		{
			var value = internalValues[keyName];

			bool tryParse = true;
			// Only a value that parses as true returns true. Any other value, including false or
			// empty, returns false.
			if(bool.TryParse(value,out tryParse) && tryParse)
			{
				return bool.Parse(internalValues[keyName]);
			}
			else
			{
				Warning.Log("wasn't able to parse boolean value for config key: "+keyName+ " value: (" + value + ")");
				return false;
			}
		}
		return false;
	}
}
