// Stand-in for Prism 2 (Microsoft.Practices.Composite, the Composite Application Library): a small working
// replacement of its event aggregator. Events really reach their subscribers.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Events
{
    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
    }

    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase;
    }

    /// <summary>Hands out one event object per event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase
        {
            EventBase ev;
            if (!_events.TryGetValue(typeof(TEvent), out ev))
            {
                ev = Activator.CreateInstance<TEvent>();
                _events[typeof(TEvent)] = ev;
            }
            return (TEvent)ev;
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    using Microsoft.Practices.Composite.Events;

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> _subscribers =
            new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            SubscriptionToken token = new SubscriptionToken();
            // This stub holds each subscriber by strong reference until it is unsubscribed, unlike
            // Prism, whose default Subscribe keeps only a weak reference and so lets an
            // unreferenced subscriber be collected.
            _subscribers.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            _subscribers.RemoveAll(s => s.Key == token);
        }

        public virtual void Publish(TPayload payload)
        {
            foreach (KeyValuePair<SubscriptionToken, Action<TPayload>> s in _subscribers.ToArray())
            {
                s.Value(payload);
            }
        }
    }
}
