/*
 * Keeps up to 50 downloaded textures keyed by URL and evicts the least recently used.
 * getTextureForUrl returns a cached texture and refreshes its recency, or returns null and starts
 * a download through onPictureUrlEncountered. pendingImages stops duplicate downloads while the
 * loadImage coroutine runs, and loadImage only caches responses whose content-type header is PNG
 * or JPEG. AddImageToCache stamps each stored URL, then CleanCache drops the entries with the
 * oldest stamps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Orderedness of LRU.
/// This is based on assumption that C# SortedLists maintain their sort order as you add/remove key-value pairs.
/// </summary>
public class PictureUrlManager
{
    private static PictureUrlManager instance;
    private HashSet<string> pendingImages;
    private Dictionary<string, Texture2D> imageCache;
    /// <summary>
    /// Keys are access stamps and values are URLs, so index 0 is always the least recently used.
    /// IncrementImage removes a URL's old entry first, so each URL appears only once.
    /// </summary>
    private SortedList<int, string> imageLruList;
    private const int maxCacheImages = 50;
    private int accessIncrement;

    public PictureUrlManager() {
        pendingImages = new HashSet<string>();
        imageCache = new Dictionary<string, Texture2D>();
        imageLruList = new SortedList<int, string>();
        accessIncrement = 0;
    }

    public static PictureUrlManager GetInstance()
    {
        if (instance == null)
        {
            instance = new PictureUrlManager();
        }

        return instance;
    }


    /// <summary>
    /// Pre-increment makes the first stamp 1, and stamps only rise, so a new key never collides
    /// with an existing one.
    /// </summary>
    private int GetNextIncrement()
    {
        return ++accessIncrement;
    }

    private void AddImageToCache(string pictureUrl, Texture2D image) {
        // Add/modify the image in the cache
        if (imageCache.ContainsKey(pictureUrl)) {
            // Reuses the cached Texture2D object so that references handed out earlier show the
            // new pixels; Apply uploads the copied pixels.
            Texture2D previousImage = imageCache[pictureUrl];
            previousImage.Resize(image.width, image.height);
            previousImage.SetPixels(image.GetPixels());
            previousImage.Apply();
        }
        else {
            imageCache.Add(pictureUrl, image);
        }

        // Place the image in the head of the LRU
        IncrementImage(pictureUrl);
        CleanCache();
    }

    private void CleanCache() {
        // With 51 entries, one pass removes index 0, the smallest stamp, from both the list and
        // the dictionary, which leaves 50.
        while (imageLruList.Count > maxCacheImages) {
            string oldestPictureUrl = imageLruList.Values[0];
            imageCache.Remove(oldestPictureUrl);
            imageLruList.RemoveAt(0);
        }
    }

    private void IncrementImage(string pictureUrl) {
        // Linear scan by value, because the list is keyed by stamp and not by URL.
        int i = imageLruList.IndexOfValue(pictureUrl);
        if (i != -1) {
            imageLruList.RemoveAt(i);
        }

        imageLruList.Add(GetNextIncrement(), pictureUrl);
    }

    public void onPictureUrlEncountered(string pictureUrl) {
        // Kick off thread to download the image
        if (!String.IsNullOrEmpty(pictureUrl)
                && !(pictureUrl.Contains("gif"))
                && !(pictureUrl.Contains(".GIF"))
                && !imageCache.ContainsKey(pictureUrl)
                && !pendingImages.Contains(pictureUrl)) {
            Debug.Log("Spawning load image.  -- pictureUrl:'" + pictureUrl + "'");
            pendingImages.Add(pictureUrl);
            // The coroutine runs on a MonoBehaviour host because this plain class cannot start
            // coroutines itself.
            SimpleWaitAFrameThenCallback.instance.StartCoroutine(loadImage(pictureUrl));
        } 
    }

    IEnumerator loadImage(string pictureUrl) {
        WWW www = null;
        try {
            Debug.Log("Loading image.  -- pictureUrl:'" + pictureUrl + "'");
            www = new WWW(pictureUrl);
        }
        catch (Exception e) {
            Debug.Log("Error loading pictureUrl:'" + pictureUrl + "' error:'" + e + "'");
            // Clearing the pending mark lets a later request try the URL again.
            pendingImages.Remove(pictureUrl);
            yield break;
        }
        yield return www;

        do
        { } while (!www.isDone);

        // Make sure this is an image that is a supported format
        bool isValid = false;
        // The break keeps isValid true once a matching header is found. Otherwise the last header
        // checked leaves it false.
        foreach (KeyValuePair<string,string> entry in www.responseHeaders)
        {
            if ((entry.Key.Trim() == "CONTENT-TYPE") 
                    && ((entry.Value.Trim() == "image/png") || ((entry.Value.Trim() == "image/jpeg")))) {
                isValid = true;
                break;
            }
            else {
                isValid = false;
            }
        }

        if (isValid) {
            Debug.Log("Image loaded.  -- pictureUrl:'" + pictureUrl + "'");
            AddImageToCache(pictureUrl, www.texture);
        } else {
            Debug.Log("Image is not JPG or PNG.  No image loaded.  -- pictureUrl:'" + pictureUrl + "'");
        }
        // Runs after either outcome, so a rejected URL is neither cached nor pending and will be
        // fetched again on its next request.
        pendingImages.Remove(pictureUrl);
        www.Dispose();
    }

    public Texture2D getTextureForUrl(string pictureUrl) {
        // Validate
        if (pictureUrl == null || pictureUrl.Length <= 0) {
            return null;
        }

        Debug.Log("Returning image for pictureUrl:'" + pictureUrl + "'");
        if (imageCache.ContainsKey(pictureUrl)) {
            IncrementImage(pictureUrl);
            return imageCache[pictureUrl];
        } else if (pendingImages.Contains(pictureUrl)) {
            Debug.Log("Image not yet loaded for pictureUrl:'" + pictureUrl + "'");
            return null;
        }

        Debug.Log("No image to return for pictureUrl:'" + pictureUrl + "'");
        // Callers get null now and must ask again after the download finishes to get the texture.
        onPictureUrlEncountered(pictureUrl);
        return null;
    }


}
