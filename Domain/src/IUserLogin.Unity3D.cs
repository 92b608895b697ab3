/*
 * Client-side protobuf contract for IUserLogin. Its single Login request sends an id string and is
 * answered with an int and an IUserInitiator ref. UserLoginRef builds the request payload and
 * either awaits the reply or, through the IUserLogin_NoReply view, sends without waiting.
 * Login_Return lets the receiver reach the IUserInitiator inside its reply through
 * IPayloadActorRefUpdatable.
 */
namespace Domain
{
    using System;
    using Akka.Interfaced;
    using ProtoBuf;

    // Payload Table
    [PayloadTable(typeof(IUserLogin), PayloadTableKind.Request)]
    public static class IUserLogin_PayloadTable
    {
        public static Type[,] GetPayloadTypes()
        {
            var array = new Type[,]
            {
                { typeof(Login_Invoke), typeof(Login_Return) },
            };
            return array;
        }

        [ProtoContract, TypeAlias.TypeAlias()]
        public class Login_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public string iid;

            public Type GetInterfaceType()
            {
                return typeof(IUserLogin);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// The returned IUserInitiator is a ref bound by the server; the channel gives it its
        /// request waiter through IPayloadActorRefUpdatable.
        /// </summary>
        [ProtoContract, TypeAlias.TypeAlias()]
        public class Login_Return : IInterfacedPayload, IValueGetable, IPayloadActorRefUpdatable
        {
            /// <summary>
            /// Item2 is written through SurrogateForIUserInitiator, so the received ref holds only
            /// its target.
            /// </summary>
            [ProtoMember(1)]
            public Tuple<int, IUserInitiator> v;

            public Type GetInterfaceType()
            {
                return typeof(IUserLogin);
            }

            public object Value { get { return v; } }

            void IPayloadActorRefUpdatable.Update(Action<object> updater)
            {
                // The updater is called only when both the tuple and its IUserInitiator are
                // present; the int is never passed to it.
                if (v != null)
                {
                    if (v.Item2 != null) updater(v.Item2);
                }
            }
        }
    }
    // Proxy

    public class UserLoginRef : InterfacedActorRef, IUserLogin, IUserLogin_NoReply
    {
        public override Type InterfaceType
        {
            get { return typeof(IUserLogin); }
        }

        public UserLoginRef()
            : base(null)
        {
        }

        public UserLoginRef(IRequestTarget target)
            : base(target)
        {
        }

        public UserLoginRef(IRequestTarget target, IRequestWaiter requestWaiter, TimeSpan? timeout = null)
            : base(target, requestWaiter, timeout)
        {
        }

        /// <summary>
        /// Returns this same ref, typed so that Login goes to the explicit implementation that does
        /// not wait for a reply.
        /// </summary>
        public IUserLogin_NoReply WithNoReply()
        {
            return this;
        }

        /// <summary>
        /// Returns a new ref with the given waiter and the same target and timeout; this one is
        /// left unchanged.
        /// </summary>
        public UserLoginRef WithRequestWaiter(IRequestWaiter requestWaiter)
        {
            return new UserLoginRef(Target, requestWaiter, Timeout);
        }

        public UserLoginRef WithTimeout(TimeSpan? timeout)
        {
            return new UserLoginRef(Target, RequestWaiter, timeout);
        }

        public Task<Tuple<int, IUserInitiator>> Login(string iid)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IUserLogin_PayloadTable.Login_Invoke() { iid = iid };
            // The reply is read as the Tuple<int, IUserInitiator> that Login_Return carries.
            return SendRequestAndReceive<Tuple<int, IUserInitiator>>(__message);
        }

        void IUserLogin_NoReply.Login(string iid)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IUserLogin_PayloadTable.Login_Invoke() { iid = iid };
            SendRequest(__message);
        }
    }
}
