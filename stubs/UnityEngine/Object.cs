// Stand-in for the Unity engine: UnityEngine.Object (fake null, Instantiate, Destroy, Find).
#pragma warning disable SYSLIB0050 // reads the Serializable/NonSerialized flags, as the engine does
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value; } }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o == null ? m_destroyed : o is Object b && this == b;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return Clone(go);
            if (original is Component c) return Clone(c.gameObject).m_components[c.gameObject.m_components.IndexOf(c)];
            // Only GameObjects and Components clone here; Unity also instantiates other Object
            // types such as ScriptableObjects.
            throw new ArgumentException("Instantiate: cannot clone " + original);
        }

        // Clones the tree (new objects are scene objects) and copies component fields the way the
        // engine serializes them: references into the tree go to the clones, arrays, Lists and
        // [Serializable] classes are copied, other class values (dictionaries, delegates...) keep the
        // clone's own initial value. Then wakes the clones.
        static GameObject Clone(GameObject root)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(root, null, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src && !(src is Transform))
                    CopyFields(src, pair.Value, map);
            copy.name = root.name + "(Clone)";
            copy.WakeTree();
            return copy;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(src.GetType()))
                if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && Copy(f.GetValue(src), map, out var v)) f.SetValue(dst, v);
        }

        static bool Copy(object v, Dictionary<Object, Object> map, out object r)
        {
            r = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var n)) r = n; return true; }
            var t = v.GetType();
            if (v is Array a)
            {
                var b = (Array)a.Clone();
                for (int i = 0; i < b.Length; i++) if (Copy(a.GetValue(i), map, out var e)) b.SetValue(e, i);
                r = b; return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var b = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (var e in (System.Collections.IList)v) b.Add(Copy(e, map, out var c) ? c : null);
                r = b; return true;
            }
            if ((t.Attributes & TypeAttributes.Serializable) == 0 || (t.Namespace ?? "").StartsWith("System") || typeof(Delegate).IsAssignableFrom(t)) return false;
            r = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, r, map);
            return true;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            // The tag is not copied, so clones are always "Untagged"; Unity copies the tag.
            var go = new GameObject(src.name, false) { layer = src.layer, m_activeSelf = src.m_activeSelf };
            map[src] = go; map[src.transform] = go.transform;
            var t = go.transform; var st = src.transform;
            t.m_localPosition = st.m_localPosition; t.m_localRotation = st.m_localRotation; t.m_localScale = st.m_localScale;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            foreach (var c in src.m_components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_gameObject = go; go.m_components.Add(n); map[c] = n;
            }
            foreach (var child in st.m_children) CloneTree(child.gameObject, t, map);
            return go;
        }

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        public static void Destroy(Object obj) { if (obj) Host.s_toDestroy.Add(obj); }
        public static void DestroyImmediate(Object obj) { if (obj) Host.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target) { ((target as Component)?.gameObject ?? (GameObject)target).m_keptOnLoad = true; }

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type)
        {
            var r = new List<Object>();
            foreach (var go in Host.s_objects.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) r.Add(go);
                r.AddRange(go.m_components.Where(c => c && type.IsInstanceOfType(c)));
            }
            return r.ToArray();
        }
    }
}
