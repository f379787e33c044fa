// Stand-in for Stylet's event aggregator (Stylet can't be had here): hands each published message to every
// subscriber's IHandle<T>.Handle whose T the message is.
using System.Collections.Generic;

namespace Stylet
{
    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object handler);
        void Unsubscribe(object handler);
        void Publish(object message);
    }

    public class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// This stub keeps strong references to its subscribers until Unsubscribe, unlike Stylet,
        /// which holds them weakly.
        /// </summary>
        readonly List<object> _handlers = new List<object>();

        public void Subscribe(object handler)
        {
            if (!_handlers.Contains(handler))
                _handlers.Add(handler);
        }

        public void Unsubscribe(object handler)
        {
            _handlers.Remove(handler);
        }

        public void Publish(object message)
        {
            foreach (var handler in _handlers.ToArray())
            {
                foreach (var type in handler.GetType().GetInterfaces())
                {
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IHandle<>)
                        && type.GetGenericArguments()[0].IsInstanceOfType(message))
                    {
                        type.GetMethod("Handle").Invoke(handler, new[] { message });
                    }
                }
            }
        }
    }
}
