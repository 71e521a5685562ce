// Stand-in for UnityEngine's Resources.Load, TextAsset and AssetBundle (the engine is not rebuilt): files of the Resources folder next to the program; the missing art gives blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        /// <summary>The names of the assets it holds: its file lists them, one a line.</summary>
        internal string[] assetNames = new string[0];
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    /// <summary>A file of a Resources folder (.bytes or .txt), as raw bytes or UTF-8 text.</summary>
    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
    }

    public static partial class Resources
    {
        /// <summary>The Resources folder on disk: "Resources" next to the program.</summary>
        static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(GameObject)); }

        /// <summary>A TextAsset from the Resources folder (null when there is no file); a blank 1x1 texture for a texture; else a prefab placeholder (one per path): a GameObject named after the path's last part,
        /// holding the component of that name if there is one (else the component asked for), whose serialized component fields each get a child holding an empty component of their type, and whose serialized arrays are empty.
        /// Placeholders sit under an inactive root, as prefabs sit outside the scene: their copies made by Instantiate come alive.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            var name = path.Substring(path.LastIndexOf('/') + 1);
            if (systemTypeInstance == typeof(TextAsset))
            {
                var file = new[] { ".bytes", ".txt" }.Select(e => Path.Combine(Folder, path + e)).FirstOrDefault(File.Exists);
                return file != null ? new TextAsset { name = name, bytes = File.ReadAllBytes(file) } : null;
            }
            if (typeof(Texture).IsAssignableFrom(systemTypeInstance)) return new Texture2D(1, 1) { name = name };
            if (systemTypeInstance != typeof(GameObject) && !typeof(Component).IsAssignableFrom(systemTypeInstance)) return null;
            if (!Loaded.TryGetValue(path, out var go) || go == null) Loaded[path] = go = Layout(path, Placeholder(name, systemTypeInstance));
            return systemTypeInstance == typeof(GameObject) ? go : go.GetComponent(systemTypeInstance);
        }

        static readonly Dictionary<string, GameObject> Loaded = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
        static GameObject _holder; // inactive root keeping placeholders out of the running scene

        static Type ComponentType(string name)
        {
            if (!Types.TryGetValue(name, out var type))
                Types[name] = type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType);
            return type;
        }

        // The prefab's layout from Resources/PATH.layout if there is one: per line a path of children below the prefab
        // (a missing child is made, or moved there from the prefab's top level; "." is the prefab) and the names of the components it gets,
        // whose empty serialized fields are filled as a placeholder's are;
        // or "PATH MEMBER = VALUE..." (or COMPONENT.MEMBER): a field or property of a component at PATH set, as the editor sets it, to a child's path,
        // a prefab's Resources path after "@", or a literal (a number, text, numbers for a vector, the name of a blank animation clip, or
        // "Field:value,Field:value" for a plain serialized object); several values make an array or list.
        static GameObject Layout(string path, GameObject go)
        {
            var layout = Path.Combine(Folder, path + ".layout");
            if (!File.Exists(layout)) return go;
            foreach (var words in File.ReadAllLines(layout).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0 && !w[0].StartsWith("#")))
            {
                var at = go.transform;
                foreach (var part in words[0].Split('/').Where(p => p != "."))
                {
                    var next = at.Find(part) ?? go.transform.Find(part) ?? new GameObject(part).transform;
                    next.SetParent(at, false);
                    at = next;
                }
                if (words.Length > 2 && words[2] == "=") { Assign(go, at, words[1], words.Skip(3).ToArray()); continue; }
                foreach (var type in words.Skip(1).Select(ComponentType))
                    Fill(at.GetComponent(type) ?? at.gameObject.AddComponent(type), at.gameObject);
            }
            return go;
        }

        static void Assign(GameObject root, Transform at, string member, string[] values)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var dot = member.IndexOf('.'); // "Component.Member": that component's member, where two have one of that name
            var component = dot < 0 ? null : member.Substring(0, dot);
            member = member.Substring(dot + 1);
            foreach (var c in at.GetComponents<Component>().Where(c => component == null || c.GetType().Name == component))
            {
                var field = c.GetType().GetField(member, all);
                var property = field == null ? c.GetType().GetProperty(member, all) : null;
                var type = field?.FieldType ?? property?.PropertyType;
                if (type == null || (property != null && !property.CanWrite)) continue;
                object value;
                if (type == typeof(Vector2) || type == typeof(Vector3))
                {
                    var n = values.Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    value = type == typeof(Vector2) ? (object)new Vector2(n[0], n[1]) : new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f);
                }
                else if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var items = values.Select(v => Value(root, v, element)).ToArray();
                    var array = Array.CreateInstance(element, items.Length);
                    Array.Copy(items, array, items.Length);
                    value = type.IsArray ? array : Activator.CreateInstance(type, array);
                }
                else value = Value(root, string.Join(" ", values), type);
                if (field != null) field.SetValue(c, value); else property.SetValue(c, value);
                return;
            }
            throw new ArgumentException("layout: no member " + member + " at " + at.name);
        }

        static object Value(GameObject root, string text, Type type)
        {
            Object found = null;
            if (type == typeof(AnimationClip)) return new AnimationClip { name = text }; // a blank clip of that name
            if (text.StartsWith("@")) found = Load(text.Substring(1), typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) ? type : typeof(GameObject));
            else if (typeof(Object).IsAssignableFrom(type))
            {
                var child = text == "." ? root.transform : root.transform.Find(text);
                if (child == null) throw new ArgumentException("layout: no child " + text);
                found = child.gameObject;
            }
            else if (type.IsClass && type != typeof(string) && text.Contains(":")) // a plain serialized object: "Field:value,Field:value"
            {
                var made = Activator.CreateInstance(type);
                foreach (var pair in text.Split(',').Select(p => p.Split(new[] { ':' }, 2)))
                    type.GetField(pair[0]).SetValue(made, Value(root, pair[1], type.GetField(pair[0]).FieldType));
                return made;
            }
            else return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
            if (type == typeof(GameObject)) return (found as Component)?.gameObject ?? found;
            if (type == typeof(Transform)) return ((found as GameObject)?.transform ?? (found as Component)?.transform);
            var go = (found as GameObject) ?? (found as Component)?.gameObject;
            return go.GetComponent(type);
        }

        static GameObject Placeholder(string name, Type asked)
        {
            if (_holder == null) { _holder = new GameObject("Resources (loaded)"); _holder.SetActive(false); }
            var go = new GameObject(name);
            go.transform.SetParent(_holder.transform, false);
            var type = ComponentType(name);
            if (type == null && !asked.IsAbstract && asked != typeof(GameObject)) type = asked;
            if (type == null) return go;
            Fill(go.AddComponent(type), go);
            return go;
        }

        // Serialized fields as a loaded prefab has them: arrays empty, never null; components (on the top one only, go set) on children.
        static void Fill(Component c, GameObject go)
        {
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && f.GetValue(c) == null)
                    {
                        if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                        else if (go != null && typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.FieldType != typeof(Transform))
                        {
                            var child = new GameObject(f.Name);
                            child.transform.SetParent(go.transform, false);
                            f.SetValue(c, child.AddComponent(f.FieldType));
                            Fill((Component)f.GetValue(c), null);
                        }
                    }
        }
    }
}
