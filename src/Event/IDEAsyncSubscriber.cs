/*
 * Lets a type receive DEAsyncEvent messages of type T, returning an awaitable UniTask.
 */
using Cysharp.Threading.Tasks;

namespace Event
{
    public interface IDEAsyncSubscriber<T> where T : DEAsyncEvent
    {
        UniTask ReceiveMessage(T message);
    }
}
