// Stand-in for Prism CAL v2 (Microsoft.Practices.Composite.Events / .Presentation.Events): one event object per type, subscribers called on the chosen thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;

namespace Microsoft.Practices.Composite.Events
{
    /// <summary>
    /// Empty in this stub, unlike Prism's EventBase, which holds the subscriptions and offers
    /// Unsubscribe and Contains.
    /// </summary>
    public abstract class EventBase
    {
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase existing;
                if (!events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    /// <summary>Subscribers are held strongly (all of them are container singletons).</summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<Action<TPayload>, ThreadOption>> subscriptions = new List<KeyValuePair<Action<TPayload>, ThreadOption>>();

        /// <summary>
        /// Returns nothing, unlike Prism, whose Subscribe returns a SubscriptionToken for
        /// Unsubscribe.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            Subscribe(action, ThreadOption.PublisherThread);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            lock (subscriptions)
            {
                subscriptions.Add(new KeyValuePair<Action<TPayload>, ThreadOption>(action, threadOption));
            }
        }

        public void Publish(TPayload payload)
        {
            KeyValuePair<Action<TPayload>, ThreadOption>[] snapshot;
            lock (subscriptions)
            {
                snapshot = subscriptions.ToArray();
            }
            foreach (var subscription in snapshot)
            {
                Action<TPayload> action = subscription.Key;
                switch (subscription.Value)
                {
                    case ThreadOption.UIThread:
                        PublishOnUIThread(action, payload);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => action(payload));
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }

        /// <summary>Always queued on the application's dispatcher; dropped when there is no application.</summary>
        private static void PublishOnUIThread(Action<TPayload> action, TPayload payload)
        {
            Application application = Application.Current;
            if (application != null)
            {
                application.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action, payload);
            }
        }
    }
}
