// Stand-in for the ResourceManager's operation handles (UnityEngine.ResourceManagement.AsyncOperations): operations that complete at once, succeeded or failed.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    internal sealed class CompletedOperation<TObject>
    {
        public AsyncOperationStatus Status;
        public TObject Result;
        public Exception Exception;
    }

    public readonly struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly CompletedOperation<TObject> op;

        private AsyncOperationHandle(CompletedOperation<TObject> op) { this.op = op; }

        internal static AsyncOperationHandle<TObject> Succeeded(TObject result) =>
            new AsyncOperationHandle<TObject>(new CompletedOperation<TObject> { Status = AsyncOperationStatus.Succeeded, Result = result });

        internal static AsyncOperationHandle<TObject> Failed(Exception exception) =>
            new AsyncOperationHandle<TObject>(new CompletedOperation<TObject> { Status = AsyncOperationStatus.Failed, Exception = exception });

        public bool IsValid() => op != null;
        public bool IsDone => op != null;
        public AsyncOperationStatus Status => op?.Status ?? AsyncOperationStatus.None;
        public TObject Result => op != null ? op.Result : default;
        public Exception OperationException => op?.Exception;
        public float PercentComplete => op != null ? 1f : 0f;

        /// <summary>The result as a task; a failed operation's task answers the default result, as Addressables does.</summary>
        public Task<TObject> Task => System.Threading.Tasks.Task.FromResult(Result);

        /// <summary>The operation is already complete, so a listener added now is called at once.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { value?.Invoke(this); }
            remove { }
        }

        public TObject WaitForCompletion() => Result;

        /// <summary>Awaiting a handle answers its result, or throws its exception when it failed.</summary>
        public Awaiter GetAwaiter() => new Awaiter(this);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly AsyncOperationHandle<TObject> handle;

            internal Awaiter(AsyncOperationHandle<TObject> handle) { this.handle = handle; }

            public bool IsCompleted => true;

            public TObject GetResult()
            {
                if (handle.Status == AsyncOperationStatus.Failed) throw handle.OperationException;
                return handle.Result;
            }

            public void OnCompleted(Action continuation) => continuation();
            public void UnsafeOnCompleted(Action continuation) => continuation();
        }
    }
}
