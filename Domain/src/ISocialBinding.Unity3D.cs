/*
 * Wire contracts and client-side proxy for the ISocialBinding actor interface.
 * ISocialBinding_PayloadTable defines one protobuf message per method, holding that call's
 * arguments. It also defines CheckSocialBinding_Return for the only call that answers with a
 * value, a Tuple<int, string>. SocialBindingRef builds a RequestMessage around the matching
 * payload for each call and sends it to Target, either returning a task or, through
 * ISocialBinding_NoReply, returning nothing. SurrogateForISocialBinding lets a reference to this
 * interface travel inside other protobuf messages by writing only its Target and rebuilding a
 * SocialBindingRef on read.
 */
namespace Domain
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Akka.Interfaced;
    using ProtoBuf;
    using IActorRef = Akka.Interfaced.IRequestTarget;

    // Payload Table
    [PayloadTable(typeof(ISocialBinding), PayloadTableKind.Request)]
    public static class ISocialBinding_PayloadTable
    {
        /// <summary>
        /// Four rows in the same order the proxy declares its methods; CheckSocialBinding is the
        /// only request with a reply type, and the other three answer with plain tasks.
        /// </summary>
        public static Type[,] GetPayloadTypes()
        {
            var array = new Type[,]
            {
                { typeof(BindDevice_Invoke), null },
                { typeof(BindSocialId_Invoke), null },
                { typeof(CheckSocialBinding_Invoke), typeof(CheckSocialBinding_Return) },
                { typeof(CreateUserWithSocialBinding_Invoke), null },
            };
            return array;
        }

        /// <summary>
        /// Carries all five BindDevice arguments; the field tags follow the parameter order, with
        /// iid as 1 through socialAuth as 5.
        /// </summary>
        [ProtoContract, TypeAlias.TypeAlias()]
        public class BindDevice_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public string iid;
            [ProtoMember(2)]
            public int uid;
            [ProtoMember(3)]
            public SocialBindType type;
            [ProtoMember(4)]
            public string socialId;
            [ProtoMember(5)]
            public string socialAuth;

            public Type GetInterfaceType()
            {
                return typeof(ISocialBinding);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }
        /// <summary>
        /// Same fields as BindDevice_Invoke minus iid, so each tag shifts down by one: uid is tag 1
        /// here but tag 2 there. Tags are scoped per message, so the two do not clash.
        /// </summary>
        [ProtoContract, TypeAlias.TypeAlias()]
        public class BindSocialId_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public int uid;
            [ProtoMember(2)]
            public SocialBindType type;
            [ProtoMember(3)]
            public string socialId;
            [ProtoMember(4)]
            public string socialAuth;

            public Type GetInterfaceType()
            {
                return typeof(ISocialBinding);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }
        /// <summary>
        /// The lookup sends only type and socialId, with no uid or auth string.
        /// </summary>
        [ProtoContract, TypeAlias.TypeAlias()]
        public class CheckSocialBinding_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public SocialBindType type;
            [ProtoMember(2)]
            public string socialId;

            public Type GetInterfaceType()
            {
                return typeof(ISocialBinding);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }
        /// <summary>
        /// Like BindDevice_Invoke but without uid; iid keeps tag 1 and the remaining fields take
        /// tags 2 to 4.
        /// </summary>
        [ProtoContract, TypeAlias.TypeAlias()]
        public class CreateUserWithSocialBinding_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public string iid;
            [ProtoMember(2)]
            public SocialBindType type;
            [ProtoMember(3)]
            public string socialId;
            [ProtoMember(4)]
            public string socialAuth;

            public Type GetInterfaceType()
            {
                return typeof(ISocialBinding);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// The reply value is a Tuple&lt;int, string&gt; under tag 1; Value returns it as object so
        /// SendRequestAndReceive&lt;Tuple&lt;int, string&gt;&gt; can hand it to the caller.
        /// </summary>
        [ProtoContract, TypeAlias.TypeAlias()]
        public class CheckSocialBinding_Return : IInterfacedPayload, IValueGetable
        {
            [ProtoMember(1)]
            public Tuple<int, string> v;

            public Type GetInterfaceType()
            {
                return typeof(ISocialBinding);
            }

            public object Value { get { return v; } }
        }
    }
    // Proxy

    public class SocialBindingRef : InterfacedActorRef, ISocialBinding, ISocialBinding_NoReply
    {
        /// <summary>
        /// Names ISocialBinding as the interface this reference proxies.
        /// </summary>
        public override Type InterfaceType
        {
            get { return typeof(ISocialBinding); }
        }

        public SocialBindingRef()
            : base(null)
        {
        }

        public SocialBindingRef(IRequestTarget target)
            : base(target)
        {
        }

        public SocialBindingRef(IRequestTarget target, IRequestWaiter requestWaiter, TimeSpan? timeout = null)
            : base(target, requestWaiter, timeout)
        {
        }

        /// <summary>
        /// Returns this instance viewed as ISocialBinding_NoReply, sharing Target, waiter and
        /// timeout with it.
        /// </summary>
        public ISocialBinding_NoReply WithNoReply()
        {
            return this;
        }

        /// <summary>
        /// Returns a new SocialBindingRef with the given waiter and the current Target and Timeout;
        /// the original is not modified.
        /// </summary>
        public new SocialBindingRef WithRequestWaiter(IRequestWaiter requestWaiter)
        {
            return new SocialBindingRef(Target, requestWaiter, Timeout);
        }

        /// <summary>
        /// Copies Target and RequestWaiter into a new reference with the given timeout; the
        /// parameter is nullable, so null is accepted.
        /// </summary>
        public new SocialBindingRef WithTimeout(TimeSpan? timeout)
        {
            return new SocialBindingRef(Target, RequestWaiter, timeout);
        }

        /// <summary>
        /// Each awaited method copies its arguments field by field into the matching payload; this
        /// one returns a Task with no result value.
        /// </summary>
        public Task BindDevice(string iid, int uid, SocialBindType type, string socialId, string socialAuth)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new ISocialBinding_PayloadTable.BindDevice_Invoke() { iid = iid, uid = uid, type = type, socialId = socialId, socialAuth = socialAuth };
            return SendRequestAndWait(__message);
        }
        public Task BindSocialId(int uid, SocialBindType type, string socialId, string socialAuth)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new ISocialBinding_PayloadTable.BindSocialId_Invoke() { uid = uid, type = type, socialId = socialId, socialAuth = socialAuth };
            return SendRequestAndWait(__message);
        }
        /// <summary>
        /// This is the only awaited call with a result: the task yields the tuple from
        /// CheckSocialBinding_Return.v.
        /// </summary>
        public Task<Tuple<int, string>> CheckSocialBinding(SocialBindType type, string socialId)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new ISocialBinding_PayloadTable.CheckSocialBinding_Invoke() { type = type, socialId = socialId };
            return SendRequestAndReceive<Tuple<int, string>>(__message);
        }
        public Task CreateUserWithSocialBinding(string iid, SocialBindType type, string socialId, string socialAuth)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new ISocialBinding_PayloadTable.CreateUserWithSocialBinding_Invoke() { iid = iid, type = type, socialId = socialId, socialAuth = socialAuth };
            return SendRequestAndWait(__message);
        }

        void ISocialBinding_NoReply.BindDevice(string iid, int uid, SocialBindType type, string socialId, string socialAuth)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new ISocialBinding_PayloadTable.BindDevice_Invoke() { iid = iid, uid = uid, type = type, socialId = socialId, socialAuth = socialAuth };
            SendRequest(__message);
        }
        void ISocialBinding_NoReply.BindSocialId(int uid, SocialBindType type, string socialId, string socialAuth)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new ISocialBinding_PayloadTable.BindSocialId_Invoke() { uid = uid, type = type, socialId = socialId, socialAuth = socialAuth };
            SendRequest(__message);
        }
        /// <summary>
        /// Sends the lookup with no task, so the tuple the target answers with is never handed to
        /// this caller.
        /// </summary>
        void ISocialBinding_NoReply.CheckSocialBinding(SocialBindType type, string socialId)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new ISocialBinding_PayloadTable.CheckSocialBinding_Invoke() { type = type, socialId = socialId };
            SendRequest(__message);
        }
        void ISocialBinding_NoReply.CreateUserWithSocialBinding(string iid, SocialBindType type, string socialId, string socialAuth)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new ISocialBinding_PayloadTable.CreateUserWithSocialBinding_Invoke() { iid = iid, type = type, socialId = socialId, socialAuth = socialAuth };
            SendRequest(__message);
        }
    }

    [ProtoContract]
    public class SurrogateForISocialBinding
    {
        [ProtoMember(1)]
        public IActorRef Target;

        /// <summary>
        /// Requires the reference to be a SocialBindingRef for the cast to succeed; a null
        /// reference serializes as null.
        /// </summary>
        [ProtoConverter]
        public static SurrogateForISocialBinding Convert(ISocialBinding value)
        {
            if (value == null)
                return null;

            return new SurrogateForISocialBinding
            {
                Target = ((SocialBindingRef)value).Target,
            };
        }

        /// <summary>
        /// Rebuilds a SocialBindingRef from the stored Target using the single-argument
        /// constructor, so no waiter or timeout survives the round trip.
        /// </summary>
        [ProtoConverter]
        public static ISocialBinding Convert(SurrogateForISocialBinding value)
        {
            if (value == null)
                return null;

            return new SocialBindingRef(value.Target);
        }
    }
}
