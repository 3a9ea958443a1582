/*
 * Provides the helpers around loading static data: a no-op modification loader for when CSV
 * loading is off, a downloader that fetches the CSV bytes with Unity's WWW, and a writer that
 * saves those bytes to a file. The downloader must have startCSVDownload called before its
 * getCSVDownload coroutine is yielded on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

internal class StubDataModificationLoader : IStaticDataModificationLoader
{
    public string dataUrl { get; set; }
    public string dataHash { get; set; }
    public StaticDataLoader.DataNeededToFinishLoading dataToModify { get; set;  }

    public string ImportPath { get; private set; }
    public bool ImportAllBalanceData(string fpath = null, bool test = false)
    {
        // Reporting false tells the caller that no balance data was imported.
        return false;
    }

    public void setup()
    {
    }

    public IEnumerator blockForModifiedData()
    {
        // This yields a single frame, so a coroutine waiting on it resumes on the next frame.
        yield return null;
    }
}

internal class CSVDataDownloader
{
    private WWW download;
    /// <summary>
    /// This stays null when the download fails, so callers check it to tell success from failure.
    /// </summary>
    public byte[] dataReturned;

    public string dataUrl { get; set; }
    public string dataHash { get; set; }

    public void startCSVDownload()
    {
        D.Log("Downloading CSV Data: " + dataUrl);
        // The request starts as soon as the WWW is constructed; getCSVDownload only waits for it
        // to finish.
        download = new WWW(dataUrl);
    }

    public IEnumerator getCSVDownload()
    {
        // If startCSVDownload was never called, this yields a null request, which waits one frame
        // before the warning below is logged.
        yield return download;

        // this could be slow so we want to yield the coroutine we're running
        if (download != null)
        {
            if (download.error == null)
            {
                Debug.Log("Downloaded");
                dataReturned = download.bytes;
            }
            //else download.error != null ; do nothing we failed
        }
        else
        {
            Warning.Log("Download is null");
        }
    }
}

internal class WriteToFileHelper
{
    public string filePath { get; set; }
    public bool writeDataToFile(byte[] data)
    {
        // An empty or missing payload is rejected before any file is opened, so an existing file
        // is not truncated.
        if (data == null || data.Length < 1)
        {
            Error.Log("CSV data we tried to save was null or empty");
            return false;
        }

        try
        {
            Warning.Log("saving csv to file");
            // FileMode.Create makes a new file or overwrites an existing one at filePath.
            FileStream fileStream = new FileStream(filePath, FileMode.Create);
            fileStream.Write(data, 0, data.Length);
            fileStream.Flush();
            fileStream.Close();
            Warning.Log("Saved csv to file");
            return true;
        }
        catch (Exception e)
        {
            // Any I/O error is logged and turned into a false return instead of being thrown.
            D.Log("Exception trying to save downloaded live data locally:" + e.Message);
        }
        return false;
    }
}
