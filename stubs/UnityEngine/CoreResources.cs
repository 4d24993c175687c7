// Stand-in for UnityEngine.Resources (Unity engine core).
// There are no asset bundles: Load<T>(path) reads "<folder of the running program>/Resources/<path>.json"
// into a new ScriptableObject of type T with JsonUtility (cached: the same path gives the same object);
// a Sprite field of that asset or of its rows (lists) that the JSON leaves empty gets one shared blank
// sprite, as the asset would reference art.
// LoadAll<T>(folder) does so for every .json file under that folder. Prefabs, sprites, fonts and
// materials have no files here: such a request gives what the host/tests put there with
// Resources.Register, else null (as Unity does for a missing path).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Sprite s_BlankArt = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));

        /// <summary>The folder the data files are read from: "Resources" beside the running program.</summary>
        internal static string RootFolder => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Host/tests: makes Load(path) give this object (a prefab GameObject, a sprite, ...).</summary>
        public static void Register(string path, Object asset)
        {
            path = Normalize(path);
            if (asset == null) s_Registered.Remove(path);
            else s_Registered[path] = asset;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        internal static Object Load(string path, Type systemTypeInstance)
        {
            path = Normalize(path);
            if (s_Registered.TryGetValue(path, out Object reg) && Object.IsAlive(reg))
            {
                Object match = Match(reg, systemTypeInstance);
                if (match != null) return match;
            }
            if (!typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) && systemTypeInstance != typeof(Object)) return null;
            string file = Path.Combine(RootFolder, path.Replace('/', Path.DirectorySeparatorChar) + ".json");
            return LoadFile(path, file, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = Normalize(path);
            var list = new List<T>();
            var seen = new HashSet<Object>();
            string prefix = path.Length == 0 ? "" : path + "/";
            foreach (var kv in s_Registered)
            {
                if (!(kv.Key == path || kv.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))) continue;
                if (Match(kv.Value, typeof(T)) is T t && seen.Add(t)) list.Add(t);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
            {
                string dir = Path.Combine(RootFolder, path.Replace('/', Path.DirectorySeparatorChar));
                if (Directory.Exists(dir))
                {
                    var files = new List<string>(Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories));
                    files.Sort(StringComparer.Ordinal);
                    foreach (string f in files)
                    {
                        string rel = Path.GetRelativePath(RootFolder, f);
                        rel = rel.Substring(0, rel.Length - ".json".Length).Replace(Path.DirectorySeparatorChar, '/');
                        if (LoadFile(rel, f, typeof(T)) is T t && seen.Add(t)) list.Add(t);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>Nothing is unloaded here (the loaded data stays cached); kept for the scripts that ask.</summary>
        public static void UnloadUnusedAssets() { }

        internal static void Clear()
        {
            s_Registered.Clear();
            s_Loaded.Clear();
        }

        private static Object LoadFile(string path, string file, Type type)
        {
            if (s_Loaded.TryGetValue(path, out Object cached) && Object.IsAlive(cached) && type.IsInstanceOfType(cached)) return cached;
            if (!File.Exists(file)) return null;
            Type make = type == typeof(Object) || type == typeof(ScriptableObject) || type.IsAbstract ? null : type;
            if (make == null)
            {
                Debug.LogWarning("Resources.Load: no concrete ScriptableObject type to read " + path + " into");
                return null;
            }
            // as with a loaded asset, the fields are filled before Awake/OnEnable run
            var so = (ScriptableObject)Activator.CreateInstance(make, true);
            so.name = Path.GetFileNameWithoutExtension(file);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
            FillArt(so);
            EngineLoop.RegisterScriptableObject(so);
            s_Loaded[path] = so;
            return so;
        }

        /// <summary>The blank sprite in each serialized Sprite field left empty, of the asset and of the rows of its lists.</summary>
        private static void FillArt(object data)
        {
            for (Type t = data.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    object value = f.GetValue(data);
                    if (f.FieldType == typeof(Sprite) && !Object.IsAlive((Object)value)) f.SetValue(data, s_BlankArt);
                    else if (value is IList rows)
                        foreach (object row in rows)
                            if (row != null && row.GetType().Assembly == data.GetType().Assembly) FillArt(row);
                }
        }

        private static Object Match(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            if (asset is Component c && type == typeof(GameObject)) return c.gameObject;
            return null;
        }

        private static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');
    }
}
