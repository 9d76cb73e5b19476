// Stand-in for Cysharp UniTask's task-like types (UniTask, UniTask<T>, UniTaskVoid) over a small reusable promise.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus { Pending, Succeeded, Faulted, Canceled }

    /// <summary>One-shot result holder: completes once, can be awaited any number of times.</summary>
    internal class Promise
    {
        public UniTaskStatus Status { get; private set; }
        private ExceptionDispatchInfo error;
        private List<Action> continuations;

        public bool IsDone => Status != UniTaskStatus.Pending;
        public Exception Error => error?.SourceException;

        public bool TrySetResult() => Complete(UniTaskStatus.Succeeded, null);
        public bool TrySetCanceled(CancellationToken token = default) => Complete(UniTaskStatus.Canceled, new OperationCanceledException(token));
        public bool TrySetException(Exception exception) =>
            Complete(exception is OperationCanceledException ? UniTaskStatus.Canceled : UniTaskStatus.Faulted, exception);

        /// <summary>Completes this promise the way <paramref name="source"/> ended (null source: succeeded).</summary>
        public bool TrySetFrom(Promise source) =>
            source == null || source.Status == UniTaskStatus.Succeeded ? TrySetResult() : TrySetException(source.Error);

        private bool Complete(UniTaskStatus status, Exception exception)
        {
            if (IsDone) return false;
            if (exception != null) error = ExceptionDispatchInfo.Capture(exception);
            Status = status;
            var run = continuations;
            continuations = null;
            if (run != null)
                foreach (var continuation in run)
                {
                    try { continuation(); }
                    catch (Exception e) { UnityEngine.Debug.LogException(e); }
                }
            return true;
        }

        /// <summary>
        /// A continuation added after completion runs at once and any number can be added, so one
        /// task here may be awaited many times, unlike UniTask, which allows a UniTask to be
        /// awaited only once.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            if (IsDone) continuation();
            else (continuations ??= new List<Action>()).Add(continuation);
        }

        public void ThrowIfNotSucceeded()
        {
            if (!IsDone) throw new InvalidOperationException("The UniTask has not completed yet.");
            error?.Throw();
        }
    }

    internal sealed class Promise<T> : Promise
    {
        public T Result;

        public bool TrySetResult(T result)
        {
            if (IsDone) return false;
            Result = result;
            return TrySetResult();
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly Promise Source; // null: already succeeded

        internal UniTask(Promise source) { Source = source; }

        public UniTaskStatus Status => Source?.Status ?? UniTaskStatus.Succeeded;
        internal Exception Error => Source?.Error;

        internal void OnDone(Action continuation)
        {
            if (Source == null) continuation();
            else Source.OnCompleted(continuation);
        }

        public Awaiter GetAwaiter() => new Awaiter(Source);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise source;
            internal Awaiter(Promise source) { this.source = source; }
            public bool IsCompleted => source == null || source.IsDone;
            public void GetResult() => source?.ThrowIfNotSucceeded();
            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation)
            {
                if (source == null) continuation();
                else source.OnCompleted(continuation);
            }
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Promise<T> Source; // null: already succeeded with `value`
        private readonly T value;

        internal UniTask(Promise<T> source) { Source = source; value = default; }
        internal UniTask(T result) { Source = null; value = result; }

        public UniTaskStatus Status => Source?.Status ?? UniTaskStatus.Succeeded;
        internal Exception Error => Source?.Error;
        internal T Value => Source != null ? Source.Result : value;
        internal UniTask Untyped => new UniTask(Source);
        internal void OnDone(Action continuation) => Untyped.OnDone(continuation);

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> task;
            internal Awaiter(UniTask<T> task) { this.task = task; }
            public bool IsCompleted => task.Source == null || task.Source.IsDone;
            public T GetResult()
            {
                task.Source?.ThrowIfNotSucceeded();
                return task.Value;
            }
            public void OnCompleted(Action continuation) => task.OnDone(continuation);
            public void UnsafeOnCompleted(Action continuation) => task.OnDone(continuation);
        }
    }

    /// <summary>Return type of fire-and-forget async methods; their exceptions are logged.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }
}
