// Stand-in for Unity's static services: Time, Application, Debug, PlayerPrefs, Input (set by the host), Screen, GUI, Handheld.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_Unscaled;
        public static float time => (float)s_Time;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            double d = (double)(decimal)dt; // 0.02f counts as 0.02, so long runs stay on whole ticks
            frameCount++;
            unscaledDeltaTime = dt;
            s_Unscaled += d;
            deltaTime = dt * timeScale;
            s_Time += d * timeScale;
        }
        internal static void Reset()
        {
            s_Time = s_Unscaled = 0;
            deltaTime = unscaledDeltaTime = 0;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        /// <summary>The env var GAME_DATA_PATH if set, else a folder "SaveData" beside the program.</summary>
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(AppContext.BaseDirectory, "SaveData");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>
        /// Gives the program's own folder with no trailing separator, where Unity gives the game's
        /// data folder (the Assets folder in the editor).
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        // A phone game: it runs as on Android.
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static void Quit() => Engine.Quit();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
        /// <summary>
        /// Draws nothing in this stub, where Unity draws the ray as a line in the editor's Scene
        /// view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    /// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static JObject s_Data;
        static string s_Path;
        static JObject Data
        {
            get
            {
                string p = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Data == null || p != s_Path)
                {
                    s_Path = p;
                    s_Data = File.Exists(p) ? JObject.Parse(File.ReadAllText(p)) : new JObject();
                }
                return s_Data;
            }
        }
        /// <summary>
        /// Each change rewrites the whole file at once, where Unity keeps PlayerPrefs in memory and
        /// writes them to disk on Save or when the application quits.
        /// </summary>
        static void Set(string key, JToken value) { Data[key] = value; Save(); }
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out JToken v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void Save() => File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), Data.ToString());
        internal static void Reset() => s_Data = null;
    }


    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public enum KeyCode { K = 107 }

    /// <summary>Input as the host sets it: SetTouches, SetMouseButton, SetMousePosition, SetKey.
    /// A button or key set down counts as "Down" during the next frame only.</summary>
    public static class Input
    {
        static Touch[] s_Touches = new Touch[0];
        static readonly bool[] s_Mouse = new bool[3], s_MousePrev = new bool[3];
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_KeysPrev = new HashSet<KeyCode>();

        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => (Touch[])s_Touches.Clone();
        public static bool GetMouseButtonDown(int button) => s_Mouse[button] && !s_MousePrev[button];
        public static Vector3 mousePosition { get; private set; }
        public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key) && !s_KeysPrev.Contains(key);

        public static void SetTouches(params Touch[] touches) => s_Touches = touches;
        public static void SetMouseButton(int button, bool down) => s_Mouse[button] = down;
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetKey(KeyCode key, bool down) { if (down) s_Keys.Add(key); else s_Keys.Remove(key); }

        internal static void EndFrame()
        {
            Array.Copy(s_Mouse, s_MousePrev, 3);
            s_KeysPrev.Clear();
            s_KeysPrev.UnionWith(s_Keys);
        }
        internal static void Reset()
        {
            s_Touches = new Touch[0];
            Array.Clear(s_Mouse, 0, 3);
            Array.Clear(s_MousePrev, 0, 3);
            mousePosition = Vector3.zero;
            s_Keys.Clear();
            s_KeysPrev.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
        internal static void Reset() { width = 1920; height = 1080; }
    }

    public static class Handheld
    {
        /// <summary>
        /// Does nothing here, where Unity makes the phone vibrate.
        /// </summary>
        public static void Vibrate() { }
    }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    /// <summary>Draws nothing: keeps the text of each label drawn in the last OnGUI pass.</summary>
    public static class GUI
    {
        public static readonly List<string> labels = new List<string>();
        public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
    }
}
