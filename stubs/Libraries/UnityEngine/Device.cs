// Stands in for Unity's engine: the device facts (SystemInfo, Screen) and Input. Settable by the host
// and tests; input reports nothing unless a test sets it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>Stable for a given Application.persistentDataPath.</summary>
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(Application.persistentDataPath)))).ToLowerInvariant(); }
        }
        public static string deviceModel { get; set; } = "Stand-in Device";
        public static string deviceName { get; set; } = Environment.MachineName;
        public static string operatingSystem { get; set; } = RuntimeInformation.OSDescription;
        public static string processorType { get; set; } = RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        /// <summary>
        /// This is a fixed 512 unless a test sets it, and is not read from any device.
        /// </summary>
        public static int graphicsMemorySize { get; set; } = 512;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class Input
    {
        /// <summary>What a test presses: the *Down/*Up sets last one frame; held buttons stay until removed.</summary>
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static readonly HashSet<int> mouseButtons = new HashSet<int>(), mouseButtonsDown = new HashSet<int>(), mouseButtonsUp = new HashSet<int>();
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButton(int button) { return mouseButtons.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return mouseButtonsDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return mouseButtonsUp.Contains(button); }
        /// <summary>
        /// An axis name that was never set gives 0 here, whereas Unity throws for an axis that is
        /// not set up in its input manager.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }

        internal static void EndFrame() { keysDown.Clear(); mouseButtonsDown.Clear(); mouseButtonsUp.Clear(); }

        internal static void Reset()
        {
            EndFrame();
            mouseButtons.Clear();
            axes.Clear();
            mousePosition = Vector3.zero;
            touches = new Touch[0];
        }
    }
}
