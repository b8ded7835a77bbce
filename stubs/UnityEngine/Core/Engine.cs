// Host side of the engine stand-in: settings, scene roots, the frame loop, logging and the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public class EngineSettings
    {
        public string DataPath, StreamingAssetsPath, PersistentDataPath, ResourcesPath;
        public List<string[]> Scenes = new List<string[]>();
    }

    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly object logLock = new object();
        static MainThreadContext context;
        static (int index, AsyncOperation op)? pendingScene;
        internal static bool quitting;

        public static EngineSettings Settings { get; private set; } = new EngineSettings();
        public static IReadOnlyList<GameObject> Roots => roots;
        public static event Action AnimationStep;
        public static bool QuitRequested { get; set; }

        public static void Init(EngineSettings s)
        {
            Settings = s;
            context = new MainThreadContext(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Begin();
        }

        public static void Log(string level, string msg)
        {
            // Line breaks become a literal \n so that each entry stays on one output line, unlike
            // Unity's log, which keeps them.
            msg = (msg ?? "Null").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
            lock (logLock) Console.Out.WriteLine("[" + level + "] " + msg);
        }

        public static void RunOnMainThread(Action a) => context.Post(_ => a(), null);

        internal static void AddRoot(GameObject go)
        {
            if (!go.inRoots) { roots.Add(go); go.inRoots = true; }
            go.RefreshActive();
        }
        internal static void RemoveRoot(GameObject go)
        {
            if (go.inRoots) { roots.Remove(go); go.inRoots = false; }
        }
        internal static void Register(Behaviour b) => behaviours.Add(b);
        internal static void QueueDestroy(Object o, float at) => doomed.Add((o, at));
        internal static void QueueScene(int index, AsyncOperation op) => pendingScene = (index, op);

        public static void LoadScene(int index)
        {
            foreach (var go in roots.Where(r => !r.keepOnLoad).ToArray()) Object.DestroyImmediate(go);
            // A scene here is the list of prefab paths in Settings.Scenes, each loaded through
            // Resources and cloned as a new root, not a Unity scene asset.
            foreach (var path in Settings.Scenes[index])
            {
                var prefab = Resources.Load(path) as GameObject;
                if (prefab == null) { Log("Error", "Scene " + index + ": missing prefab " + path); continue; }
                var go = Cloner.Clone(prefab, out _);
                go.name = prefab.name;
                AddRoot(go);
            }
        }

        static IEnumerable<Behaviour> Running(Func<Messages, System.Reflection.MethodInfo> pick)
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.Where(b => pick(b.messages) != null).ToArray().Where(b => b.live && !b.destroyed);
        }

        public static void Frame()
        {
            if (quitting) return;
            Time.Tick();
            context?.Pump();
            foreach (var b in behaviours.ToArray())
                if (b.live && !b.started && !b.destroyed) { b.started = true; b.Send(b.messages.Start); }
            foreach (var b in Running(m => m.Update)) if (b.started) b.Send(b.messages.Update);
            RunCoroutines(false);
            try { AnimationStep?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var b in Running(m => m.LateUpdate)) if (b.started) b.Send(b.messages.LateUpdate);
            var guis = Running(m => m.OnGUI).ToArray();
            foreach (var e in Event.ForFrame())
            {
                Event.current = e;
                foreach (var b in guis) if (b.live && !b.destroyed) b.Send(b.messages.OnGUI);
            }
            Event.current = null;
            RunCoroutines(true);
            Input.EndFrame();
            var due = doomed.Where(d => d.at <= Time.time).ToArray();
            doomed.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due) Object.DestroyImmediate(d.obj);
            if (pendingScene is var (index, op))
            {
                pendingScene = null;
                LoadScene(index);
                op.progress = 1;
                op.isDone = true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
                if (!quitting && co.Ready(endOfFrame)) co.Step();
        }

        public static void ApplicationQuit()
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed) b.Send(b.messages.OnApplicationQuit);
            // Quitting destroys no objects, so OnDisable and OnDestroy are not sent here, whereas
            // Unity sends them after OnApplicationQuit.
            quitting = true;
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Thread main;
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public MainThreadContext(Thread main) { this.main = main; }
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == main) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
            public void Pump()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
