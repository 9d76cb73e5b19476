// Stand-in plumbing for the engine modules: a stable name-to-id table (Animator.StringToHash, Shader.PropertyToID) and per-frame ticks on the stand-in player loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Stable ids for names (FNV-1a), remembered so that an id can be turned back into its name.</summary>
    internal static class NameIds
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public static int Get(string name)
        {
            name ??= "";
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                lock (names) names[hash] = name;
                return hash;
            }
        }

        public static string Name(int id)
        {
            lock (names) return names.TryGetValue(id, out string name) ? name : null;
        }
    }

    /// <summary>Calls each registered tick once a frame (EngineLoop.EarlyUpdate) until it returns false; EngineLoop.Reset drops them all.</summary>
    internal static class LoopTicker
    {
        static readonly List<(object owner, Func<bool> tick)> ticks = new List<(object, Func<bool>)>();
        static readonly HashSet<object> owners = new HashSet<object>(ReferenceEqualityComparer.Instance);
        static bool hooked;

        public static void Ensure(object owner, Func<bool> tick)
        {
            if (!hooked)
            {
                EngineLoop.EarlyUpdate += Run;
                EngineLoop.Resetting += () => { ticks.Clear(); owners.Clear(); };
                hooked = true;
            }
            if (owners.Add(owner)) ticks.Add((owner, tick));
        }

        static void Run()
        {
            for (int i = 0; i < ticks.Count; i++)
            {
                bool keep;
                try { keep = ticks[i].tick(); }
                catch (Exception e) { Debug.LogException(e); keep = false; }
                if (keep) continue;
                owners.Remove(ticks[i].owner);
                ticks.RemoveAt(i--);
            }
        }
    }
}
