namespace WhatsApp.Protocols.Messenger
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Delivers messages to the recipients registered for their type (and token, when one is given).
    /// </summary>
    public class Messenger : IMessenger
    {
        /// <summary>
        /// One per Register call. Duplicates are kept, so registering the same action twice
        /// delivers each message twice.
        /// </summary>
        private class Registration
        {
            public object Recipient;
            public Type MessageType;
            public object Token;
            public bool ReceiveDerivedMessagesToo;
            public Delegate Action;
        }

        private readonly List<Registration> _registrations = new List<Registration>();

        /// <summary>
        /// Protocols sends through this instance, so a host must register here to receive those
        /// messages.
        /// </summary>
        public static IMessenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            Register(recipient, null, false, action);
        }

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            Register(recipient, token, false, action);
        }

        public void Register<TMessage>(object recipient, bool receiveDerivedMessagesToo, Action<TMessage> action)
        {
            Register(recipient, null, receiveDerivedMessagesToo, action);
        }

        public void Register<TMessage>(object recipient, object token, bool receiveDerivedMessagesToo, Action<TMessage> action)
        {
            lock (_registrations)
            {
                _registrations.Add(new Registration { Recipient = recipient, MessageType = typeof(TMessage), Token = token, ReceiveDerivedMessagesToo = receiveDerivedMessagesToo, Action = action });
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Send(message, null, null);
        }

        public void Send<TMessage, TTarget>(TMessage message)
        {
            Send(message, null, typeof(TTarget));
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            Send(message, token, null);
        }

        private void Send<TMessage>(TMessage message, object token, Type targetType)
        {
            List<Registration> receivers;
            // The matches are copied under the lock and invoked outside it. This lets a handler
            // register or unregister without the list changing mid-loop.
            lock (_registrations)
            {
                // Tokens are matched with Equals, so a send without a token reaches only
                // registrations without one. The type checked is the static TMessage, not the
                // runtime type of the message.
                receivers = _registrations.Where(r => Equals(r.Token, token)
                    && (r.MessageType == typeof(TMessage) || (r.ReceiveDerivedMessagesToo && r.MessageType.IsAssignableFrom(typeof(TMessage))))
                    && (targetType == null || targetType.IsInstanceOfType(r.Recipient))).ToList();
            }
            foreach (var receiver in receivers)
            {
                // DynamicInvoke wraps a handler's exception in a TargetInvocationException. The
                // exception ends delivery to the remaining receivers.
                receiver.Action.DynamicInvoke(message);
            }
        }

        public void Unregister(object recipient)
        {
            // The recipient is compared by reference.
            Remove(r => r.Recipient == recipient);
        }

        public void Unregister<TMessage>(object recipient)
        {
            Remove(r => r.Recipient == recipient && r.MessageType == typeof(TMessage));
        }

        public void Unregister<TMessage>(object recipient, object token)
        {
            Remove(r => r.Recipient == recipient && r.MessageType == typeof(TMessage) && Equals(r.Token, token));
        }

        public void Unregister<TMessage>(object recipient, Action<TMessage> action)
        {
            // Delegates are equal only with the same target and method, so a new lambda matches
            // nothing.
            Remove(r => r.Recipient == recipient && r.MessageType == typeof(TMessage) && Equals(r.Action, action));
        }

        public void Unregister<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            Remove(r => r.Recipient == recipient && r.MessageType == typeof(TMessage) && Equals(r.Token, token) && Equals(r.Action, action));
        }

        private void Remove(Predicate<Registration> match)
        {
            lock (_registrations)
            {
                _registrations.RemoveAll(match);
            }
        }
    }
}
