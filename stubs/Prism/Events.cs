// Stand-in for Prism's event aggregator (Prism.Events): one event object per type, each holding
// its subscribers; Publish calls them in turn on the publishing thread.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public abstract class EventBase { }

    public class PubSubEvent<TPayload> : EventBase
    {
        readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Unlike Prism, whose Subscribe keeps only a weak reference by default and returns a
        /// token, this stub holds each action strongly and returns nothing.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (subscribers) subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] actions;
            lock (subscribers) actions = subscribers.ToArray();
            foreach (Action<TPayload> action in actions) action(payload);
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase existing))
                    events[typeof(TEventType)] = existing = new TEventType();
                return (TEventType)existing;
            }
        }
    }
}
