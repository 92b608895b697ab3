// Stand-in for Akka.Interfaced (client flavour): the base of the generated actor proxies.
using System;

namespace Akka.Interfaced
{
    public abstract class InterfacedActorRef
    {
        public IRequestTarget Target { get; protected internal set; }
        public IRequestWaiter RequestWaiter { get; protected internal set; }
        public TimeSpan? Timeout { get; protected internal set; }

        public abstract Type InterfaceType { get; }

        protected InterfacedActorRef(IRequestTarget target)
        {
            Target = target;
            RequestWaiter = target != null ? target.DefaultRequestWaiter : null;
        }

        protected InterfacedActorRef(IRequestTarget target, IRequestWaiter requestWaiter, TimeSpan? timeout = null)
        {
            Target = target;
            RequestWaiter = requestWaiter;
            Timeout = timeout;
        }

        protected void SendRequest(RequestMessage message)
        {
            RequestWaiter.SendRequest(Target, message);
        }

        protected Task SendRequestAndWait(RequestMessage message)
        {
            return RequestWaiter.SendRequestAndWait(Target, message, Timeout);
        }

        protected Task<TReturn> SendRequestAndReceive<TReturn>(RequestMessage message)
        {
            return RequestWaiter.SendRequestAndReceive<TReturn>(Target, message, Timeout);
        }
    }
}
