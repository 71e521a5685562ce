// Stand-in for UnityEngine's Resources.Load and AssetBundle (the engine is not rebuilt): the game's art is missing, so loading gives blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public static partial class Resources
    {
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(GameObject)); }

        /// <summary>A blank 1x1 texture for a texture; else a prefab placeholder (one per path): a GameObject named after the path's last part,
        /// holding the component of that name if there is one, whose serialized component fields each get a child holding an empty component of their type.
        /// Placeholders sit under an inactive root, as prefabs sit outside the scene: their copies made by Instantiate come alive.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            var name = path.Substring(path.LastIndexOf('/') + 1);
            if (typeof(Texture).IsAssignableFrom(systemTypeInstance)) return new Texture2D(1, 1) { name = name };
            if (systemTypeInstance != typeof(GameObject) && !typeof(Component).IsAssignableFrom(systemTypeInstance)) return null;
            if (!Loaded.TryGetValue(path, out var go) || go == null) Loaded[path] = go = Placeholder(name);
            return systemTypeInstance == typeof(GameObject) ? go : go.GetComponent(systemTypeInstance);
        }

        static readonly Dictionary<string, GameObject> Loaded = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
        static GameObject _holder; // inactive root keeping placeholders out of the running scene

        static GameObject Placeholder(string name)
        {
            if (_holder == null) { _holder = new GameObject("Resources (loaded)"); _holder.SetActive(false); }
            var go = new GameObject(name);
            go.transform.SetParent(_holder.transform, false);
            if (!Types.TryGetValue(name, out var type))
                Types[name] = type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType);
            if (type == null) return go;
            var c = go.AddComponent(type);
            for (var t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.FieldType != typeof(Transform) && f.GetValue(c) == null)
                    {
                        var child = new GameObject(f.Name);
                        child.transform.SetParent(go.transform, false);
                        f.SetValue(c, child.AddComponent(f.FieldType));
                    }
            return go;
        }
    }
}
