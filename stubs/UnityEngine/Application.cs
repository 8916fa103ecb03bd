// Stand-in for Unity: Application, Time, Debug, Screen, Input, Cursor and PlayerPrefs.
// Settings (environment variables): UNITY_PERSISTENT_DATA_PATH (default ~/.local/share/Academy),
// UNITY_DEBUG_BUILD=1 for a development build.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public class Application
    {
        public static bool isPlaying
        {
            get { return true; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Academy");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url)
        {
            // Only writes the address to standard output; Unity opens it in the system's browser.
            Console.WriteLine("[OpenURL] " + url);
        }

        public static void Quit()
        {
            // Only sets a flag for the host loop to read; Unity ends the player.
            Engine.quitRequested = true;
        }
    }

    public class Time
    {
        public static float deltaTime { get { return Engine.deltaTime; } }
        public static float time { get { return Engine.time; } }
        /// <summary>
        /// Both follow the simulated clock, so they equal Time.time here; in Unity, unscaled time
        /// ignores timeScale and realtimeSinceStartup follows the wall clock.
        /// </summary>
        public static float unscaledTime { get { return Engine.time; } }
        public static float realtimeSinceStartup { get { return Engine.time; } }
    }

    public static class Debug
    {
        public static bool isDebugBuild
        {
            get { return Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD") == "1"; }
        }

        // Every error and exception logged since the player started (tests read it).
        public static readonly List<string> errors = new List<string>();

        public static void Log(object message)
        {
            Console.Error.WriteLine("[Log] " + message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("[Warning] " + message);
        }

        public static void LogError(object message)
        {
            errors.Add(Convert.ToString(message));
            Console.Error.WriteLine("[Error] " + message);
        }

        public static void LogException(Exception exception)
        {
            errors.Add(exception.ToString());
            Console.Error.WriteLine("[Exception] " + exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    public class Screen
    {
        /// <summary>
        /// The size is fixed at 1280 by 720; Unity reports the real window or display size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public class Cursor
    {
        public static bool visible { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    // No touch screen here: the host types lines instead.
    public class Input
    {
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
    }

    // Kept in PlayerPrefs.txt under the persistent data path, one "key=kind:value" a line.
    public class PlayerPrefs
    {
        private static Dictionary<string, string> s_values;
        private static string s_path;

        private static Dictionary<string, string> Values()
        {
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
            if (s_values == null || s_path != path)
            {
                s_path = path;
                s_values = new Dictionary<string, string>();
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path))
                    {
                        int split = line.IndexOf('=');
                        if (split > 0)
                            s_values[line.Substring(0, split)] = line.Substring(split + 1);
                    }
                }
            }
            return s_values;
        }

        public static int GetInt(string key, int defaultValue)
        {
            string value;
            return Values().TryGetValue(key, out value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string value;
            return Values().TryGetValue(key, out value) ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values()[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value)
        {
            Values()[key] = value.ToString("R", CultureInfo.InvariantCulture);
        }

        internal static void Forget()
        {
            s_values = null;
        }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in Values())
                lines.Add(pair.Key + "=" + pair.Value);
            File.WriteAllLines(s_path, lines);
        }
    }
}
