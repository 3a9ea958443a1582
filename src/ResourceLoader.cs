/*
 * Loads ScriptableObject assets from Unity Resources by folder and name. getAsset uses the path as
 * given, while getItem and getAllItems put Definitions in front of it. A missing asset, or one of
 * another type, comes back null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResourceLoader
{
    public static T getAsset<T>(string folderName, string itemName, bool trackLoadTime = true) where T : ScriptableObject
    {
        var resourceString = folderName + "/" + itemName;
        var o = Resources.Load(resourceString, typeof(T));
        return (o as T);
    }

    public static T getItem<T>(string folderName, string itemName) where T : ScriptableObject
    {
        var resourceString = "Definitions/" + folderName + "/" + itemName;
        var o = Resources.Load(resourceString, typeof(T));
        return (o as T);
    }

    public static T[] getAllItems<T>(string folderName = "") where T : ScriptableObject
    {
        string path = "Definitions/" + folderName;
        // With no folder given, the path is Definitions with no trailing slash.
        if (folderName == string.Empty) path = "Definitions";
        var rawLoadedItems = Resources.LoadAll(path, typeof(T)) as UnityEngine.Object[];
        List<T> loadedItemList = new List<T>();

        foreach (var i in rawLoadedItems)
        {
            // Anything that is not of type T is logged and left out.
            if (i is T)
            {
                loadedItemList.Add(i as T);
            }
            else
            {
                D.Log("looked at irrelevant item");
            }
        }

        return loadedItemList.ToArray();
    }
}
