/*
 * Defines the wire messages for the IGmUser requests that GmUserRef sends: one protobuf contract
 * class per interface method, holding that method's arguments as numbered fields. GetPayloadTypes
 * pairs each invoke type with its return type, and every row here has null for the return,
 * matching the Task-only methods of GmUserRef. Each payload reports IGmUser from GetInterfaceType,
 * which ties it to that interface rather than to the no-reply view. The PayloadTable attribute
 * marks the class as the request table for IGmUser.
 */
namespace Domain
{
    using Akka.Interfaced;
    using Domain;
    using ProtoBuf;
    using System;
    using System.Numerics;

    /// <summary>
    /// The Request kind and typeof(IGmUser) identify this as the request table for that interface.
    /// GetPayloadTypes returns a two-column array, as the IMiniGameLocal table also does.
    /// </summary>
    [PayloadTable(typeof(IGmUser), PayloadTableKind.Request)]
    public static class IGmUser_PayloadTable
    {
        /// <summary>
        /// Builds a new 18-by-2 array on every call. Column 0 holds the invoke payload type and
        /// column 1 the return payload type, or null when the method has no result. Rows follow
        /// method names alphabetically, and a new method's invoke class needs a row here to appear
        /// in the table.
        /// </summary>
        public static Type[,] GetPayloadTypes() =>  new Type[,]
            {
                { typeof(AddPlayBuildingTimeAllByGm_Invoke), null },
                { typeof(CompleteTownQuestMissionByGm_Invoke), null },
                { typeof(DecBasicTicketByGm_Invoke), null },
                { typeof(DecGemByGm_Invoke), null },
                { typeof(DecGoldByGm_Invoke), null },
                { typeof(DecPointByGm_Invoke), null },
                { typeof(DecSpecialTicketByGm_Invoke), null },
                { typeof(DecTotalProceedsByGm_Invoke), null },
                { typeof(DetachTotemBuffByGm_Invoke), null },
                { typeof(FinishTutorialByGm_Invoke), null },
                { typeof(IncBasicTicketByGm_Invoke), null },
                { typeof(IncGemByGm_Invoke), null },
                { typeof(IncGoldByGm_Invoke), null },
                { typeof(IncPointByGm_Invoke), null },
                { typeof(IncSpecialTicketByGm_Invoke), null },
                { typeof(IncTotalProceedsByGm_Invoke), null },
                { typeof(RelocateTownByGm_Invoke), null },
                { typeof(SetTimeQuestRemainTimeByGm_Invoke), null },
            };

        /// <summary>
        /// ProtoContract marks the class for protobuf-net serialization; TypeAlias is applied
        /// alongside it on every payload class in this table.
        /// </summary>
        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class AddPlayBuildingTimeAllByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            /// <summary>
            /// Tag 1 is the field's wire identity. Renumbering it would stop existing senders and
            /// receivers from matching the field, whereas renaming the C# field does not change the
            /// wire format.
            /// </summary>
            [ProtoMember(1)]
            public int minutes;

            /// <summary>
            /// Every payload here returns typeof(IGmUser), the same value as
            /// GmUserRef.InterfaceType.
            /// </summary>
            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class CompleteTownQuestMissionByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            /// <summary>
            /// missionIndex is copied from the caller with no bounds check in the payload.
            /// </summary>
            [ProtoMember(1)]
            public int missionIndex;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class DecBasicTicketByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            /// <summary>
            /// Ticket, gem and point amounts are long. The Inc and Dec payloads for the same
            /// resource share the field name value and tag 1, so the two classes have identical
            /// fields and are told apart only by their type.
            /// </summary>
            [ProtoMember(1)]
            public long value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class DecGemByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public long value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class DecGoldByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            /// <summary>
            /// Gold amounts travel as BigInteger, matching the unbounded values GmUserRef accepts
            /// for gold and total proceeds.
            /// </summary>
            [ProtoMember(1)]
            public BigInteger value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class DecPointByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public long value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class DecSpecialTicketByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public long value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class DecTotalProceedsByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public BigInteger value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        /// <summary>
        /// Has no ProtoMember fields, so an instance serializes to an empty protobuf message and
        /// the class type alone carries the request; FinishTutorialByGm_Invoke has the same form.
        /// </summary>
        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class DetachTotemBuffByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class FinishTutorialByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class IncBasicTicketByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public long value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class IncGemByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public long value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        /// <summary>
        /// Mirrors DecGoldByGm_Invoke field for field; only the class differs.
        /// </summary>
        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class IncGoldByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public BigInteger value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class IncPointByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public long value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class IncSpecialTicketByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public long value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class IncTotalProceedsByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            [ProtoMember(1)]
            public BigInteger value;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class RelocateTownByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            /// <summary>
            /// count and the seconds field below are int, so values above int.MaxValue
            /// (2,147,483,647) cannot be expressed in these requests.
            /// </summary>
            [ProtoMember(1)]
            public int count;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }

        [TypeAlias.TypeAlias]
        [ProtoContract]
        public class SetTimeQuestRemainTimeByGm_Invoke : IInterfacedPayload, IAsyncInvokable
        {
            /// <summary>
            /// seconds arrives exactly as passed to SetTimeQuestRemainTimeByGm; no unit conversion
            /// happens in the payload.
            /// </summary>
            [ProtoMember(1)]
            public int seconds;

            public Type GetInterfaceType()
            {
                return typeof(IGmUser);
            }

            public Task<IValueGetable> InvokeAsync(object __target) => null;
        }
    }
}
