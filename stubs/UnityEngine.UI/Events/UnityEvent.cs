// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvents whose runtime and persistent listeners are really called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized, so a clone made by Instantiate starts without them (as in Unity).
        [NonSerialized] private List<Delegate> calls;

        private List<Delegate> Calls => calls ??= new List<Delegate>();

        // The listeners set in the editor (a prefab's or a scene's): a target's method by name, public or not, with a fixed argument
        // or the event's own. Instantiate copies them pointing at the clone's own parts; RemoveAllListeners leaves them, as in Unity.
        private List<PersistentCall> persistentCalls;

        [Serializable]
        private sealed class PersistentCall
        {
            public Object target;
            public string methodName;
            public object argument;
            public bool hasArgument;
        }

        /// <summary>What the editor's inspector does for an event: adds a persistent listener, the target's method by name (with a fixed
        /// argument when given; a method of one parameter otherwise gets the event's argument).</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            (persistentCalls ??= new List<PersistentCall>()).Add(new PersistentCall
                { target = target, methodName = methodName, argument = argument, hasArgument = argument != null });
        }

        private static MethodInfo Method(Type type, string name, int parameters)
        {
            for (; type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
                if (method != null) return method;
            }
            return null;
        }

        // Calls each persistent listener whose target is alive, before the runtime ones, as Unity does.
        protected void InvokePersistent(object[] eventArguments)
        {
            if (persistentCalls == null) return;
            foreach (var call in persistentCalls.ToArray())
            {
                if (!call.target) continue;
                var count = call.hasArgument ? 1 : eventArguments.Length;
                var method = Method(call.target.GetType(), call.methodName, count) ?? Method(call.target.GetType(), call.methodName, 0)
                             ?? throw new MissingMethodException(call.target.GetType().Name, call.methodName);
                var arguments = method.GetParameters().Length == 0 ? Array.Empty<object>() : call.hasArgument ? new[] { call.argument } : eventArguments;
                try { method.Invoke(call.target, arguments); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        protected void Add(Delegate call)
        {
            if (call != null) Calls.Add(call);
        }

        protected void Remove(Delegate call) => Calls.RemoveAll(d => d.Equals(call));

        public void RemoveAllListeners() => Calls.Clear();

        // Listeners added or removed while invoking take effect from the next Invoke.
        protected Delegate[] Snapshot() => Calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (var call in Snapshot()) ((UnityAction)call)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var call in Snapshot()) ((UnityAction<T0>)call)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(new object[] { arg0, arg1 });
            foreach (var call in Snapshot()) ((UnityAction<T0, T1>)call)(arg0, arg1);
        }
    }
}
