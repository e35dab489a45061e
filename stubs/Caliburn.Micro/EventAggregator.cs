// Stands in for Caliburn.Micro's EventAggregator, IEventAggregator and IHandle<TMessage>
// (Caliburn.Micro 1.x): messages published to every subscriber that handles their type.
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>
    /// A subscriber that handles messages of type <typeparamref name="TMessage" />.
    /// </summary>
    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }

    /// <summary>
    /// Hands published messages to subscribers.
    /// </summary>
    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        void Unsubscribe(object subscriber);

        void Publish(object message);
    }

    /// <summary>
    /// Hands each published message, on the publishing thread, to every subscriber's
    /// <see cref="IHandle{TMessage}" /> whose message type the message is.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> _subscribers = new List<object>();

        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
            {
                if (!_subscribers.Contains(subscriber))
                    _subscribers.Add(subscriber);
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
                _subscribers.Remove(subscriber);
        }

        public void Publish(object message)
        {
            object[] subscribers;
            lock (_subscribers)
                subscribers = _subscribers.ToArray();

            var messageType = message.GetType();
            foreach (var subscriber in subscribers)
            {
                var handlers = subscriber.GetType().GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>))
                    .Where(i => i.GetGenericArguments()[0].IsAssignableFrom(messageType));
                foreach (var handler in handlers)
                    handler.GetMethod("Handle").Invoke(subscriber, new[] { message });
            }
        }
    }
}
