// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the lifecycle messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public override string name { get => gameObject?.name; set { if (gameObject != null) gameObject.name = value; } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal void DestroyNow()
        {
            // Destroying a Transform is silently ignored here, whereas Unity refuses it and logs
            // an error.
            if (destroyed || this is Transform) return;
            if (this is Behaviour b) b.Deactivated();
            gameObject.components.Remove(this);
            Dispose();
        }
        internal virtual void Dispose() => destroyed = true;
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true, awoken, started, live;
        internal readonly Messages messages;

        public Behaviour() { messages = Messages.For(GetType()); }

        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (enabledSelf == value) return;
                enabledSelf = value;
                if (gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) Activated(); else Deactivated();
            }
        }
        public bool isActiveAndEnabled => live;

        internal void Activated()
        {
            if (!awoken)
            {
                awoken = true;
                Engine.Register(this);
                Send(messages.Awake);
                if (destroyed || !gameObject.activeNow) return;
            }
            if (enabledSelf && !live)
            {
                live = true;
                Send(messages.OnEnable);
            }
        }

        internal void Deactivated(bool objectOff = false)
        {
            if (objectOff) (this as MonoBehaviour)?.StopAllCoroutines();
            if (!live) return;
            live = false;
            Send(messages.OnDisable);
        }

        internal override void Dispose()
        {
            if (destroyed) return;
            if (awoken) Send(messages.OnDestroy);
            base.Dispose();
            (this as MonoBehaviour)?.StopAllCoroutines();
        }

        internal void Send(MethodInfo m)
        {
            if (m == null) return;
            // Only the method is invoked, so an IEnumerator returned by a Start or other message
            // is dropped, whereas Unity runs an IEnumerator Start as a coroutine.
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    sealed class Messages
    {
        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;

        public static Messages For(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var m)) return m;
                m = new Messages();
                foreach (var f in typeof(Messages).GetFields())
                    f.SetValue(m, Find(type, f.Name));
                return cache[type] = m;
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                var mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi != null) return mi;
            }
            return null;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in coroutines.ToArray()) if (co.Root == routine) co.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var co in coroutines.ToArray()) co.Stop();
        }
    }
}
