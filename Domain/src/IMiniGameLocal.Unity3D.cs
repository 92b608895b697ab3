/*
 * Client-side proxy and wire contracts for the IMiniGameLocal actor interface. MiniGameLocalRef
 * turns each interface call into a RequestMessage whose InvokePayload is one of the *_Invoke
 * classes in IMiniGameLocal_PayloadTable. It then sends that message to Target and either waits
 * for a reply or, through the IMiniGameLocal_NoReply view, sends with no task at all.
 * GetRankData_Return carries the byte[] reply back. SurrogateForIMiniGameLocal lets protobuf-net
 * serialize an interface reference by writing only its Target and rebuilding a MiniGameLocalRef on
 * read.
 */
namespace Domain
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Akka.Interfaced;
    using ProtoBuf;
    using System.Collections.Generic;
    using IActorRef = Akka.Interfaced.IRequestTarget;
    // Proxy

    public class MiniGameLocalRef : InterfacedActorRef, IMiniGameLocal, IMiniGameLocal_NoReply
    {
        /// <summary>
        /// Overrides the base member to name IMiniGameLocal as the interface this reference
        /// proxies.
        /// </summary>
        public override Type InterfaceType
        {
            get { return typeof(IMiniGameLocal); }
        }

        public MiniGameLocalRef()
            : base(null)
        {
        }

        public MiniGameLocalRef(IRequestTarget target)
            : base(target)
        {
        }

        public MiniGameLocalRef(IRequestTarget target, IRequestWaiter requestWaiter, TimeSpan? timeout = null)
            : base(target, requestWaiter, timeout)
        {
        }

        /// <summary>
        /// Returns this same object typed as IMiniGameLocal_NoReply, so calls reach the explicit
        /// implementations below; target, waiter and timeout stay shared because no copy is made.
        /// </summary>
        public IMiniGameLocal_NoReply WithNoReply()
        {
            return this;
        }

        /// <summary>
        /// Returns a new reference with the same Target and Timeout but the given waiter, leaving
        /// this instance unchanged; new hides the base member so callers get the concrete type
        /// back.
        /// </summary>
        public new MiniGameLocalRef WithRequestWaiter(IRequestWaiter requestWaiter)
        {
            return new MiniGameLocalRef(Target, requestWaiter, Timeout);
        }

        public new MiniGameLocalRef WithTimeout(TimeSpan? timeout)
        {
            return new MiniGameLocalRef(Target, RequestWaiter, timeout);
        }

        /// <summary>
        /// Packs both arguments into GetRankData_Invoke; the task's result is the byte[] held in
        /// the reply's v field, read through GetRankData_Return.Value.
        /// </summary>
        public Task<byte[]> GetRankData(int dataId, int cachedVersion)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IMiniGameLocal_PayloadTable.GetRankData_Invoke() { dataId = dataId, cachedVersion = cachedVersion };
            return SendRequestAndReceive<byte[]>(__message);
        }
        /// <summary>
        /// The returned task carries no value, matching the null reply slot for this method in
        /// GetPayloadTypes.
        /// </summary>
        public Task NotifyDataChange(byte[] rankDataEncoded)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IMiniGameLocal_PayloadTable.NotifyDataChange_Invoke() { rankDataEncoded = rankDataEncoded };
            return SendRequestAndWait(__message);
        }
        public Task RefreshData(List<byte[]> rankDataEncodedList)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IMiniGameLocal_PayloadTable.RefreshData_Invoke() { rankDataEncodedList = rankDataEncodedList };
            return SendRequestAndWait(__message);
        }

        /// <summary>
        /// Sends the same payload as the awaited GetRankData through SendRequest, so no task exists
        /// to hand any returned rank data to this caller.
        /// </summary>
        void IMiniGameLocal_NoReply.GetRankData(int dataId, int cachedVersion)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IMiniGameLocal_PayloadTable.GetRankData_Invoke() { dataId = dataId, cachedVersion = cachedVersion };
            SendRequest(__message);
        }
        void IMiniGameLocal_NoReply.NotifyDataChange(byte[] rankDataEncoded)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IMiniGameLocal_PayloadTable.NotifyDataChange_Invoke() { rankDataEncoded = rankDataEncoded };
            SendRequest(__message);
        }
        void IMiniGameLocal_NoReply.RefreshData(List<byte[]> rankDataEncodedList)
        {
            var __message = new RequestMessage();
            __message.InvokePayload = new IMiniGameLocal_PayloadTable.RefreshData_Invoke() { rankDataEncodedList = rankDataEncodedList };
            SendRequest(__message);
        }
    }

    [ProtoContract]
    public class SurrogateForIMiniGameLocal
    {
        /// <summary>
        /// Tag 1 is the wire position of the target; both the writing and reading sides must use
        /// it.
        /// </summary>
        [ProtoMember(1)]
        public IActorRef Target;

        /// <summary>
        /// Casts to MiniGameLocalRef, so only references of that class can be written; a null
        /// reference is written as null.
        /// </summary>
        [ProtoConverter]
        public static SurrogateForIMiniGameLocal Convert(IMiniGameLocal value)
        {
            if (value == null)
                return null;

            return new SurrogateForIMiniGameLocal
            {
                Target = ((MiniGameLocalRef)value).Target,
            };
        }

        /// <summary>
        /// Uses the single-argument constructor, so the waiter and timeout set on the sending side
        /// are not carried over; only Target travels.
        /// </summary>
        [ProtoConverter]
        public static IMiniGameLocal Convert(SurrogateForIMiniGameLocal value)
        {
            if (value == null)
                return null;

            return new MiniGameLocalRef(value.Target);
        }
    }

    // Payload Table
    [PayloadTable(typeof(IMiniGameLocal), PayloadTableKind.Request)]
    public static class IMiniGameLocal_PayloadTable
    {
        /// <summary>
        /// Each row pairs a request type with its reply type, with null where the method returns no
        /// value; GetRankData is the only row here with a reply.
        /// </summary>
        public static Type[,] GetPayloadTypes()
        {
            var array = new Type[,]
            {
                { typeof(GetRankData_Invoke), typeof(GetRankData_Return) },
                { typeof(NotifyDataChange_Invoke), null },
                { typeof(RefreshData_Invoke), null },
            };
            return array;
        }

        [ProtoContract, TypeAlias.TypeAlias()]
        public class GetRankData_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            /// <summary>
            /// Tags 1 and 2 fix the wire positions of dataId and cachedVersion; renumbering them
            /// would break peers that decode with the old tags.
            /// </summary>
            [ProtoMember(1)]
            public int dataId;
            [ProtoMember(2)]
            public int cachedVersion;

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameLocal);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }
        [ProtoContract, TypeAlias.TypeAlias()]
        public class NotifyDataChange_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public byte[] rankDataEncoded;

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameLocal);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }
        [ProtoContract, TypeAlias.TypeAlias()]
        public class RefreshData_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public List<byte[]> rankDataEncodedList;

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameLocal);
            }

            public Task<IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        [ProtoContract, TypeAlias.TypeAlias()]
        public class GetRankData_Return : IInterfacedPayload, IValueGetable
        {
            [ProtoMember(1)]
            public byte[] v;

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameLocal);
            }

            public object Value { get { return v; } }
        }
    }
}
