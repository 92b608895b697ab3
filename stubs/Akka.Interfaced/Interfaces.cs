// Stand-in for Akka.Interfaced (client flavour): the task, payload and request types the generated code uses.
using System;

namespace Akka.Interfaced
{
    public enum TaskStatus
    {
        Created,
        WaitingForActivation,
        WaitingToRun,
        Running,
        WaitingForChildrenToComplete,
        RanToCompletion,
        Canceled,
        Faulted
    }

    public interface Task
    {
        object WaitHandle { get; }
        Exception Exception { get; }
        TaskStatus Status { get; }
    }

    public interface Task<TResult> : Task
    {
        TResult Result { get; }
    }

    public interface IInterfacedActor
    {
    }

    public interface IInterfacedObserver
    {
    }

    public interface IInterfacedPayload
    {
        Type GetInterfaceType();
    }

    public interface IAsyncInvokable
    {
        Task<IValueGetable> InvokeAsync(object target);
    }

    public interface IValueGetable
    {
        object Value { get; }
    }

    public interface IRequestTarget
    {
        IRequestWaiter DefaultRequestWaiter { get; }
    }

    public interface IRequestWaiter
    {
        void SendRequest(IRequestTarget target, RequestMessage requestMessage);
        Task SendRequestAndWait(IRequestTarget target, RequestMessage requestMessage, TimeSpan? timeout);
        Task<TReturn> SendRequestAndReceive<TReturn>(IRequestTarget target, RequestMessage requestMessage, TimeSpan? timeout);
    }

    public class RequestMessage
    {
        public int RequestId;
        public IInterfacedPayload InvokePayload;
    }

    public enum PayloadTableKind
    {
        Request = 1,
        Notification = 2,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PayloadTableAttribute : Attribute
    {
        public Type Type { get; private set; }
        public PayloadTableKind Kind { get; private set; }

        public PayloadTableAttribute(Type type, PayloadTableKind kind)
        {
            Type = type;
            Kind = kind;
        }
    }
}
