// Stand-in for UniTask's IEnumerator.ToUniTask: runs a coroutine on the stand-in engine and completes when it ends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class EnumeratorAsyncExtensions
    {
        /// <summary>Runs the coroutine on <paramref name="coroutineRunner"/> (it stops if the runner is destroyed, as in Unity).</summary>
        public static UniTask ToUniTask(this IEnumerator enumerator, MonoBehaviour coroutineRunner) =>
            Start(coroutineRunner, enumerator, default);

        /// <summary>Runs the coroutine on a hidden runner object kept across scene loads.</summary>
        public static UniTask ToUniTask(this IEnumerator enumerator, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Start(HiddenRunner, enumerator, cancellationToken);

        /// <summary>`await enumerator` runs it like ToUniTask().</summary>
        public static UniTask.Awaiter GetAwaiter(this IEnumerator enumerator) => enumerator.ToUniTask().GetAwaiter();

        private static UniTask Start(MonoBehaviour runner, IEnumerator enumerator, CancellationToken cancellationToken)
        {
            var promise = new Promise();
            runner.StartCoroutine(Drive(enumerator, promise, cancellationToken));
            return new UniTask(promise);
        }

        /// <summary>
        /// Steps nested enumerators itself (so their exceptions reach the promise) and hands every other yielded
        /// value (null, WaitForSeconds, AsyncOperation, ...) to the engine's coroutine runner.
        /// </summary>
        private static IEnumerator Drive(IEnumerator root, Promise promise, CancellationToken cancellationToken)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                if (cancellationToken.IsCancellationRequested) { promise.TrySetCanceled(cancellationToken); yield break; }
                var top = stack.Peek();
                object current;
                try
                {
                    if (!top.MoveNext()) { stack.Pop(); continue; }
                    current = top.Current;
                }
                catch (Exception e) { promise.TrySetException(e); yield break; }
                if (current is IEnumerator nested) stack.Push(nested);
                else yield return current;
            }
            promise.TrySetResult();
        }

        private sealed class HiddenCoroutineRunner : MonoBehaviour { }

        private static MonoBehaviour hiddenRunner;

        private static MonoBehaviour HiddenRunner
        {
            get
            {
                if (hiddenRunner == null)
                {
                    var gameObject = new GameObject("UniTask Coroutine Runner");
                    UnityEngine.Object.DontDestroyOnLoad(gameObject);
                    hiddenRunner = gameObject.AddComponent<HiddenCoroutineRunner>();
                }
                return hiddenRunner;
            }
        }
    }
}
