// Stand-in for UniTask's static factory: completed tasks, frame/time waits on the stand-in player loop, WhenAll, RunOnThreadPool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        internal static UniTask FromException(Exception exception)
        {
            var promise = new Promise();
            promise.TrySetException(exception);
            return new UniTask(promise);
        }

        // Frames -------------------------------------------------------------------------------

        /// <summary>Resumes on the next run of <paramref name="timing"/> (next frame for Update).</summary>
        public static UniTask Yield() => Yield(PlayerLoopTiming.Update, default);
        public static UniTask Yield(CancellationToken cancellationToken) => Yield(PlayerLoopTiming.Update, cancellationToken);
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken) =>
            UniTaskLoop.Wait(timing, cancellationToken, () => true);

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            // A negative count is accepted here and finishes at the first step, unlike UniTask,
            // which throws ArgumentOutOfRangeException for it.
            int left = delayFrameCount;
            return UniTaskLoop.Wait(delayTiming, cancellationToken, () => --left <= 0);
        }

        /// <summary>Resumes at the end of the current frame (the loop's PostLateUpdate hook).</summary>
        public static UniTask WaitForEndOfFrame(MonoBehaviour coroutineRunner) =>
            UniTaskLoop.Wait(PlayerLoopTiming.LastPostLateUpdate, default, () => true);

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            UniTaskLoop.Wait(timing, cancellationToken, predicate);

        // Time (UnityEngine.Time: scaled unless ignoreTimeScale / UnscaledDeltaTime) ------------

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            UniTaskLoop.Timer(millisecondsDelay / 1000.0, ignoreTimeScale, delayTiming, cancellationToken);

        /// <summary>
        /// A negative delay is accepted here and finishes at the first step, where UniTask throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            UniTaskLoop.Timer(delayTimeSpan.TotalSeconds, ignoreTimeScale, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            UniTaskLoop.Timer(delayTimeSpan.TotalSeconds, delayType != DelayType.DeltaTime, delayTiming, cancellationToken);

        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            UniTaskLoop.Timer(duration, ignoreTimeScale, delayTiming, cancellationToken);

        // Combinators ---------------------------------------------------------------------------

        /// <summary>Completes when every task has succeeded; fails (or cancels) as soon as one of them does.</summary>
        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            var all = tasks.ToArray();
            var promise = new Promise();
            int remaining = all.Length;
            if (remaining == 0) return CompletedTask;
            foreach (var task in all)
            {
                task.OnDone(() =>
                {
                    if (task.Status != UniTaskStatus.Succeeded) promise.TrySetException(task.Error);
                    else if (--remaining == 0) promise.TrySetResult();
                });
            }
            return new UniTask(promise);
        }

        public static async UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks)
        {
            var all = tasks.ToArray();
            await WhenAll(all.Select(t => t.Untyped));
            return all.Select(t => t.Value).ToArray();
        }

        public static UniTask<T[]> WhenAll<T>(IEnumerable<System.Threading.Tasks.Task<T>> tasks) =>
            WhenAll(tasks.Select(t => t.AsUniTask()));

        public static async UniTask<(T1, T2, T3)> WhenAll<T1, T2, T3>(UniTask<T1> task1, UniTask<T2> task2, UniTask<T3> task3)
        {
            await WhenAll(task1.Untyped, task2.Untyped, task3.Untyped);
            return (task1.Value, task2.Value, task3.Value);
        }

        // Work that Unity would send to the thread pool runs inline on the loop thread, for determinism.

        public static UniTask RunOnThreadPool(Action action, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested) return FromException(new OperationCanceledException(cancellationToken));
            // configureAwait is ignored, and the action runs on the caller's thread before this
            // method returns, whereas UniTask first switches to a thread-pool thread.
            try { action(); return CompletedTask; }
            catch (Exception e) { return FromException(e); }
        }

        public static UniTask<T> RunOnThreadPool<T>(Func<T> func, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            var promise = new Promise<T>();
            if (cancellationToken.IsCancellationRequested) promise.TrySetCanceled(cancellationToken);
            else
            {
                try { promise.TrySetResult(func()); }
                catch (Exception e) { promise.TrySetException(e); }
            }
            return new UniTask<T>(promise);
        }

        public static IEnumerator ToCoroutine(Func<UniTask> taskFactory) => taskFactory().ToCoroutine();
    }
}
