// Stand-in for the Unity engine (log, application, player prefs, screen), not the engine: written from this game's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception e) => Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace ?? "");

        static void Write(object message, LogType type, string stack = "")
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}" + (stack.Length > 0 ? "\n" + stack : ""));
            Application.Raise(text, stack, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// This is always true in this stub; in Unity it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>Ends the start's run (StandIn.QuitRequested).</summary>
        public static void Quit() => StandIn.QuitRequested = true;
        internal static void Raise(string c, string s, LogType t) => logMessageReceived?.Invoke(c, s, t);
        internal static void StandInReset() => logMessageReceived = null;
    }

    /// <summary>Values live in memory; Save writes them to a file that the next run loads. The file is
    /// UNITY_STANDIN_PREFS when that variable is set, else playerprefs.txt under the user's config folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;

        static string FilePath => Environment.GetEnvironmentVariable("UNITY_STANDIN_PREFS") is string p && p.Length > 0 ? p
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity-standin", "playerprefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) _values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                return _values;
            }
        }

        public static float GetFloat(string key, float fallback = 0f)
            => Values.TryGetValue(key, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : fallback;
        public static int GetInt(string key, int fallback = 0)
            => Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : fallback;
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            var lines = new List<string>();
            foreach (var kv in Values) lines.Add(kv.Key + "\t" + kv.Value);
            File.WriteAllLines(FilePath, lines);
        }

        /// <summary>A new run of the player: what was saved is read again on first use.</summary>
        internal static void StandInReset() => _values = null;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width, height;
    }

    /// <summary>The player keeps its window size and mode between runs, through the player prefs.</summary>
    public static class Screen
    {
        /// <summary>
        /// Width and height come from the player prefs here, not from a real window as in Unity.
        /// </summary>
        public static int width => PlayerPrefs.GetInt("standin.screen.width", 1920);
        public static int height => PlayerPrefs.GetInt("standin.screen.height", 1080);
        public static FullScreenMode fullScreenMode
        {
            get => (FullScreenMode)PlayerPrefs.GetInt("standin.screen.mode", (int)FullScreenMode.FullScreenWindow);
            set => PlayerPrefs.SetInt("standin.screen.mode", (int)value);
        }
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? (fullScreenMode == FullScreenMode.Windowed ? FullScreenMode.FullScreenWindow : fullScreenMode) : FullScreenMode.Windowed;
        }
        /// <summary>A few fixed display modes.</summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 800, height = 600 }, new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 },
            new Resolution { width = 2560, height = 1440 },
        };
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            PlayerPrefs.SetInt("standin.screen.width", w); PlayerPrefs.SetInt("standin.screen.height", h);
            fullScreenMode = mode;
        }
    }
}
