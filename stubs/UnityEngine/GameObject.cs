// Stand-in for UnityEngine's GameObject (the engine is not rebuilt): a named node with a Transform, components and active state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal static int Suspend; // > 0 while a clone is being assembled: no lifecycle calls yet
        internal readonly List<Component> Components = new List<Component>();
        internal bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            Attach(new Transform());
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return (Transform)Components[0]; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag, where Unity throws for a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get { return _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Refresh();
        }

        // Brings every behaviour in this subtree up to date with the active state (Awake, OnEnable, OnDisable).
        internal void Refresh()
        {
            if (Suspend > 0) return;
            foreach (var c in Components.ToArray()) (c as MonoBehaviour)?.Refresh();
            foreach (Transform child in transform) child.gameObject.Refresh();
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            Components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (Suspend == 0) (c as MonoBehaviour)?.Refresh();
            return c;
        }

        public T GetComponent<T>() { return Components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return Components.FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return Components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(Components.OfType<T>());
            foreach (Transform child in transform) child.gameObject.Collect(list, includeInactive);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T c && c != null) return c;
            return default(T);
        }

        // "name" finds an active object by name; "a/b/c" walks down from the root named "a".
        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var go in All)
                if (go.name == parts[0] && go.activeInHierarchy && (name[0] != '/' || go.transform.parent == null))
                {
                    if (parts.Length == 1) return go;
                    var t = go.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            return null;
        }

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            foreach (Transform child in transform.Cast<Transform>().ToArray()) child.gameObject.DestroyNow();
            foreach (var c in Components.Skip(1).Reverse().ToArray()) c.DestroyNow();
            transform.SetParent(null, false);
            transform._destroyed = _destroyed = true;
            All.Remove(this);
        }
    }
}
