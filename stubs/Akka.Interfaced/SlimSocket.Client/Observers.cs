// Stand-in for Akka.Interfaced.SlimSocket.Client: the observer registry and the dispatcher that hands notifications to each observer.
using System;
using System.Collections.Generic;

namespace Akka.Interfaced.SlimSocket.Client
{
    public interface IObserverRegistry
    {
        TObserver Create<TObserver>(TObserver observer, bool startPending = false, bool keepOrder = false)
            where TObserver : IInterfacedObserver;
        bool Remove<TObserver>(TObserver observer)
            where TObserver : IInterfacedObserver;
    }

    // Create gives the observer proxy (the generated class named as the interface without its I)
    // whose id the server notifies; its channel is the observer's ObserverEventDispatcher.
    // Notifications are invoked as they come, so keepOrder holds either way.
    public class ObserverRegistry : IObserverRegistry
    {
        private readonly Dictionary<int, InterfacedObserver> _observers = new Dictionary<int, InterfacedObserver>();
        private int _lastObserverId;

        public TObserver Create<TObserver>(TObserver observer, bool startPending = false, bool keepOrder = false)
            where TObserver : IInterfacedObserver
        {
            var type = typeof(TObserver);
            var proxyType = type.Assembly.GetType(type.Namespace + "." + type.Name.Substring(1), true);
            var id = ++_lastObserverId;
            var proxy = (InterfacedObserver)Activator.CreateInstance(proxyType, new ObserverEventDispatcher(observer, startPending), id);
            _observers.Add(id, proxy);
            return (TObserver)(object)proxy;
        }

        public bool Remove<TObserver>(TObserver observer)
            where TObserver : IInterfacedObserver
        {
            return _observers.Remove(((InterfacedObserver)(object)observer).ObserverId);
        }

        internal void Notify(int observerId, IInterfacedPayload payload)
        {
            InterfacedObserver proxy;
            if (_observers.TryGetValue(observerId, out proxy))
                proxy.Channel.Notify(new NotificationMessage { ObserverId = observerId, InvokePayload = payload });
        }
    }

    // Invokes each notification on the observer in the order it came; while Pending, it keeps them
    // until Pending is set false.
    public class ObserverEventDispatcher : INotificationChannel
    {
        private readonly object _target;
        private readonly Queue<NotificationMessage> _pendingMessages = new Queue<NotificationMessage>();
        private bool _pending;

        public ObserverEventDispatcher(object target, bool startPending = false)
        {
            _target = target;
            _pending = startPending;
        }

        public bool Pending
        {
            get { return _pending; }
            set
            {
                _pending = value;
                while (_pending == false && _pendingMessages.Count > 0)
                    Invoke(_pendingMessages.Dequeue());
            }
        }

        public void Notify(NotificationMessage notificationMessage)
        {
            if (_pending)
                _pendingMessages.Enqueue(notificationMessage);
            else
                Invoke(notificationMessage);
        }

        private void Invoke(NotificationMessage notificationMessage)
        {
            ((IInvokable)notificationMessage.InvokePayload).Invoke(_target);
        }
    }

    public static class ObserverEventDispatcherExtensions
    {
        public static ObserverEventDispatcher GetEventDispatcher(this IInterfacedObserver observer)
        {
            return ((InterfacedObserver)observer).Channel as ObserverEventDispatcher;
        }
    }
}
