// Stand-in for Akka.Interfaced (client flavour): observers, notifications and the payload hooks a channel uses.
using System;

namespace Akka.Interfaced
{
    public interface IInvokable
    {
        void Invoke(object target);
    }

    public interface IPayloadActorRefUpdatable
    {
        void Update(Action<object> updater);
    }

    public interface IPayloadObserverUpdatable
    {
        void Update(Action<IInterfacedObserver> updater);
    }

    public class NotificationMessage
    {
        public int ObserverId;
        public IInterfacedPayload InvokePayload;
    }

    public interface INotificationChannel
    {
        void Notify(NotificationMessage notificationMessage);
    }

    // The proxy of an observer: each call becomes a notification sent through Channel to ObserverId.
    public abstract class InterfacedObserver : IInterfacedObserver
    {
        public INotificationChannel Channel { get; set; }
        public int ObserverId { get; set; }

        protected InterfacedObserver(INotificationChannel channel, int observerId)
        {
            Channel = channel;
            ObserverId = observerId;
        }

        protected void Notify(IInterfacedPayload payload)
        {
            Channel.Notify(new NotificationMessage { ObserverId = ObserverId, InvokePayload = payload });
        }
    }
}
