// Stand-in for TinyMessenger: an in-memory publish/subscribe hub keyed by message type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TinyMessenger
{
    public interface ITinyMessage
    {
        object Sender { get; }
    }

    public abstract class TinyMessageBase : ITinyMessage
    {
        protected TinyMessageBase(object sender)
        {
            Sender = sender;
        }

        /// <summary>
        /// This stub holds the sender by strong reference, so Sender stays set for as long as the
        /// message exists; TinyMessenger's own TinyMessageBase keeps it behind a WeakReference, so
        /// there Sender can turn null once the sender is collected.
        /// </summary>
        public object Sender { get; }
    }

    public sealed class TinyMessageSubscriptionToken : IDisposable
    {
        readonly WeakReference<ITinyMessengerHub> hub;

        internal TinyMessageSubscriptionToken(ITinyMessengerHub hub, Type messageType)
        {
            this.hub = new WeakReference<ITinyMessengerHub>(hub);
            MessageType = messageType;
        }

        internal Type MessageType { get; }

        public void Dispose()
        {
            if (hub.TryGetTarget(out var target))
                target.Unsubscribe(this);
        }
    }

    /// <summary>
    /// This stub has only these four members; TinyMessenger's hub also has Subscribe overloads that
    /// take a message filter, a reference strength or a delivery proxy, and a PublishAsync that
    /// takes a completion callback.
    /// </summary>
    public interface ITinyMessengerHub
    {
        TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage;
        void Unsubscribe(TinyMessageSubscriptionToken subscriptionToken);
        void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage;
        void PublishAsync<TMessage>(TMessage message) where TMessage : class, ITinyMessage;
    }

    public class TinyMessengerHub : ITinyMessengerHub
    {
        sealed class Subscription
        {
            public TinyMessageSubscriptionToken Token;
            public Action<ITinyMessage> Deliver;
        }

        readonly List<Subscription> subscriptions = new List<Subscription>();

        public TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));
            var token = new TinyMessageSubscriptionToken(this, typeof(TMessage));
            lock (subscriptions)
                subscriptions.Add(new Subscription { Token = token, Deliver = m => deliveryAction((TMessage)m) });
            return token;
        }

        public void Unsubscribe(TinyMessageSubscriptionToken subscriptionToken)
        {
            if (subscriptionToken == null)
                throw new ArgumentNullException(nameof(subscriptionToken));
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.Token == subscriptionToken);
        }

        // Delivered to each subscriber of the message's type (or a base type of it), in subscription order, on the caller's thread.
        // A subscriber that throws does not stop delivery to the others.
        public void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            List<Subscription> targets;
            lock (subscriptions)
                targets = subscriptions.Where(s => s.Token.MessageType.IsInstanceOfType(message)).ToList();
            foreach (var target in targets)
            {
                try
                {
                    target.Deliver(message);
                }
                catch (Exception)
                {
                }
            }
        }

        // Delivered as Publish does, on a worker thread; the caller does not wait.
        public void PublishAsync<TMessage>(TMessage message) where TMessage : class, ITinyMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            Task.Run(() => Publish(message));
        }
    }
}
