/*
 * Checks the delivery rules of the event observers using plain listener classes. A throwing
 * subscriber must not stop the others, and a late subscriber gets the last message only when it
 * asks for it. An async observer runs one message handler to its end before starting the next.
 * Subscribers are removed in finally, or right after subscribing, because the observers are static
 * singletons shared across tests.
 */
using Cysharp.Threading.Tasks;
using Event;
using UnityEngine;
using Xunit;

namespace Tests;

public class EventBusTests
{
    private class ThemeListener : IDESubscriber<DEThemeEvent>
    {
        public readonly List<DEThemeEvent> Received = new();
        public bool Throws;

        public void ReceiveMessage(DEThemeEvent message)
        {
            Received.Add(message);
            // The message is recorded before the throw, so the test can see that the failing
            // listener was reached too.
            if (Throws) throw new InvalidOperationException("listener failed");
        }
    }

    private class NotificationListener : IDEAsyncSubscriber<DESysNotificationEvent>
    {
        public readonly List<string> Log = new();

        public async UniTask ReceiveMessage(DESysNotificationEvent message)
        {
            Log.Add("start " + message.NotificationDescriptionStringId);
            await UniTask.Yield();
            Log.Add("end " + message.NotificationDescriptionStringId);
        }
    }

    [Fact]
    public void SendMessageReachesEverySubscriberEvenWhenOneThrows()
    {
        var failing = new ThemeListener { Throws = true };
        var other = new ThemeListener();
        DEThemeObserver.Instance.AddSubscriber(failing);
        DEThemeObserver.Instance.AddSubscriber(other);
        try
        {
            var message = new DEThemeEvent(null);
            DEThemeObserver.Instance.SendMessage(message);

            Assert.Same(message, Assert.Single(failing.Received));
            Assert.Same(message, Assert.Single(other.Received));
        }
        finally
        {
            DEThemeObserver.Instance.DeleteSubscriber(failing);
            DEThemeObserver.Instance.DeleteSubscriber(other);
        }
    }

    [Fact]
    public void LateSubscriberGetsTheLastMessageOnlyWhenItAsks()
    {
        var message = new DEThemeEvent(null);
        DEThemeObserver.Instance.SendMessage(message);

        var asking = new ThemeListener();
        var notAsking = new ThemeListener();
        // The message was sent before either listener subscribed. Only the listener passing
        // receiveLastEmittedMessage gets it, right away, before both are removed on the next
        // lines.
        DEThemeObserver.Instance.AddSubscriber(asking, receiveLastEmittedMessage: true);
        DEThemeObserver.Instance.AddSubscriber(notAsking);
        DEThemeObserver.Instance.DeleteSubscriber(asking);
        DEThemeObserver.Instance.DeleteSubscriber(notAsking);

        Assert.Same(message, Assert.Single(asking.Received));
        Assert.Empty(notAsking.Received);
    }

    [Fact]
    public void AsyncObserverDeliversMessagesToASubscriberOneAtATime()
    {
        var listener = new NotificationListener();
        DESystemNotificationObserver.Instance.AddSubscriber(listener);
        try
        {
            DESysNotificationEvent.Sender.SendSystemNotification(DESystemNotificationType.Default, "first");
            DESysNotificationEvent.Sender.SendSystemNotification(DESystemNotificationType.Default, "second");
            // Right after both sends, only the first handler has started; it is suspended at its
            // Yield, and the second waits rather than starting alongside it.
            Assert.Equal(new[] { "start first" }, listener.Log);

            EngineLoop.RunFrames(3);

            // Three frames let the first handler finish and the second run in full, in order.
            Assert.Equal(new[] { "start first", "end first", "start second", "end second" }, listener.Log);
        }
        finally
        {
            DESystemNotificationObserver.Instance.DeleteSubscriber(listener);
        }
    }
}
