// Stand-in for UniTask's extension methods: Forget, cancellation and timeouts, ToCoroutine, ContinueWith, Task, AsyncOperation and web request bridges.
using System;
using System.Collections;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        // Fire and forget: a failure is logged, a cancellation is ignored.

        public static void Forget(this UniTask task) => task.OnDone(() => LogIfFaulted(task.Status, task.Error));
        public static void Forget<T>(this UniTask<T> task) => task.OnDone(() => LogIfFaulted(task.Status, task.Error));

        private static void LogIfFaulted(UniTaskStatus status, Exception error)
        {
            if (status == UniTaskStatus.Faulted) Debug.LogException(error);
        }

        // Cancellation ---------------------------------------------------------------------------

        /// <summary>The task, cancelled as soon as <paramref name="cancellationToken"/> is (the task itself keeps running).</summary>
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled || task.Status != UniTaskStatus.Pending) return task;
            var promise = new Promise();
            Attach(promise, cancellationToken, task, () => promise.TrySetFrom(task.Source));
            return new UniTask(promise);
        }

        public static UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled || task.Status != UniTaskStatus.Pending) return task;
            var promise = new Promise<T>();
            Attach(promise, cancellationToken, task.Untyped, () =>
            {
                if (task.Status == UniTaskStatus.Succeeded) promise.TrySetResult(task.Value);
                else promise.TrySetException(task.Error);
            });
            return new UniTask<T>(promise);
        }

        private static void Attach(Promise promise, CancellationToken cancellationToken, UniTask task, Action forward)
        {
            var registration = cancellationToken.Register(() => promise.TrySetCanceled(cancellationToken));
            task.OnDone(() =>
            {
                registration.Dispose();
                forward();
            });
        }

        /// <summary>True when the task was cancelled, false when it succeeded; a failure still throws.</summary>
        public static async UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            try { await task; return false; }
            catch (OperationCanceledException) { return true; }
        }

        // Timeouts (scaled time, like UniTask.Delay) ---------------------------------------------

        public static async UniTask Timeout(this UniTask task, TimeSpan timeout)
        {
            if (await task.TimeoutWithoutException(timeout)) throw new TimeoutException("The operation has timed out.");
        }

        /// <summary>True when the timeout elapsed before the task ended.</summary>
        public static UniTask<bool> TimeoutWithoutException(this UniTask task, TimeSpan timeout)
        {
            var promise = new Promise<bool>();
            task.OnDone(() =>
            {
                if (task.Status == UniTaskStatus.Succeeded) promise.TrySetResult(false);
                else promise.TrySetException(task.Error);
            });
            if (!promise.IsDone)
                UniTaskLoop.Timer(timeout.TotalSeconds, false, PlayerLoopTiming.Update, default).OnDone(() => promise.TrySetResult(true));
            return new UniTask<bool>(promise);
        }

        // Coroutines: yield return task.ToCoroutine() waits frame by frame until the task ends. -----

        public static IEnumerator ToCoroutine(this UniTask task, Action<Exception> exceptionHandler = null)
        {
            while (task.Status == UniTaskStatus.Pending) yield return null;
            Rethrow(task.Status, task.Error, exceptionHandler);
        }

        public static IEnumerator ToCoroutine<T>(this UniTask<T> task, Action<T> resultHandler = null, Action<Exception> exceptionHandler = null)
        {
            while (task.Status == UniTaskStatus.Pending) yield return null;
            if (task.Status == UniTaskStatus.Succeeded) resultHandler?.Invoke(task.Value);
            else Rethrow(task.Status, task.Error, exceptionHandler);
        }

        public static IEnumerator ToCoroutine<T>(this UniTask<T> task, Action<Exception> exceptionHandler) =>
            task.ToCoroutine(null, exceptionHandler);

        private static void Rethrow(UniTaskStatus status, Exception error, Action<Exception> exceptionHandler)
        {
            if (status == UniTaskStatus.Succeeded) return;
            if (exceptionHandler != null) exceptionHandler(error);
            else ExceptionDispatchInfo.Capture(error).Throw();
        }

        // Continuations --------------------------------------------------------------------------

        public static async UniTask ContinueWith<T>(this UniTask<T> task, Action<T> continuationFunction) => continuationFunction(await task);
        public static async UniTask ContinueWith<T>(this UniTask<T> task, Func<T, UniTask> continuationFunction) => await continuationFunction(await task);
        public static async UniTask<TR> ContinueWith<T, TR>(this UniTask<T> task, Func<T, TR> continuationFunction) => continuationFunction(await task);

        // System.Threading.Tasks bridges -----------------------------------------------------------

        public static async Task AsTask(this UniTask task) => await task;

        /// <summary>A UniTask that observes the Task's completion from the player loop.</summary>
        public static UniTask<T> AsUniTask<T>(this Task<T> task)
        {
            var promise = new Promise<T>();
            Action complete = () =>
            {
                if (task.IsCanceled) promise.TrySetCanceled();
                else if (task.IsFaulted) promise.TrySetException(task.Exception.InnerException ?? task.Exception);
                else promise.TrySetResult(task.Result);
            };
            // A Task that is still running is polled once a frame at Update, so the UniTask ends
            // on the first frame after the Task does, rather than through a continuation on the
            // Task as in UniTask.
            if (task.IsCompleted) complete();
            else UniTaskLoop.Wait(PlayerLoopTiming.Update, default, () => task.IsCompleted).OnDone(complete);
            return new UniTask<T>(promise);
        }

        // UnityEngine.AsyncOperation (scene loads, web requests...): done when isDone. ----------------

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        /// <summary>As UniTask: awaiting a web request gives the request, or throws UnityWebRequestException when it failed.</summary>
        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
        {
            var promise = new Promise<UnityWebRequest>();
            asyncOperation.ToUniTask().OnDone(() =>
            {
                var request = asyncOperation.webRequest;
                if (request.result == UnityWebRequest.Result.Success) promise.TrySetResult(request);
                else promise.TrySetException(new UnityWebRequestException(request));
            });
            return new UniTask<UnityWebRequest>(promise).GetAwaiter();
        }

        public static UniTask ToUniTask(this AsyncOperation asyncOperation, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            // An operation that is already done gives a completed task even when the token is
            // already cancelled, whereas UniTask checks the token first and gives a cancelled
            // task.
            if (asyncOperation.isDone) return UniTask.CompletedTask;
            return UniTaskLoop.Wait(timing, cancellationToken, () => asyncOperation.isDone);
        }
    }
}
