// Stands in for Unity's engine: Debug (log to the console and to the registered log callbacks),
// LogType and StackTraceUtility.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        [ThreadStatic] static bool inCallback;

        public static bool isDebugBuild { get; set; }

        public static void Log(object message) { Write(LogType.Log, message, null); }
        /// <summary>
        /// The context is dropped in these overloads, whereas Unity uses it to select the object in
        /// the editor when the message is clicked.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message, null); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }
        public static void LogError(object message) { Write(LogType.Error, message, null); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message, null); }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        /// <summary>
        /// This does nothing here, whereas Unity pauses the editor.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine((type == LogType.Log ? "" : type + ": ") + text + (type == LogType.Exception ? "\n" + stackTrace : ""));
            if (inCallback || (Application.logCallback == null && Application.logCallbackThreaded == null)) return;
            stackTrace = stackTrace ?? StackTraceUtility.ExtractStackTrace();
            inCallback = true;
            try
            {
                Application.logCallback?.Invoke(text, stackTrace, type);
                Application.logCallbackThreaded?.Invoke(text, stackTrace, type);
            }
            catch (Exception e) { Console.Out.WriteLine("Exception in a log callback: " + e); }
            finally { inCallback = false; }
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return new System.Diagnostics.StackTrace(1, false).ToString(); }
    }
}
