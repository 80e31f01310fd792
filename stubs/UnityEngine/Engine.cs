// Stand-in for the Unity engine: Time, Screen, Application, Input, PlayerPrefs, Debug and attributes.
using System;
using System.Collections.Generic;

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
        public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out var v) ? v : 0;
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

    // Kept in memory for the life of the process (Host.Reset clears it).
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static bool HasKey(string key) => s_values.ContainsKey(key);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => s_values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => s_values[key] = value;
        public static void DeleteAll() => s_values.Clear();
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
