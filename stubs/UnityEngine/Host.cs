// Stand-in for the Unity engine: the player loop. Host is not Unity API; the start and the tests drive frames with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        internal static bool s_stepping;
        internal static string s_levelToLoad;
        // The scenes and the type of each one's root object, which the host (or LoadLevel) creates.
        public static readonly Dictionary<string, string> SceneRoots = new Dictionary<string, string> { ["Hub"] = "Hub", ["Portal"] = "Portal", ["Battle"] = "WBGameSceneManager" };
        public static int Frame { get; private set; }
        public static event Action FrameEnded;
        public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
        // Exceptions thrown by messages and coroutines: logged (as the engine does) and kept here.
        public static readonly List<Exception> Errors = new List<Exception>();

        public static void Reset()
        {
            foreach (var go in s_objects.ToArray()) if (go) DestroyNow(go);
            s_objects.Clear(); s_coroutines.Clear(); s_toDestroy.Clear(); Errors.Clear(); s_levelToLoad = null;
            FrameEnded = null;
            Frame = 0;
            Time.Reset(); Input.Reset(); PlayerPrefs.s_values = null; Resources.Reset(); Camera.s_main = null;
            Screen.width = 1024; Screen.height = 768; Screen.dpi = 0;
            Application.systemLanguage = SystemLanguage.English; Application.targetFrameRate = -1; Application.persistentDataPath = null;
        }

        // One frame: Start (before an object's first Update), Update, coroutines, LateUpdate, then the
        // objects destroyed during the frame go away.
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            s_stepping = true;
            for (var todo = ToStart(); todo.Count > 0; todo = ToStart())
                foreach (var b in todo)
                    if (!b.m_started && b && b.enabled && b.gameObject.activeInHierarchy)
                    {
                        b.m_started = true;
                        if (Send(b, "Start") is System.Collections.IEnumerator it) b.StartCoroutine(it);
                    }
            // Unlike Unity's player loop, no FixedUpdate, OnEnable or OnDisable is ever sent.
            Broadcast("Update", null);
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (!co.m_owner || !co.m_owner.gameObject.activeInHierarchy) co.m_done = true;
                else if (co.Ready) co.Advance();
            }
            s_coroutines.RemoveAll(c => c.m_done);
            Broadcast("LateUpdate", null);
            while (s_toDestroy.Count > 0)
            {
                var list = s_toDestroy.ToArray();
                s_toDestroy.Clear();
                foreach (var o in list) if (o) DestroyNow(o);
            }
            Input.EndFrame();
            s_stepping = false;
            LoadPendingLevel();
            Frame++;
            FrameEnded?.Invoke();
        }

        internal static void LoadPendingLevel()
        {
            string name = s_levelToLoad;
            if (name == null) return;
            s_levelToLoad = null;
            foreach (var go in s_objects.ToArray()) if (go && go.transform.parent == null && !go.m_keptOnLoad) DestroyNow(go);
            new GameObject(name).AddComponent(PrefabLoader.FindType(SceneRoots[name]));
        }

        public static void SendApplicationPause(bool paused) => Broadcast("OnApplicationPause", new object[] { paused }, false);
        public static void SendApplicationFocus(bool focused) => Broadcast("OnApplicationFocus", new object[] { focused }, false);

        static List<MonoBehaviour> ToStart() => Live().Where(b => !b.m_started && b.enabled).ToList();

        static List<MonoBehaviour> Live() => s_objects.Where(g => g && g.activeInHierarchy)
            .SelectMany(g => g.m_components.OfType<MonoBehaviour>()).Where(b => b && b.m_awoken).ToList();

        static void Broadcast(string message, object[] args, bool startedOnly = true)
        {
            foreach (var b in Live())
                if (b && b.enabled && b.gameObject.activeInHierarchy && (b.m_started || !startedOnly)) Send(b, message, args);
        }

        internal static object Send(MonoBehaviour b, string message, params object[] args)
        {
            var m = FindMethod(b.GetType(), message, args?.Length ?? 0);
            if (m == null) return null;
            try { return m.Invoke(b, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }

        // A method by name and parameter count (-1: any), private ones and those of base classes too.
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            if (s_methods.TryGetValue((type, name + argc), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && (argc < 0 || x.GetParameters().Length == argc));
            return s_methods[(type, name + argc)] = m;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                go.m_destroyed = true;
                foreach (var child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.m_components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.transform.m_destroyed = true;
                var p = go.transform.m_parent;
                if (p != null) p.m_children.Remove(go.transform);
                s_objects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.m_awoken) Send(b, "OnDestroy");
                c.m_destroyed = true;
                c.gameObject.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }
    }
}
