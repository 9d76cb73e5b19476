/*
 * Synchronous publish/subscribe base: each concrete observer keeps its own subscriber list and the
 * last event sent, and SendMessage calls every subscriber in turn on the caller's thread before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Event
{
    public abstract class IDEObserver<T> where T : DEEvent
    {
        private readonly List<IDESubscriber<T>> subscribers = new List<IDESubscriber<T>>();
        private T lastEmittedEvent;

        public void AddSubscriber(IDESubscriber<T> subscriber, bool receiveLastEmittedMessage = false)
        {
            subscribers.Add(subscriber);
            
            // Replay happens only when asked for and only after at least one message was sent; an
            // exception thrown here is not caught, unlike in SendMessage.
            if (lastEmittedEvent != null && receiveLastEmittedMessage)
            {
                subscriber.ReceiveMessage(lastEmittedEvent);
            }
        }

        public void DeleteSubscriber(IDESubscriber<T> subscriber)
        {
            // AddSubscriber does not check for duplicates, and Remove drops only the first match,
            // so a subscriber added twice needs two removals.
            subscribers.Remove(subscriber);
        }

        public void SendMessage(T message)
        {
            lastEmittedEvent = message;
            
            // Iterates a snapshot, so subscribers may add or remove subscribers during delivery;
            // one added mid-broadcast misses this message, one removed still gets it.
            foreach (var subscriber in subscribers.ToList())
            {
                try
                {
                    subscriber.ReceiveMessage(message);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Subscriber {subscriber} threw during {typeof(T).Name} broadcast: {ex}");
                }
            }
        }
    }
}
