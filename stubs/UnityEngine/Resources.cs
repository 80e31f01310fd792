// Stand-in for the Unity engine: Resources.Load over the files under Host.ResourcesRoot.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        // <path>.prefab: a prefab (inactive template); <path>.txt: a TextAsset; another file of that base
        // name or a path under Textures/: a blank placeholder Texture named by its path; else null.
        public static Object Load(string path)
        {
            if (s_cache.TryGetValue(path, out var o)) return o;
            var file = Path.Combine(Host.ResourcesRoot, path);
            var dir = Path.GetDirectoryName(file);
            if (File.Exists(file + ".prefab")) o = PrefabLoader.Load(file + ".prefab", root => s_cache[path] = root);
            else if (File.Exists(file + ".txt")) o = new TextAsset(File.ReadAllText(file + ".txt")) { name = Path.GetFileName(path) };
            else if (path.StartsWith("Textures/") || Directory.Exists(dir) && Directory.GetFiles(dir, Path.GetFileName(file) + ".*").Length > 0)
                o = new Texture(path);
            return s_cache[path] = o;
        }

        // Nothing to free: the loaded assets stay cached until Host.Reset.
        public static void UnloadUnusedAssets() { }

        internal static void Reset() => s_cache.Clear();
    }
}
