using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Event
{
    public class DEAsyncEvent { }
    
    /// <summary>
    /// An async version of the passive publish/subscribe pattern for UniTask.
    ///
    /// Dispatch semantics:
    ///  - Per-subscriber strict serialization: messages from the same publisher to
    /// the same subscriber are awaited in order, one at a time.
    ///  - If an awaited subscriber throws, the exception is caught and logged, and
    /// dispatch continues with the next message in that subscriber's queue.
    ///  - Unsubscribed wrappers completely drain their queue before disposing. Messages
    /// are never cancelled silently — call sites own cancellation via a CancellationToken
    /// on their own messages.
    ///
    /// </summary>
    public abstract class IDEAsyncObserver<T> where T : DEAsyncEvent
    {
        private readonly List<SubscriberWrapper<T>> subscribers = new List<SubscriberWrapper<T>>();
        private T lastEmittedEvent;

        public void AddSubscriber(IDEAsyncSubscriber<T> subscriber, bool receiveLastEmittedMessage = false)
        {
            var wrapper = new SubscriberWrapper<T>(subscriber);
            subscribers.Add(wrapper);

            if (lastEmittedEvent != null && receiveLastEmittedMessage)
            {
                wrapper.Enqueue(lastEmittedEvent);
            }
        }

        // This removes the subscriber from dispatch, but it will still finish processing its current obligations. Note
        // that even though they won't receive any further messages via this observer, they might still receive messages
        // via the queue after their detachment if there is lag in how long it takes Unity to call OnDisable and
        // OnDestroy.
        public void DeleteSubscriber(IDEAsyncSubscriber<T> subscriber)
        {
            subscribers.RemoveAll(w => w.Subscriber == subscriber);
        }

        /// <summary>
        /// Fans out to all subscribers. Does not throw if a subscriber misbehaves;
        /// the dispatch helpers catch/log per message so that one broken subscriber
        /// can't stop the others from receiving the message.
        /// </summary>
        public void SendMessage(T message)
        {
            lastEmittedEvent = message;

            foreach (var wrapper in subscribers.ToList())
            {
                try
                {
                    wrapper.Enqueue(message);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Subscriber {wrapper} threw during {typeof(T).Name} broadcast: {ex}");
                }
            }
        }

        private class SubscriberWrapper<TMessage> where TMessage : DEAsyncEvent
        {
            private readonly Queue<TMessage> queue = new Queue<TMessage>();
            private bool isProcessing;

            public IDEAsyncSubscriber<TMessage> Subscriber { get; }

            public SubscriberWrapper(IDEAsyncSubscriber<TMessage> subscriber)
            {
                Subscriber = subscriber;
            }

            public void Enqueue(TMessage message)
            {
                queue.Enqueue(message);
                if (!isProcessing)
                {
                    ProcessNext();
                }
            }

            private async UniTaskVoid ProcessNext()
            {
                isProcessing = true;
                while (queue.Count > 0)
                {
                    var message = queue.Dequeue();
                    try
                    {
                        await Subscriber.ReceiveMessage(message);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"Subscriber threw exception: {ex}");
                    }
                }
                isProcessing = false;
            }
        }
    }
}
