// Stand-in for the Unity engine: Time, Screen, Application, Input, PlayerPrefs, Debug and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        internal static void Advance(float dt) { deltaTime = dt; time += dt; }
        internal static void Reset() { deltaTime = 0; time = 0; }
    }

    public struct Resolution
    {
        public int width;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1024;
        public static int height { get; set; } = 768;
        public static float dpi { get; set; }
        public static Resolution currentResolution => new Resolution { width = width };
    }

    public enum SystemLanguage { English, French, German, Spanish }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        // The device's data folder, set by the host (Host.Reset: none).
        public static string persistentDataPath { get; set; }

        // At the end of the frame (at once outside one): the scene's objects go, those kept with
        // DontDestroyOnLoad stay, and the named scene's root object is made (Host.SceneRoots).
        public static void LoadLevel(string name)
        {
            Host.s_levelToLoad = name;
            if (!Host.s_stepping) Host.LoadPendingLevel();
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly bool[] s_buttons = new bool[3];
        static Touch[] s_touches = new Touch[0];
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static readonly HashSet<string> s_keysDown = new HashSet<string>();

        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButton(int button) => s_buttons[button];
        public static int touchCount => s_touches.Length;
        public static Touch GetTouch(int index) => s_touches[index];
        /// <summary>
        /// An axis never set gives 0 here, where Unity throws an ArgumentException for an axis not
        /// set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out var v) ? v : 0;
        /// <summary>
        /// Any key name is accepted here, where Unity throws an ArgumentException for an unknown
        /// one.
        /// </summary>
        public static bool GetKeyDown(string name) => s_keysDown.Contains(name);

        // Host side.
        public static void SetMouseButton(int button, bool down) => s_buttons[button] = down;
        public static void SetTouches(params Touch[] touches) => s_touches = touches;
        public static void SetAxis(string name, float value) => s_axes[name] = value;
        public static void SetKeyDown(string key) => s_keysDown.Add(key);

        internal static void EndFrame()
        {
            s_keysDown.Clear();
        }
        internal static void Reset()
        {
            Array.Clear(s_buttons, 0, 3);
            s_touches = new Touch[0]; s_axes.Clear(); s_keysDown.Clear(); mousePosition = Vector3.zero;
        }
    }

    // Kept in the file PlayerPrefs.txt of Application.persistentDataPath (read at the first use after
    // Host.Reset, written at each change, as a device keeps them), in memory only while there is no folder.
    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> s_values;
        static string FilePath => Application.persistentDataPath == null ? null : Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static Dictionary<string, int> Values => s_values ??= File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(a => a[0], a => int.Parse(a[1])) : new Dictionary<string, int>();

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            if (FilePath == null) return;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, s_values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("Log: " + message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
