// Stands in for Unity's engine: Application (levels, platform, paths, log callbacks) and its enums.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback logCallback, logCallbackThreaded;
        static string _persistentDataPath;

        /// <summary>Settable by the host and tests, as are the other device facts below.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get; set; }
        /// <summary>
        /// This stub always reports true, whereas Unity reports false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string dataPath { get { return AppContext.BaseDirectory; } }

        public static string persistentDataPath
        {
            // Unity's path is read-only, but here a setter lets the host move it. Each read also
            // creates the folder, which by default is PersistentData under the app's base
            // directory.
            get { Directory.CreateDirectory(_persistentDataPath ?? (_persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData"))); return _persistentDataPath; }
            set { _persistentDataPath = value; }
        }

        public static string loadedLevelName { get; internal set; } = "";
        public static bool isLoadingLevel { get; internal set; }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Every URL OpenURL was asked to open, in order; nothing is opened.</summary>
        public static readonly List<string> openedURLs = new List<string>();

        public static void LoadLevel(string name) { Engine.LoadLevel(name); }
        public static void OpenURL(string url) { openedURLs.Add(url); }
        public static void Quit() { Engine.quitRequested = true; }
        public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
        public static void RegisterLogCallbackThreaded(LogCallback handler) { logCallbackThreaded = handler; }

        internal static void Reset()
        {
            logCallback = logCallbackThreaded = null;
            loadedLevelName = "";
            isLoadingLevel = runInBackground = false;
            targetFrameRate = -1;
            openedURLs.Clear();
        }
    }
}
