/*
 * Defines the protobuf request messages for IMiniGameLocal and the one reply message it has.
 * GetRankData is the only method with a result: its invoke carries a data id and a cached version,
 * and its return carries raw bytes. NotifyDataChange and RefreshData send already-encoded rank
 * data, as one blob or as a list, and expect no reply.
 */
namespace Domain
{
    using Akka.Interfaced;
    using ProtoBuf;
    using System;
    using System.Collections.Generic;

    [PayloadTable(typeof(IMiniGameLocal), PayloadTableKind.Request)]
    public static class IMiniGameLocal_PayloadTable
    {
        /// <summary>
        /// Only the GetRankData row names a return type. The other two rows have null, so those
        /// requests expect no result payload.
        /// </summary>
        public static Type[,] GetPayloadTypes() =>  new Type[,]
            {
                { typeof(GetRankData_Invoke), typeof(GetRankData_Return) },
                { typeof(NotifyDataChange_Invoke), null },
                { typeof(RefreshData_Invoke), null },
            };

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class GetRankData_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public int dataId;
            /// <summary>
            /// Tag 2 sits beside tag 1 in the same message; the two ints must keep distinct tags to
            /// be read back into the right fields.
            /// </summary>
            [ProtoMember(2)]
            public int cachedVersion;

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameLocal);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class GetRankData_Return : IInterfacedPayload, IValueGetable
        {
            [ProtoMember(1)]
            public byte[] v;

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameLocal);
            }

            /// <summary>
            /// Returns the same array instance held in v as an object, not a copy or a decoded
            /// value.
            /// </summary>
            public object Value
            {
                get
                {
                    return v;
                }
            }
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class NotifyDataChange_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public byte[] rankDataEncoded;

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameLocal);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class RefreshData_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            /// <summary>
            /// Each list element is one encoded blob, as in NotifyDataChange_Invoke; the payload
            /// does not decode them.
            /// </summary>
            [ProtoMember(1)]
            public List<byte[]> rankDataEncodedList;

            public Type GetInterfaceType()
            {
                return typeof(IMiniGameLocal);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }
    }
}
