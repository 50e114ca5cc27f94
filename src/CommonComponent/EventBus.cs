/*
 * Keeps one combined delegate per event type in a static dictionary. StartListeningEvent adds to
 * that chain and StopListeningEvent removes from it. TriggerEvent looks up the exact type T, so a
 * listener for a base type never receives a derived event, and an event with no listeners does
 * nothing.
 */
using System;
using System.Collections.Generic;

namespace CommonComponent
{
    /// <summary>
    /// Synchronous event bus: a triggered event reaches every listener of its type before TriggerEvent returns.
    /// </summary>
    public static class EventBus
    {
        private static readonly Dictionary<Type, Delegate> listeners = new Dictionary<Type, Delegate>();

        public static void StartListeningEvent<T>(Action<T> listener)
        {
            listeners.TryGetValue(typeof(T), out var current);
            listeners[typeof(T)] = Delegate.Combine(current, listener);
        }

        public static void StopListeningEvent<T>(Action<T> listener)
        {
            if (listeners.TryGetValue(typeof(T), out var current))
            {
                listeners[typeof(T)] = Delegate.Remove(current, listener);
            }
        }

        public static void TriggerEvent<T>(T theEvent)
        {
            if (listeners.TryGetValue(typeof(T), out var current))
            {
                (current as Action<T>)?.Invoke(theEvent);
            }
        }
    }
}
