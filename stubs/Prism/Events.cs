// Stand-in for Prism 6's event aggregator (Prism.Core): one event object per type, subscribers called
// on the publisher's thread or, with ThreadOption.UIThread, posted to the synchronization context
// the aggregator was made on.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    /// <summary>
    /// Prism also offers BackgroundThread, which this stub lacks.
    /// </summary>
    public enum ThreadOption
    {
        PublisherThread,
        UIThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = synchronizationContext };
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        public SynchronizationContext SynchronizationContext { get; set; }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<Action<TPayload>, ThreadOption>> subscriptions = new List<KeyValuePair<Action<TPayload>, ThreadOption>>();

        public void Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        /// <summary>
        /// Subscriptions here hold strong references and return nothing, while Prism keeps only
        /// weak references to subscribers by default and returns a SubscriptionToken.
        /// </summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            lock (subscriptions)
            {
                subscriptions.Add(new KeyValuePair<Action<TPayload>, ThreadOption>(action, threadOption));
            }
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (subscriptions)
            {
                var index = subscriptions.FindIndex(s => s.Key == subscriber);
                if (index >= 0)
                {
                    subscriptions.RemoveAt(index);
                }
            }
        }

        public void Publish(TPayload payload)
        {
            KeyValuePair<Action<TPayload>, ThreadOption>[] current;
            lock (subscriptions)
            {
                current = subscriptions.ToArray();
            }
            foreach (var subscription in current)
            {
                if (subscription.Value == ThreadOption.UIThread)
                {
                    SynchronizationContext.Post(o => subscription.Key((TPayload)o), payload);
                }
                else
                {
                    subscription.Key(payload);
                }
            }
        }
    }
}
