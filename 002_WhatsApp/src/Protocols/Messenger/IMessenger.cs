/*
 * Declares a message bus contract. Recipients register actions for a message type, optionally
 * keyed by a token and optionally also for derived message types. Messages are sent by type alone,
 * with a token, or with a target type parameter, and registrations are removed by recipient,
 * message type, token or action. IExecuteWithObject describes a stored action that can be run with
 * an untyped parameter, marked for deletion and asked for its target.
 */
namespace WhatsApp.Protocols.Messenger
{
    using System;

    public interface IExecuteWithObject
    {
        void ExecuteWithObject(object parameter);
        void MarkForDeletion();

        object Target { get; }
    }

    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Register<TMessage>(object recipient, object token, Action<TMessage> action);
        void Register<TMessage>(object recipient, object token, bool receiveDerivedMessagesToo, Action<TMessage> action);
        void Register<TMessage>(object recipient, bool receiveDerivedMessagesToo, Action<TMessage> action);
        void Send<TMessage>(TMessage message);
        void Send<TMessage, TTarget>(TMessage message);
        void Send<TMessage>(TMessage message, object token);
        void Unregister(object recipient);
        void Unregister<TMessage>(object recipient);
        void Unregister<TMessage>(object recipient, object token);
        void Unregister<TMessage>(object recipient, Action<TMessage> action);
        void Unregister<TMessage>(object recipient, object token, Action<TMessage> action);
    }
}
