// Stand-in for Unity's player loop: the host and the tests step it frame by frame; it calls the project's messages
// (found by name), runs coroutines and Invokes, and carries out Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Runs after time advances and before MonoBehaviour.Update (UniTask continuations, DOTween).</summary>
        public static event Action EarlyUpdate;
        /// <summary>Runs after LateUpdate and coroutines, before the end-of-frame destruction.</summary>
        public static event Action PostLateUpdate;
        /// <summary>Raised by Reset once the engine state is cleared, for stand-ins that keep state of their own.</summary>
        public static event Action Resetting;

        public const float DefaultDeltaTime = 1f / 60f;

        internal static readonly List<GameObject> s_Objects = new();
        internal static readonly List<Component> s_Components = new();
        internal static readonly List<Invocation> s_Invokes = new();
        static readonly List<Component> s_PendingStarts = new();
        static readonly List<Object> s_DestroyQueue = new();
        static readonly List<(Object obj, float at)> s_TimedDestroys = new();
        static readonly List<GameObject> s_Deferred = new();
        static readonly HashSet<GameObject> s_DeferredSet = new();
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new();
        static readonly Dictionary<Type, int> s_Order = new();
        static readonly LoopContext s_Context = new();
        static int s_Suspend;
        internal static bool InStep { get; private set; }

        public static void Step(float deltaTime = DefaultDeltaTime)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            InStep = true;
            try
            {
                Time.Advance(deltaTime);
                s_Context.Drain();
                AsyncOperation.RunPending();
                Raise(EarlyUpdate);
                RunStarts();
                // FixedUpdate runs exactly once per Step here, whatever the delta, while Unity
                // runs it zero or more times a frame to keep pace with its fixed timestep.
                Broadcast("FixedUpdate");
                Broadcast("Update");
                RunInvokes();
                Coroutine.Tick(false);
                Broadcast("LateUpdate");
                Coroutine.Tick(true);
                Raise(PostLateUpdate);
                ProcessDestroys();
            }
            finally
            {
                InStep = false;
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        public static void RunFrames(int count, float deltaTime = DefaultDeltaTime)
        {
            for (int i = 0; i < count; i++) Step(deltaTime);
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000, float deltaTime = DefaultDeltaTime)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step(deltaTime);
            }
            return condition();
        }

        /// <summary>Makes a root object a prefab asset: outside every scene, no messages, not found by Find; Instantiate gives live copies.
        /// Call it before adding the components.</summary>
        public static GameObject MarkAsPrefab(GameObject root)
        {
            root.transform.root.gameObject.m_Scene = SceneManager.s_AssetScene;
            Refresh(root);
            return root;
        }

        /// <summary>For tests: destroys every object at once and clears scenes, time, resources and application state.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray()) if (go.transform.m_Parent is null) DestroyNow(go);
            foreach (var go in s_Objects) go.m_Destroyed = true;
            foreach (var c in s_Components) c.m_Destroyed = true;
            s_Objects.Clear(); s_Components.Clear(); s_Invokes.Clear(); s_PendingStarts.Clear();
            s_DestroyQueue.Clear(); s_TimedDestroys.Clear(); s_Deferred.Clear(); s_DeferredSet.Clear();
            s_Suspend = 0;
            Coroutine.s_All.Clear();
            AsyncOperation.s_Pending.Clear();
            s_Context.Clear();
            SceneManager.ResetState();
            Resources.Clear();
            Time.Reset();
            Application.ResetState();
            PlayerPrefs.ResetState();
            Raise(Resetting);
            // The thread that resets the engine is its main thread, with Unity's main-thread context from then on.
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        static void Raise(Action hook)
        {
            if (hook == null) return;
            foreach (Action a in hook.GetInvocationList())
                try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        // ---- messages ----

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (s_Messages.TryGetValue((type, name), out var m)) return m;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var k = type; m == null && k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component)
                                && k != typeof(ScriptableObject) && k != typeof(Object); k = k.BaseType)
                m = k.GetMethod(name, flags, null, Type.EmptyTypes, null);
            return s_Messages[(type, name)] = m;
        }

        /// <summary>Calls a message by name if the target declares it; an IEnumerator result runs as a coroutine; exceptions are logged.</summary>
        internal static void Send(Object target, string name)
        {
            var m = FindMessage(target.GetType(), name);
            if (m == null) return;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context); // async void messages capture the loop's context
            try
            {
                // Any message that returns IEnumerator becomes a coroutine in this stub, while
                // Unity accepts that for Start but rejects it for Update.
                if (m.Invoke(target, null) is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        static int ExecutionOrder(Type t)
        {
            if (!s_Order.TryGetValue(t, out var order))
                s_Order[t] = order = (t.GetCustomAttribute<DefaultExecutionOrder>(true))?.order ?? 0;
            return order;
        }

        // Components are kept sorted by [DefaultExecutionOrder], creation order within one value.
        internal static void Register(Component c)
        {
            int order = ExecutionOrder(c.GetType()), i = s_Components.Count;
            while (i > 0 && ExecutionOrder(s_Components[i - 1].GetType()) > order) i--;
            // Ties within one order value keep creation order here, whereas Unity does not define
            // the order among components that share an execution order.
            s_Components.Insert(i, c);
        }

        static void Broadcast(string message)
        {
            foreach (var c in s_Components.ToArray())
                if (!c.m_Destroyed && c.m_OnEnabled && c.m_Started) Send(c, message);
        }

        // ---- lifecycle ----

        /// <summary>Brings a component's lifecycle in line with its object's state: Awake once active, OnEnable/OnDisable as it turns on or off.</summary>
        internal static void Sync(Component c)
        {
            if (c.m_Destroyed || c is Transform) return;
            var go = c.gameObject;
            if (s_Suspend > 0) { if (s_DeferredSet.Add(go)) s_Deferred.Add(go); return; }
            bool live = go.activeInHierarchy && !go.IsAsset;
            if (live && !c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, "Awake");
                if (c.m_Destroyed) return;
                live = go.activeInHierarchy && !go.IsAsset;
            }
            bool on = live && c.m_Awoken && c.EnabledFlag;
            if (on && !c.m_OnEnabled)
            {
                c.m_OnEnabled = true;
                Send(c, "OnEnable");
                if (!c.m_Started) s_PendingStarts.Add(c);
            }
            else if (!on && c.m_OnEnabled)
            {
                c.m_OnEnabled = false;
                Send(c, "OnDisable");
            }
            if (!live && c is MonoBehaviour mb && Coroutine.s_All.Count > 0) Coroutine.Stop(mb, null);
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var g in go.Subtree())
                foreach (var c in g.m_Components.ToArray()) Sync(c);
        }

        // While suspended (scene building, cloning) Awake/OnEnable wait, so that fields can be wired first.
        internal static void Suspend() => s_Suspend++;

        internal static void Resume()
        {
            if (--s_Suspend > 0) return;
            while (s_Deferred.Count > 0)
            {
                var batch = s_Deferred.ToArray();
                s_Deferred.Clear();
                s_DeferredSet.Clear();
                foreach (var c in batch.Where(g => !g.m_Destroyed).SelectMany(g => g.m_Components).OrderBy(c => ExecutionOrder(c.GetType())).ToArray())
                    Sync(c);
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100 && s_PendingStarts.Count > 0; pass++)
            {
                var batch = s_PendingStarts.OrderBy(c => ExecutionOrder(c.GetType())).ToArray();
                s_PendingStarts.Clear();
                foreach (var c in batch)
                {
                    if (c.m_Destroyed || !c.m_OnEnabled || c.m_Started) continue;
                    c.m_Started = true;
                    Send(c, "Start");
                }
            }
        }

        // ---- Invoke / InvokeRepeating ----

        internal sealed class Invocation { public MonoBehaviour target; public string method; public float at, rate; }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float rate)
            => s_Invokes.Add(new Invocation { target = target, method = method, at = Time.time + delay, rate = rate });

        static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (inv.target.m_Destroyed) { s_Invokes.Remove(inv); continue; }
                if (Time.time < inv.at) continue;
                if (inv.rate > 0f) inv.at += inv.rate; else s_Invokes.Remove(inv);
                if (FindMessage(inv.target.GetType(), inv.method) == null)
                    Debug.LogError($"Trying to Invoke method: {inv.target.GetType().Name}.{inv.method} couldn't be called.");
                else Send(inv.target, inv.method);
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (delay > 0f) s_TimedDestroys.Add((obj, Time.time + delay));
            else if (!obj.m_DestroyQueued) { obj.m_DestroyQueued = true; s_DestroyQueue.Add(obj); }
        }

        static void ProcessDestroys()
        {
            for (int i = s_TimedDestroys.Count - 1; i >= 0; i--)
                if (Time.time >= s_TimedDestroys[i].at) { QueueDestroy(s_TimedDestroys[i].obj, 0f); s_TimedDestroys.RemoveAt(i); }
            while (s_DestroyQueue.Count > 0)
            {
                var batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        /// <summary>OnDisable then OnDestroy (for components that woke), children included; afterwards the objects compare equal to null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var tree = go.Subtree();
                    var comps = tree.SelectMany(g => g.m_Components).ToArray();
                    foreach (var c in comps) if (c.m_OnEnabled && !c.m_Destroyed) { c.m_OnEnabled = false; Send(c, "OnDisable"); }
                    foreach (var c in comps) if (c.m_Awoken && !c.m_Destroyed) { c.m_Awoken = false; Send(c, "OnDestroy"); }
                    foreach (var c in comps) c.m_Destroyed = true;
                    foreach (var g in tree) g.m_Destroyed = true;
                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                case Component c:
                    if (c.m_OnEnabled) { c.m_OnEnabled = false; Send(c, "OnDisable"); }
                    if (c.m_Awoken) Send(c, "OnDestroy");
                    c.m_Destroyed = true;
                    c.gameObject.m_Components.Remove(c);
                    break;
                default:
                    if (obj is ScriptableObject) { Send(obj, "OnDisable"); Send(obj, "OnDestroy"); }
                    obj.m_Destroyed = true;
                    break;
            }
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Components.RemoveAll(c => c.m_Destroyed);
            s_Invokes.RemoveAll(i => i.target.m_Destroyed);
        }

        // Unity's main-thread context: async continuations posted to it run on the loop, and a failing async void is logged.
        sealed class LoopContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new();
            public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
            /// <summary>
            /// Runs the callback on the calling thread even when that is not the loop's thread;
            /// Unity's main-thread context instead queues such a call for the main thread and
            /// blocks until it has run.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            public void Clear() => m_Queue.Clear();

            public void Drain()
            {
                for (int n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var work); n--)
                    try { work.callback(work.state); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
