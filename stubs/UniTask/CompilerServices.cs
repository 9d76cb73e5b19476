// Stand-in for UniTask's async method builders: `async UniTask`, `async UniTask<T>` and `async UniTaskVoid` methods run synchronously until their first pending await.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>Holds a copy of the state machine so its MoveNext can be resumed by an awaiter.</summary>
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        private TStateMachine stateMachine;

        // The slot lives in the builder inside the state machine: it is set before the copy so the boxed copy shares it.
        public static Action Get(ref Action slot, ref TStateMachine stateMachine)
        {
            if (slot != null) return slot;
            var box = new StateMachineBox<TStateMachine>();
            slot = box.Run;
            box.stateMachine = stateMachine;
            return slot;
        }

        private void Run() => stateMachine.MoveNext();
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private Promise promise;
        private Action moveNext;
        private bool completed;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task
        {
            get
            {
                if (promise == null && !completed) promise = new Promise();
                return new UniTask(promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult()
        {
            if (promise == null) completed = true;
            else promise.TrySetResult();
        }

        public void SetException(Exception exception)
        {
            promise ??= new Promise();
            promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise();
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.Get(ref moveNext, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise();
            awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Get(ref moveNext, ref stateMachine));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> promise;
        private Action moveNext;
        private bool completed;
        private T result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task
        {
            get
            {
                if (promise == null && completed) return new UniTask<T>(result);
                promise ??= new Promise<T>();
                return new UniTask<T>(promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult(T value)
        {
            if (promise == null) { result = value; completed = true; }
            else promise.TrySetResult(value);
        }

        public void SetException(Exception exception)
        {
            promise ??= new Promise<T>();
            promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.Get(ref moveNext, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Get(ref moveNext, ref stateMachine));
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private Action moveNext;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { }

        public void SetException(Exception exception)
        {
            if (!(exception is OperationCanceledException)) UnityEngine.Debug.LogException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(StateMachineBox<TStateMachine>.Get(ref moveNext, ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Get(ref moveNext, ref stateMachine));
    }
}
