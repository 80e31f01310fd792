// Stand-in for the Unity engine: reads the plain-text prefabs that Resources.Load returns.
//
// PREFAB TEXT FORMAT (file.prefab, UTF-8, one statement per line; lines starting with # and blank lines are ignored)
//   object <Name>                 starts a GameObject; the first one is the prefab root
//   parent = <Name>               (object-level) parent object inside this prefab (default: the root; the root has none)
//   layer = <layer name> | active = false   (object-level)
//   component <TypeName>          adds a component; type found by simple or full name in the loaded assemblies
//   <field> = <value>             sets a field (public or private, incl. base classes) or settable property of the
//                                 last component; an object-level key names a field only if that component has one
//   <field>.<sub> = <value>       sets a sub-field of a class or struct field (a null class field is created first)
// Values: 1, 2.5 | true/false | enum member name | (x, y, z) Vector3 | prefab:Prefabs/Path (that prefab via
//   Resources.Load, or its root's component of the field's type) | object:<Name> (an object of this prefab, or its
//   component of the field's type) | [v1, v2, ...] array of any of these but a Vector3 or an array.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PrefabLoader
    {
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        static readonly string[] s_objectKeys = { "parent", "layer", "active" };

        // Builds the template tree; registered(root) runs before the field values are resolved, so a prefab may name itself.
        public static GameObject Load(string file, Action<GameObject> registered)
        {
            var objects = new Dictionary<string, GameObject>();
            var fields = new List<Action>();
            GameObject root = null, go = null;
            Component comp = null;
            int n = 0;
            foreach (var raw in File.ReadAllLines(file))
            {
                n++;
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var where = file + ":" + n + ": ";
                if (line.StartsWith("object "))
                {
                    go = new GameObject(line.Substring(7).Trim(), true);
                    objects[go.name] = go; comp = null;
                    if (root == null) root = go; else go.transform.SetParent(root.transform, false);
                    continue;
                }
                if (go == null) throw new FormatException(where + "statement before the first object");
                if (line.StartsWith("component "))
                {
                    var type = FindType(line.Substring(10).Trim()) ?? throw new FormatException(where + "unknown component " + line);
                    comp = type == typeof(Transform) ? go.transform : (Component)Activator.CreateInstance(type, true);
                    if (comp != go.transform) { comp.m_gameObject = go; go.m_components.Add(comp); }
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) throw new FormatException(where + "expected <field> = <value>");
                string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                var obj = go;
                if (s_objectKeys.Contains(key) && (comp == null || Member(comp.GetType(), key) == null))
                {
                    if (key == "parent") fields.Add(() => obj.transform.SetParent(objects[value].transform, false));
                    else if (key == "layer") obj.layer = LayerMask.NameToLayer(value);
                    else obj.m_activeSelf = bool.Parse(value);
                    continue;
                }
                if (comp == null) throw new FormatException(where + "field before any component");
                var target = comp;
                fields.Add(() =>
                {
                    try { SetPath(target, key.Split('.'), 0, value, objects); }
                    catch (Exception e) when (!(e is FormatException)) { throw new FormatException(where + e.Message, e); }
                });
            }
            registered?.Invoke(root);
            foreach (var f in fields) f();
            return root;
        }

        static void SetPath(object target, string[] path, int i, string value, Dictionary<string, GameObject> objects)
        {
            var m = Member(target.GetType(), path[i]) ?? throw new FormatException("no field " + path[i] + " in " + target.GetType().Name);
            var f = m as FieldInfo; var p = m as PropertyInfo;
            var type = f != null ? f.FieldType : p.PropertyType;
            object v;
            if (i == path.Length - 1) v = Parse(value, type, objects);
            else
            {
                v = (f != null ? f.GetValue(target) : p.GetValue(target)) ?? Activator.CreateInstance(type, true);
                SetPath(v, path, i + 1, value, objects);
            }
            if (f != null) f.SetValue(target, v); else p.SetValue(target, v);
        }

        static MemberInfo Member(Type t, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, all);
                if (f != null) return f;
                var p = t.GetProperty(name, all);
                if (p != null && p.CanWrite) return p;
            }
            return null;
        }

        internal static Type FindType(string name)
        {
            if (s_types.TryGetValue(name, out var t)) return t;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                t = types.FirstOrDefault(x => typeof(Component).IsAssignableFrom(x) && (x.FullName == name || x.Name == name));
                if (t != null) break;
            }
            if (t != null) s_types[name] = t;
            return t;
        }

        static object Parse(string s, Type type, Dictionary<string, GameObject> objects)
        {
            s = s.Trim();
            if (s.StartsWith("prefab:")) return Pick(Resources.Load(s.Substring(7).Trim()), type);
            if (s.StartsWith("object:")) return Pick(objects[s.Substring(7).Trim()], type);
            if (s.StartsWith("["))
            {
                var elem = type.GetElementType();
                var items = s.Substring(1, s.Length - 2).Split(',').Select(x => Parse(x, elem, objects)).ToList();
                var a = Array.CreateInstance(elem, items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            if (s.StartsWith("("))
            {
                var c = s.Substring(1, s.Length - 2).Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                return new Vector3(c[0], c[1], c[2]);
            }
            if (type.IsEnum) return Enum.Parse(type, s);
            return Convert.ChangeType(s, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        static object Pick(Object o, Type type) => o is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : o;
    }
}
