// Stand-in for Unity's GameObject: components, activation and the lifecycle calls it triggers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true, activeNow, inRoots, keepOnLoad;
        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag, whereas Unity throws when the tag is not defined in its
        /// tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool inScene, bool rect = false)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            if (inScene) Engine.AddRoot(this);
        }

        public bool activeSelf => selfActive;
        public bool activeInHierarchy => activeNow && !destroyed;
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            RefreshActive();
        }

        internal void RefreshActive()
        {
            if (destroyed) return;
            var p = transform.parentT;
            bool now = selfActive && (p != null ? p.gameObject.activeNow : inRoots);
            if (now == activeNow) return;
            activeNow = now;
            foreach (var c in components.ToArray())
                if (c is Behaviour b && !b.destroyed)
                {
                    if (now) b.Activated(); else b.Deactivated(true);
                    if (activeNow != now) return;
                }
            foreach (var child in transform.children.ToArray()) child.gameObject.RefreshActive();
        }

        internal void ReplaceTransform(Transform t)
        {
            components[components.IndexOf(transform)] = t;
            t.gameObject = this;
            transform = t;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform) return transform;
                var rt = new RectTransform();
                rt.TakePlaceOf(transform);
                ReplaceTransform(rt);
                return rt;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            // RequireComponent and DisallowMultipleComponent are not honoured, unlike Unity, which
            // adds required components and blocks a second disallowed one.
            var c = (Component)Activator.CreateInstance(type, true);
            AddInternal(c);
            return c;
        }

        internal void AddInternal(Component c)
        {
            Attach(c);
            if (activeNow && c is Behaviour b) b.Activated();
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Object>();
            CollectInChildren(type, includeInactive, found, true);
            return (Component)found.FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<Object>();
            CollectInChildren(typeof(T), includeInactive, found);
            return found.Cast<T>().ToArray();
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Object>();
            CollectInChildren(type, includeInactive, found);
            return found.Cast<Component>().ToArray();
        }
        internal bool CollectInChildren(Type type, bool includeInactive, List<Object> found, bool firstOnly = false) =>
            Collect(type, includeInactive || QueryActive(), includeInactive, found, firstOnly);
        bool QueryActive()
        {
            if (activeNow || transform.root.gameObject.inRoots) return activeNow;
            for (var t = transform; t != null; t = t.parentT) if (!t.gameObject.selfActive) return false;
            return true;
        }
        bool Collect(Type type, bool active, bool includeInactive, List<Object> found, bool firstOnly)
        {
            if (destroyed || !active) return false;
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    found.Add(c);
                    if (firstOnly) return true;
                }
            foreach (var child in transform.children)
                if (child.gameObject.Collect(type, includeInactive || child.gameObject.selfActive, includeInactive, found, firstOnly) && firstOnly) return true;
            return false;
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            for (var t = transform; t != null; t = t.parentT)
                if (t.gameObject.activeNow && t.gameObject.GetComponent(type) is Component c) return c;
            return null;
        }

        /// <summary>
        /// Matches the plain name only, whereas Unity also treats a name containing '/' as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var root in Engine.Roots)
            {
                if (!root.activeNow) continue;
                if (root.name == name) return root;
                var hit = FindActive(root.transform, name);
                if (hit != null) return hit;
            }
            return null;
        }
        static GameObject FindActive(Transform t, string name)
        {
            foreach (var c in t.children)
            {
                if (!c.gameObject.activeNow) continue;
                if (c.name == name) return c.gameObject;
                var hit = FindActive(c, name);
                if (hit != null) return hit;
            }
            return null;
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            if (activeNow) { selfActive = false; RefreshActive(); }
            transform.Detach();
            Engine.RemoveRoot(this);
            MarkDestroyed();
        }
        void MarkDestroyed()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.MarkDestroyed();
            foreach (var c in components.ToArray()) c.Dispose();
            destroyed = true;
        }
    }
}
