// Stand-in for UnityEngine's Object (the engine is not rebuilt): names, cloning, destruction and Unity's "destroyed == null" rule.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        readonly int _id = ++_nextId;
        string _name;
        internal bool _destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }
        public int GetInstanceID() { return _id; }
        public override int GetHashCode() { return _id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && _destroyed; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o._destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        // Destruction: Destroy waits for the end of the frame (or t seconds), DestroyImmediate acts now.
        public static void Destroy(Object obj, float t = 0f) { if (!IsNull(obj)) PlayerLoop.ScheduleDestroy(obj, t); }
        /// <summary>
        /// The allowDestroyingAssets argument is ignored and any object is destroyed, whereas Unity
        /// refuses to destroy assets unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { if (!IsNull(obj)) obj.DestroyNow(); }
        internal virtual void DestroyNow() { _destroyed = true; }
        public static void DontDestroyOnLoad(Object target) { } // there are no scenes to unload

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only the components of active GameObjects are searched, so asking for GameObject or
            // any other non-component type gives an empty array, unlike Unity, which finds those
            // too.
            return GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).OfType<T>().ToArray();
        }

        // Cloning: a GameObject is copied with its children and components; references into the copied tree are remapped.
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            var clone = (T)Clone(original, parent);
            var t = ObjectTransform(clone);
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }
        public static Object Instantiate(Object original) { return Clone(original, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Instantiate<Object>(original, position, rotation);
        }

        static Transform ObjectTransform(Object o) { return (o as GameObject)?.transform ?? (o as Component)?.transform; }

        static Object Clone(Object original, Transform parent, bool worldPositionStays = false)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = (original as GameObject) ?? (original as Component)?.gameObject;
            if (go == null)
            {
                // An object that is neither a GameObject nor a component is copied shallowly, so
                // its arrays, lists and nested objects stay shared with the original, whereas
                // Unity copies their serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject.Suspend++;
            GameObject clone;
            try { clone = CloneTree(go, map); } finally { GameObject.Suspend--; }
            clone.name = go.name + "(Clone)";
            foreach (var pair in map) if (pair.Value is Component c && !(c is Transform)) CopyFields(pair.Key, c, map);
            foreach (var pair in map) if (pair.Key is Animation a) { var b = (Animation)pair.Value; b.clip = a.clip; b.wrapMode = a.wrapMode; foreach (AnimationState s in a) b.AddClip(s.clip, s.name); }
            clone.transform.SetParent(parent, worldPositionStays);
            clone.Refresh();
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go._activeSelf = src.activeSelf;
            map[src] = go;
            var st = src.transform;
            map[st] = go.transform;
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            foreach (var c in src.Components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in st) CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        // Copies the fields the engine would serialize (public or [SerializeField]), remapping objects and fresh-copying lists.
        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            // The walk stops at the first UnityEngine type, so fields of built-in components such
            // as Camera or ParticleSystem are not copied, and a disabled behaviour comes out
            // enabled; Unity keeps both the settings and the enabled state.
            for (var type = src.GetType(); type != null && type.Namespace != "UnityEngine"; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false)) || f.IsDefined(typeof(SerializeField), true))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return o != null && map.TryGetValue(o, out var m) ? m : v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) copy.Add(CopyValue(e, map));
                return copy;
            }
            // Instances of plain serializable classes are returned as the same reference rather
            // than copied, unlike Unity, where each clone gets its own copy.
            return v;
        }
    }
}
