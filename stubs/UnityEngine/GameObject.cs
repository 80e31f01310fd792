// Stand-in for the Unity engine: GameObject, Component, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isPrefab;
        internal bool m_keptOnLoad;

        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeInHierarchy => m_activeSelf && !m_isPrefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Renderer renderer => GetComponent<Renderer>();

        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool prefab)
        {
            this.name = name; m_isPrefab = prefab;
            transform = new Transform { m_gameObject = this };
            m_components.Add(transform);
            if (!prefab) Host.s_objects.Add(this);
        }

        /// <summary>
        /// Only Awake is ever sent here: unlike Unity, neither this nor Behaviour.enabled sends
        /// OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            if (value) WakeTree();
        }

        // Awake for every component of the tree that is active and not yet awake.
        internal void WakeTree()
        {
            if (!activeInHierarchy) return;
            foreach (var c in m_components.ToArray()) if (c is MonoBehaviour mb) mb.Wake();
            foreach (var child in transform.m_children.ToArray()) child.gameObject.WakeTree();
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Wake();
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => m_components.Where(c => c is T && c).Cast<T>().ToArray();
        public T[] GetComponentsInChildren<T>()
        {
            var r = new List<T>();
            Collect(this, r);
            return r.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> r)
        {
            if (!go.activeInHierarchy) return;
            r.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.m_children) Collect(child.gameObject, r);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken, m_started;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal void Wake()
        {
            if (m_awoken) return;
            m_awoken = true;
            Host.Send(this, "Awake");
        }

        /// <summary>
        /// Runs even on an inactive object up to its first yield, where Unity logs an error and
        /// runs nothing; Host.Step then ends it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { m_owner = this };
            co.m_stack.Push(routine);
            Host.s_coroutines.Add(co);
            co.Advance();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Host.FindMethod(GetType(), methodName, -1);
            return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    // A running coroutine: a stack of iterators (nested IEnumerators run inside their parent).
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal float m_wakeTime;
        internal Coroutine m_waitFor;
        internal bool m_done;
        internal int m_lastFrame = -1;

        internal void Advance()
        {
            m_lastFrame = Host.s_stepping ? Host.Frame : Host.Frame - 1;
            try { Run(); }
            catch (Exception e) { m_done = true; Host.Report(e); }
        }

        void Run()
        {
            while (!m_done)
            {
                var it = m_stack.Peek();
                if (!it.MoveNext())
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) m_done = true;
                    continue;
                }
                var y = it.Current;
                if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
                if (y is WaitForSeconds w) m_wakeTime = Time.time + w.m_seconds;
                if (y is Coroutine c) m_waitFor = c;
                return;
            }
        }

        internal bool Ready => m_lastFrame != Host.Frame && Time.time + 1e-4f >= m_wakeTime && (m_waitFor == null || m_waitFor.m_done);
    }
}
