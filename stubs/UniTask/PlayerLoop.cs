// Stand-in for UniTask's player-loop timing: pending waits are stepped from the stand-in engine loop's hooks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Update, LastPostLateUpdate }

    public enum DelayType { DeltaTime, UnscaledDeltaTime }

    /// <summary>
    /// Steps registered waits once a frame: `Update` timing in EngineLoop.EarlyUpdate, `LastPostLateUpdate` in
    /// EngineLoop.PostLateUpdate. A step returns true to be called again next frame. Steps added while a hook runs
    /// wait for that hook's next run.
    /// </summary>
    internal static class UniTaskLoop
    {
        private static List<Func<bool>> early = new List<Func<bool>>();
        private static List<Func<bool>> late = new List<Func<bool>>();

        static UniTaskLoop()
        {
            EngineLoop.EarlyUpdate += () => Run(ref early);
            EngineLoop.PostLateUpdate += () => Run(ref late);
            EngineLoop.Resetting += () => { early.Clear(); late.Clear(); }; // a test's reset drops pending waits
        }

        public static void Add(PlayerLoopTiming timing, Func<bool> step)
        {
            if (timing == PlayerLoopTiming.LastPostLateUpdate) late.Add(step);
            else early.Add(step);
        }

        private static void Run(ref List<Func<bool>> steps)
        {
            var current = steps;
            steps = new List<Func<bool>>();
            var kept = new List<Func<bool>>(current.Count);
            foreach (var step in current)
            {
                bool again;
                try { again = step(); }
                catch (Exception e) { Debug.LogException(e); again = false; }
                if (again) kept.Add(step);
            }
            kept.AddRange(steps);
            steps = kept;
        }

        /// <summary>A UniTask that completes on the first frame where <paramref name="done"/> answers true (checked from the next frame on).</summary>
        public static UniTask Wait(PlayerLoopTiming timing, System.Threading.CancellationToken cancellationToken, Func<bool> done)
        {
            var promise = new Promise();
            if (cancellationToken.IsCancellationRequested)
            {
                promise.TrySetCanceled(cancellationToken);
                return new UniTask(promise);
            }
            Add(timing, () =>
            {
                if (promise.IsDone) return false;
                if (cancellationToken.IsCancellationRequested) { promise.TrySetCanceled(cancellationToken); return false; }
                bool finished;
                try { finished = done(); }
                catch (Exception e) { promise.TrySetException(e); return false; }
                if (finished) promise.TrySetResult();
                return !finished;
            });
            return new UniTask(promise);
        }

        /// <summary>A UniTask that completes once the loop's (scaled or unscaled) frame times add up to <paramref name="seconds"/>.</summary>
        public static UniTask Timer(double seconds, bool unscaled, PlayerLoopTiming timing, System.Threading.CancellationToken cancellationToken)
        {
            double elapsed = 0;
            return Wait(timing, cancellationToken, () => (elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime) >= seconds - 1e-6);
        }
    }
}
