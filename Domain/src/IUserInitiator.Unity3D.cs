/*
 * Client-side protobuf contract for IUserInitiator requests. The payload table pairs each request
 * payload with its reply payload, row by row. UserInitiatorRef is the proxy: Create and Load wrap
 * the observer in an _Invoke payload inside a RequestMessage. They then either await a reply of
 * the tuple type or, through the IUserInitiator_NoReply view, send without waiting.
 * SurrogateForIUserInitiator lets a ref travel as its target alone and be rebuilt as a new
 * UserInitiatorRef.
 */
namespace Domain
{
    using System;
    using Akka.Interfaced;
    using ProtoBuf;
    using IActorRef = Akka.Interfaced.IRequestTarget;

    // Payload Table
    [PayloadTable(typeof(IUserInitiator), PayloadTableKind.Request)]
    public static class IUserInitiator_PayloadTable
    {
        public static Type[,] GetPayloadTypes()
        {
            // Each row is one method: the first column is what is sent, the second what comes
            // back.
            var array = new Type[,]
            {
                { typeof(Create_Invoke), typeof(Create_Return) },
                { typeof(Load_Invoke), typeof(Load_Return) },
            };
            return array;
        }

        /// <summary>
        /// The observer arrives without its channel; the receiver gives it one through
        /// IPayloadObserverUpdatable.
        /// </summary>
        [ProtoContract, TypeAlias.TypeAlias()]
        public class Create_Invoke : IInterfacedPayload, IAsyncInvokable, IPayloadObserverUpdatable
        {
            [ProtoMember(1)]
            public IUserEventObserver observer;

            public Type GetInterfaceType()
            {
                return typeof(IUserInitiator);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }

            /// <summary>
            /// Passes the observer to the updater only when one is set; a null observer is left as
            /// is.
            /// </summary>
            void IPayloadObserverUpdatable.Update(Action<IInterfacedObserver> updater)
            {
                if (observer != null)
                {
                    updater(observer);
                }
            }
        }

        [ProtoContract, TypeAlias.TypeAlias()]
        public class Load_Invoke : IInterfacedPayload, IAsyncInvokable, IPayloadObserverUpdatable
        {
            [ProtoMember(1)]
            public IUserEventObserver observer;

            public Type GetInterfaceType()
            {
                return typeof(IUserInitiator);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }

            void IPayloadObserverUpdatable.Update(Action<IInterfacedObserver> updater)
            {
                if (observer != null)
                {
                    updater(observer);
                }
            }
        }

        [ProtoContract, TypeAlias.TypeAlias()]
        public class Create_Return : IInterfacedPayload, IValueGetable
        {
            [ProtoMember(1)]
            public Tuple<TrackableUserServerConfig, TrackableUserContext> v;

            public Type GetInterfaceType()
            {
                return typeof(IUserInitiator);
            }

            public object Value { get { return v; } }
        }

        [ProtoContract, TypeAlias.TypeAlias()]
        public class Load_Return : IInterfacedPayload, IValueGetable
        {
            [ProtoMember(1)]
            public Tuple<TrackableUserServerConfig, TrackableUserContext> v;

            public Type GetInterfaceType()
            {
                return typeof(IUserInitiator);
            }

            public object Value { get { return v; } }
        }
    }
    // Proxy

    public class UserInitiatorRef : InterfacedActorRef, IUserInitiator, IUserInitiator_NoReply
    {
        public override Type InterfaceType
        {
            get { return typeof(IUserInitiator); }
        }

        public UserInitiatorRef()
            : base(null)
        {
        }

        public UserInitiatorRef(IRequestTarget target)
            : base(target)
        {
        }

        public UserInitiatorRef(IRequestTarget target, IRequestWaiter requestWaiter, TimeSpan? timeout = null)
            : base(target, requestWaiter, timeout)
        {
        }

        /// <summary>
        /// No copy is made: the same ref is returned typed as IUserInitiator_NoReply, so calls
        /// through it reach the explicit implementations below, which do not wait for a reply.
        /// </summary>
        public IUserInitiator_NoReply WithNoReply()
        {
            return this;
        }

        /// <summary>
        /// Returns a new ref with the same target and timeout and leaves this one unchanged;
        /// WithTimeout likewise keeps the target and waiter.
        /// </summary>
        public UserInitiatorRef WithRequestWaiter(IRequestWaiter requestWaiter)
        {
            return new UserInitiatorRef(Target, requestWaiter, Timeout);
        }

        public UserInitiatorRef WithTimeout(TimeSpan? timeout)
        {
            return new UserInitiatorRef(Target, RequestWaiter, timeout);
        }

        public Task<Tuple<TrackableUserServerConfig, TrackableUserContext>> Create(IUserEventObserver observer)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IUserInitiator_PayloadTable.Create_Invoke() { observer = observer };
            // The reply is read as the tuple type that Create_Return carries.
            return SendRequestAndReceive<Tuple<TrackableUserServerConfig, TrackableUserContext>>(__message);
        }

        public Task<Tuple<TrackableUserServerConfig, TrackableUserContext>> Load(IUserEventObserver observer)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IUserInitiator_PayloadTable.Load_Invoke() { observer = observer };
            return SendRequestAndReceive<Tuple<TrackableUserServerConfig, TrackableUserContext>>(__message);
        }

        void IUserInitiator_NoReply.Create(IUserEventObserver observer)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IUserInitiator_PayloadTable.Create_Invoke() { observer = observer };
            // Sends the same payload as Create but returns without waiting for a reply.
            SendRequest(__message);
        }

        void IUserInitiator_NoReply.Load(IUserEventObserver observer)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IUserInitiator_PayloadTable.Load_Invoke() { observer = observer };
            SendRequest(__message);
        }
    }

    [ProtoContract]
    public class SurrogateForIUserInitiator
    {
        /// <summary>
        /// In this file IActorRef is an alias for IRequestTarget, so only the ref's target is
        /// written, through SurrogateForIRequestTarget under DomainProtobufSerializer.
        /// </summary>
        [ProtoMember(1)]
        public IActorRef Target;

        [ProtoConverter]
        public static SurrogateForIUserInitiator Convert(IUserInitiator value)
        {
            if (value == null)
                return null;

            // The cast means only UserInitiatorRef instances can be converted; the request waiter
            // and timeout are not written.
            return new SurrogateForIUserInitiator
            {
                Target = ((UserInitiatorRef)value).Target,
            };
        }

        [ProtoConverter]
        public static IUserInitiator Convert(SurrogateForIUserInitiator value)
        {
            if (value == null)
                return null;

            // The rebuilt ref has only its target, with no request waiter or timeout.
            return new UserInitiatorRef(value.Target);
        }
    }
}
