/*
 * Client-side proxy and wire contracts for the IMiniGameManager actor interface.
 * MiniGameManagerRef wraps each call in a RequestMessage carrying an *_Invoke payload and sends it
 * to Target. It awaits the reply unless the call goes through IMiniGameManager_NoReply.
 * UpdateScore is the only call that returns a value, an int carried in UpdateScore_Return.
 * SurrogateForIMiniGameManager serializes a reference as its Target alone.
 */
namespace Domain
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Akka.Interfaced;
    using ProtoBuf;
    using IActorRef = Akka.Interfaced.IRequestTarget;
    // Proxy

    public class MiniGameManagerRef : InterfacedActorRef, IMiniGameManager, IMiniGameManager_NoReply
    {
        public override Type InterfaceType
        {
            get { return typeof(IMiniGameManager); }
        }

        public MiniGameManagerRef()
            : base(null)
        {
        }

        public MiniGameManagerRef(IRequestTarget target)
            : base(target)
        {
        }

        public MiniGameManagerRef(IRequestTarget target, IRequestWaiter requestWaiter, TimeSpan? timeout = null)
            : base(target, requestWaiter, timeout)
        {
        }

        /// <summary>
        /// Hands back this instance under the no-reply interface; no copy is made, so waiter and
        /// timeout remain those of this reference.
        /// </summary>
        public IMiniGameManager_NoReply WithNoReply()
        {
            return this;
        }

        /// <summary>
        /// Produces a separate reference sharing Target and Timeout with the new waiter; this
        /// instance keeps its own waiter.
        /// </summary>
        public new MiniGameManagerRef WithRequestWaiter(IRequestWaiter requestWaiter)
        {
            return new MiniGameManagerRef(Target, requestWaiter, Timeout);
        }

        public new MiniGameManagerRef WithTimeout(TimeSpan? timeout)
        {
            return new MiniGameManagerRef(Target, RequestWaiter, timeout);
        }

        /// <summary>
        /// RefreshAll_Invoke has no fields, so the message carries only the payload type itself,
        /// and the task completes without a value.
        /// </summary>
        public Task RefreshAll()
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IMiniGameManager_PayloadTable.RefreshAll_Invoke() { };
            return SendRequestAndWait(__message);
        }
        /// <summary>
        /// Sends uid, dataId and score; the task resolves to the int stored in
        /// UpdateScore_Return.v, read back through its boxed Value.
        /// </summary>
        public Task<int> UpdateScore(int uid, int dataId, int score)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IMiniGameManager_PayloadTable.UpdateScore_Invoke() { uid = uid, dataId = dataId, score = score };
            return SendRequestAndReceive<int>(__message);
        }

        void IMiniGameManager_NoReply.RefreshAll()
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IMiniGameManager_PayloadTable.RefreshAll_Invoke() { };
            SendRequest(__message);
        }
        /// <summary>
        /// Fire-and-forget form: the same payload goes out, but the int the target answers with has
        /// no task to land in.
        /// </summary>
        void IMiniGameManager_NoReply.UpdateScore(int uid, int dataId, int score)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IMiniGameManager_PayloadTable.UpdateScore_Invoke() { uid = uid, dataId = dataId, score = score };
            SendRequest(__message);
        }
    }

    [ProtoContract]
    public class SurrogateForIMiniGameManager
    {
        [ProtoMember(1)]
        public IActorRef Target;

        /// <summary>
        /// Only a MiniGameManagerRef passes the cast; a null reference stays null on the wire.
        /// </summary>
        [ProtoConverter]
        public static SurrogateForIMiniGameManager Convert(IMiniGameManager value)
        {
            if (value == null)
                return null;

            return new SurrogateForIMiniGameManager
            {
                Target = ((MiniGameManagerRef)value).Target,
            };
        }

        /// <summary>
        /// Rebuilds a reference from the stored Target alone, so the reader gets no waiter or
        /// timeout from the sender.
        /// </summary>
        [ProtoConverter]
        public static IMiniGameManager Convert(SurrogateForIMiniGameManager value)
        {
            if (value == null)
                return null;

            return new MiniGameManagerRef(value.Target);
        }
    }

    // Payload Table
    [PayloadTable(typeof(IMiniGameManager), PayloadTableKind.Request)]
    public static class IMiniGameManager_PayloadTable
    {
        /// <summary>
        /// Two rows: RefreshAll has no reply type, while UpdateScore replies with
        /// UpdateScore_Return.
        /// </summary>
        public static Type[,] GetPayloadTypes()
        {
            var array = new Type[,]
            {
                { typeof(RefreshAll_Invoke), null },
                { typeof(UpdateScore_Invoke), typeof(UpdateScore_Return) },
            };
            return array;
        }

        /// <summary>
        /// Carries no data; the payload's type alone identifies the request.
        /// </summary>
        [ProtoContract, TypeAlias.TypeAlias()]
        public class RefreshAll_Invoke : IInterfacedPayload, IAsyncInvokable
        {

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameManager);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }
        [ProtoContract, TypeAlias.TypeAlias()]
        public class UpdateScore_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            /// <summary>
            /// Tags 1 to 3 are the wire positions of uid, dataId and score; keep them stable so
            /// peers keep decoding the same fields.
            /// </summary>
            [ProtoMember(1)]
            public int uid;
            [ProtoMember(2)]
            public int dataId;
            [ProtoMember(3)]
            public int score;

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameManager);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        [ProtoContract, TypeAlias.TypeAlias()]
        public class UpdateScore_Return : IInterfacedPayload, IValueGetable
        {
            [ProtoMember(1)]
            public int v;

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameManager);
            }

            /// <summary>
            /// Boxes v as an object, so a reply of 0 reads back as a boxed zero rather than null.
            /// </summary>
            public object Value { get { return v; } }
        }
    }
}
