/*
 * Carries IUserEventObserver notifications as protobuf payloads. UserEventObserver is the sending
 * side: each interface method packs its arguments into the matching _Invoke class and hands it to
 * Notify. On the receiving side, a payload's Invoke casts the target to IUserEventObserver and
 * calls the same method with the stored fields. SurrogateForIUserEventObserver lets an observer
 * held in another payload be written as its channel and id, then rebuilt as a new
 * UserEventObserver.
 */
namespace Domain
{
    using System;
    using System.Collections.Generic;
    using Akka.Interfaced;
    using ProtoBuf;

    // Payload Table
    [PayloadTable(typeof(IUserEventObserver), PayloadTableKind.Notification)]
    public static class IUserEventObserver_PayloadTable
    {
        /// <summary>
        /// Lists each notification payload class declared in this table.
        /// </summary>
        public static Type[] GetPayloadTypes()
        {
            return new Type[]
            {
                typeof(FunEventChange_Invoke),
                typeof(Kicked_Invoke),
                typeof(UserContextChange_Invoke),
            };
        }

        /// <summary>
        /// Unlike a request payload, a notification is dispatched by the receiver: Invoke calls
        /// the observer it is given.
        /// </summary>
        [ProtoContract, TypeAlias.TypeAlias()]
        public class FunEventChange_Invoke : IInterfacedPayload, IInvokable
        {
            /// <summary>
            /// The ProtoMember numbers are the wire tags: renumbering a field makes payloads
            /// written under the old numbers read into different fields.
            /// </summary>
            [ProtoMember(1)]
            public List<TrackableFunEvent> added;
            [ProtoMember(2)]
            public List<TrackableFunEvent> modified;
            [ProtoMember(3)]
            public List<int> removed;

            public Type GetInterfaceType()
            {
                return typeof(IUserEventObserver);
            }

            /// <summary>
            /// The target must implement IUserEventObserver, or the cast throws
            /// InvalidCastException.
            /// </summary>
            public void Invoke(object __target)
            {
                ((IUserEventObserver)__target).FunEventChange(added, modified, removed);
            }
        }

        [ProtoContract, TypeAlias.TypeAlias()]
        public class Kicked_Invoke : IInterfacedPayload, IInvokable
        {
            [ProtoMember(1)]
            public KickReason reason;

            public Type GetInterfaceType()
            {
                return typeof(IUserEventObserver);
            }

            public void Invoke(object __target)
            {
                ((IUserEventObserver)__target).Kicked(reason);
            }
        }

        [ProtoContract, TypeAlias.TypeAlias()]
        public class UserContextChange_Invoke : IInterfacedPayload, IInvokable
        {
            [ProtoMember(1)]
            public int version;
            [ProtoMember(2)]
            public TrackableUserContextTracker userContextTracker;
            [ProtoMember(3)]
            public UserContextChangeReason reason;
            [ProtoMember(4)]
            public int tag;

            public Type GetInterfaceType()
            {
                return typeof(IUserEventObserver);
            }

            public void Invoke(object __target)
            {
                ((IUserEventObserver)__target).UserContextChange(version, userContextTracker, reason, tag);
            }
        }
    }
    // Observer

    public class UserEventObserver : InterfacedObserver, IUserEventObserver
    {
        /// <summary>
        /// Builds an observer with no channel and observer id 0.
        /// </summary>
        public UserEventObserver()
            : base(null, 0)
        {
        }

        public UserEventObserver(INotificationChannel channel, int observerId = 0)
            : base(channel, observerId)
        {
        }

        public void FunEventChange(List<TrackableFunEvent> added, List<TrackableFunEvent> modified, List<int> removed)
        {
            var payload = new IUserEventObserver_PayloadTable.FunEventChange_Invoke { added = added, modified = modified, removed = removed };
            // Notify is inherited from InterfacedObserver; each method here only builds the
            // payload it sends.
            Notify(payload);
        }

        public void Kicked(KickReason reason)
        {
            var payload = new IUserEventObserver_PayloadTable.Kicked_Invoke { reason = reason };
            Notify(payload);
        }

        public void UserContextChange(int version, TrackableUserContextTracker userContextTracker, UserContextChangeReason reason, int tag)
        {
            var payload = new IUserEventObserver_PayloadTable.UserContextChange_Invoke { version = version, userContextTracker = userContextTracker, reason = reason, tag = tag };
            Notify(payload);
        }
    }

    /// <summary>
    /// Only the observer id travels; the receiver binds the observer to the channel it came in on.
    /// </summary>
    [ProtoContract]
    public class SurrogateForIUserEventObserver
    {
        [ProtoMember(1)]
        public INotificationChannel Channel;
        [ProtoMember(2)]
        public int ObserverId;

        [ProtoConverter]
        public static SurrogateForIUserEventObserver Convert(IUserEventObserver value)
        {
            if (value == null)
                return null;

            // Only UserEventObserver instances can be converted; any other IUserEventObserver
            // implementation makes this cast throw InvalidCastException.
            var o = (UserEventObserver)value;
            return new SurrogateForIUserEventObserver { Channel = o.Channel, ObserverId = o.ObserverId };
        }

        [ProtoConverter]
        public static IUserEventObserver Convert(SurrogateForIUserEventObserver value)
        {
            if (value == null)
                return null;

            // Under DomainProtobufSerializer, the Channel field goes through
            // SurrogateForINotificationChannel, which reads it back as null. The rebuilt observer
            // therefore has no channel, only its id.
            return new UserEventObserver(value.Channel, value.ObserverId);
        }
    }
}
