/*
 * Lets a type receive DEEvent messages of type T synchronously, with no return value.
 */
namespace Event
{
    public interface IDESubscriber<T> where T : DEEvent
    {
        void ReceiveMessage(T message);
    }
}
