// Stand-in for MessagePipe (with its Zenject integration): an in-memory broker per message type behind IPublisher<T>/ISubscriber<T>.
using System;
using System.Collections.Generic;
using Zenject;

namespace MessagePipe
{
    public interface IMessageHandler<TMessage>
    {
        void Handle(TMessage message);
    }

    public interface IPublisher<TMessage>
    {
        void Publish(TMessage message);
    }

    public interface ISubscriber<TMessage>
    {
        IDisposable Subscribe(IMessageHandler<TMessage> handler);
    }

    public sealed class MessagePipeOptions { }

    public sealed class MessageBroker<TMessage> : IPublisher<TMessage>, ISubscriber<TMessage>
    {
        readonly List<IMessageHandler<TMessage>> _handlers = new List<IMessageHandler<TMessage>>();

        public void Publish(TMessage message)
        {
            foreach (var handler in _handlers.ToArray()) handler.Handle(message);
        }

        public IDisposable Subscribe(IMessageHandler<TMessage> handler)
        {
            _handlers.Add(handler);
            return new Subscription(() => _handlers.Remove(handler));
        }
    }

    sealed class Subscription : IDisposable
    {
        Action _dispose;
        public Subscription(Action dispose) { _dispose = dispose; }
        public void Dispose() { _dispose?.Invoke(); _dispose = null; }
    }

    sealed class ActionHandler<TMessage> : IMessageHandler<TMessage>
    {
        readonly Action<TMessage> _action;
        public ActionHandler(Action<TMessage> action) { _action = action; }
        public void Handle(TMessage message) => _action(message);
    }

    public static class SubscriberExtensions
    {
        public static IDisposable Subscribe<TMessage>(this ISubscriber<TMessage> subscriber, Action<TMessage> handler)
            => subscriber.Subscribe(new ActionHandler<TMessage>(handler));
    }

    public static class DiContainerExtensions
    {
        /// <summary>
        /// Registers nothing and returns empty options, whereas MessagePipe's Zenject
        /// BindMessagePipe registers its core services in the container.
        /// </summary>
        public static MessagePipeOptions BindMessagePipe(this DiContainer builder) => new MessagePipeOptions();

        /// <summary>
        /// The options argument is unused here, and each call binds a new broker for that message
        /// type.
        /// </summary>
        public static DiContainer BindMessageBroker<TMessage>(this DiContainer builder, MessagePipeOptions options)
        {
            builder.Bind(typeof(IPublisher<TMessage>), typeof(ISubscriber<TMessage>), typeof(MessageBroker<TMessage>))
                .FromInstance(new MessageBroker<TMessage>()).AsSingle();
            return builder;
        }
    }
}
