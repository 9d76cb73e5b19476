// Stand-in for UniTask's Addressables integration: ToUniTask on an operation handle (throws the operation's exception when it failed).
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    public static class AddressablesAsyncExtensions
    {
        public static async UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle) => await handle;
    }
}
