// Stand-in for UnityEngine.Time, Application, Debug and LogType (Unity engine core).
// Time is advanced only by EngineLoop.Step (the host or a test decides the frame length);
// timeScale scales deltaTime and time, 0 pauses them. Application has no player: persistentDataPath
// is a settable folder, Quit only asks the loop to stop, OpenURL only logs the address.
// Debug writes to standard output (Log) and standard error (LogWarning/LogError); no console window,
// no stack traces, no context highlighting.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;
        internal static float s_Time;
        internal static float s_DeltaTime;
        internal static float s_UnscaledTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_FixedTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        private static float s_FixedDeltaTime = 0.02f;

        /// <summary>Seconds of scaled game time this frame (fixedDeltaTime inside FixedUpdate).</summary>
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;

        public static float unscaledDeltaTime => s_UnscaledDeltaTime;

        /// <summary>Scaled game time since the start (the fixed-step time inside FixedUpdate).</summary>
        public static float time => s_InFixedStep ? s_FixedTime : s_Time;

        public static float unscaledTime => s_UnscaledTime;

        public static int frameCount => s_FrameCount;

        public static float fixedDeltaTime
        {
            get => s_FixedDeltaTime;
            set => s_FixedDeltaTime = Math.Max(0.0001f, value);
        }

        public static float timeScale
        {
            get => s_TimeScale;
            set
            {
                if (value < 0f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                s_TimeScale = value;
            }
        }

        internal static void ResetAll()
        {
            s_TimeScale = 1f;
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_FixedDeltaTime = 0.02f;
        }
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Application
    {
        private static string s_PersistentDataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug message (tests may listen).</summary>
        public static event LogCallback logMessageReceived;

        public static bool isPlaying => true;

        /// <summary>The folder for saves. The host and tests point it at a folder of their own;
        /// by default a "PersistentData" folder beside the running program.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_PersistentDataPath))
                    s_PersistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set => s_PersistentDataPath = value;
        }

        private static SystemLanguage? s_SystemLanguage;

        /// <summary>The language the "device" runs in: English unless the host or a test sets another.</summary>
        public static SystemLanguage systemLanguage
        {
            get => s_SystemLanguage ?? SystemLanguage.English;
            set => s_SystemLanguage = value;
        }

        /// <summary>Asks the frame loop to stop (EngineLoop.QuitRequested).</summary>
        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
            Debug.Log("Application.Quit called");
        }

        /// <summary>No browser here: the address is written to the log.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        internal static void RaiseLog(string message, LogType type)
        {
            logMessageReceived?.Invoke(message, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, ToText(message));

        public static void LogFormat(string format, params object[] args)
            => Write(LogType.Log, string.Format(CultureInfo.InvariantCulture, format, args));

        public static void LogWarning(object message) => Write(LogType.Warning, ToText(message));

        public static void LogError(object message) => Write(LogType.Error, ToText(message));

        internal static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString() ?? "null");

        private static string ToText(object message)
        {
            if (message == null) return "Null";
            if (message is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
            return message.ToString();
        }

        private static readonly object s_Lock = new object();

        private static void Write(LogType type, string text)
        {
            lock (s_Lock)
            {
                switch (type)
                {
                    case LogType.Log: Console.Out.WriteLine(text); break;
                    case LogType.Warning: Console.Error.WriteLine("Warning: " + text); break;
                    default: Console.Error.WriteLine((type == LogType.Exception ? "Exception: " : "Error: ") + text); break;
                }
            }
            Application.RaiseLog(text, type);
        }
    }
}
