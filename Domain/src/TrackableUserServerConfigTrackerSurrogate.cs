/*
 * Serializes the change set of a user-server-config tracker for protobuf-net and restores it.
 * Outbound, each ChangeMap entry is routed by its property's name into the enveloped field of that
 * name. Inbound, each non-null envelope becomes one Change keyed by
 * TrackableUserServerConfig.PropertyTable. Tags 1 to 8 match the tags on the trackable class's
 * properties. Presence is marked by the envelope, not its Value. So the surrogate can tell a
 * string changed to null, or Uid changed to 0, from an untouched property.
 */
namespace Domain
{
    using System;
    using TrackableData;

    [ProtoBuf.ProtoContract]
    public class TrackableUserServerConfigTrackerSurrogate
    {
        /// <summary>
        /// Uses the same tag numbers as the matching ProtoMember properties on
        /// TrackableUserServerConfig.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public EnvelopedObject<int> Uid;
        [ProtoBuf.ProtoMember(2)]
        public EnvelopedObject<string> Pid;
        [ProtoBuf.ProtoMember(3)]
        public EnvelopedObject<string> UserName;
        [ProtoBuf.ProtoMember(4)]
        public EnvelopedObject<int> UserDbIndex;
        [ProtoBuf.ProtoMember(5)]
        public EnvelopedObject<DateTime> RegDate;
        [ProtoBuf.ProtoMember(6)]
        public EnvelopedObject<string> SocialGg;
        [ProtoBuf.ProtoMember(7)]
        public EnvelopedObject<string> SocialGc;
        [ProtoBuf.ProtoMember(8)]
        public EnvelopedObject<string> SocialFb;

        [ProtoBuf.ProtoConverter]
        public static TrackableUserServerConfigTrackerSurrogate Convert(TrackablePocoTracker<IUserServerConfig> tracker)
        {
            if (tracker == null)
                return null;

            var surrogate = new TrackableUserServerConfigTrackerSurrogate();
            // Names are compared as strings, so a renamed interface property stops being copied
            // unless its case string is renamed too.
            foreach (var kvp in tracker.ChangeMap)
            {
                switch (kvp.Key.Name)
                {
                    case "Uid":
                        surrogate.Uid = new EnvelopedObject<int>{ Value = (int)kvp.Value.NewValue };
                        break;
                    case "Pid":
                        // A string cast accepts null, so a property changed to null yields an
                        // envelope whose Value is null rather than no envelope.
                        surrogate.Pid = new EnvelopedObject<string>{ Value = (string)kvp.Value.NewValue };
                        break;
                    case "UserName":
                        surrogate.UserName = new EnvelopedObject<string>{ Value = (string)kvp.Value.NewValue };
                        break;
                    case "UserDbIndex":
                        surrogate.UserDbIndex = new EnvelopedObject<int>{ Value = (int)kvp.Value.NewValue };
                        break;
                    case "RegDate":
                        // Unboxing requires a boxed DateTime; the Kind stored in the value is
                        // copied into the envelope along with the ticks.
                        surrogate.RegDate = new EnvelopedObject<DateTime>{ Value = (DateTime)kvp.Value.NewValue };
                        break;
                    case "SocialGg":
                        surrogate.SocialGg = new EnvelopedObject<string>{ Value = (string)kvp.Value.NewValue };
                        break;
                    case "SocialGc":
                        surrogate.SocialGc = new EnvelopedObject<string>{ Value = (string)kvp.Value.NewValue };
                        break;
                    case "SocialFb":
                        surrogate.SocialFb = new EnvelopedObject<string>{ Value = (string)kvp.Value.NewValue };
                        break;
                }
            }
            return surrogate;
        }

        [ProtoBuf.ProtoConverter]
        public static TrackablePocoTracker<IUserServerConfig> Convert(TrackableUserServerConfigTrackerSurrogate surrogate)
        {
            if (surrogate == null)
                return null;

            // Each entry is keyed by the same PropertyInfo instance the class's setters pass to
            // TrackSet. The rebuilt map therefore uses the same keys as one recorded locally.
            var tracker = new TrackablePocoTracker<IUserServerConfig>();
            if (surrogate.Uid != null)
                tracker.ChangeMap.Add(TrackableUserServerConfig.PropertyTable.Uid, new TrackablePocoTracker<IUserServerConfig>.Change() { NewValue = surrogate.Uid.Value });
            if (surrogate.Pid != null)
                tracker.ChangeMap.Add(TrackableUserServerConfig.PropertyTable.Pid, new TrackablePocoTracker<IUserServerConfig>.Change() { NewValue = surrogate.Pid.Value });
            if (surrogate.UserName != null)
                tracker.ChangeMap.Add(TrackableUserServerConfig.PropertyTable.UserName, new TrackablePocoTracker<IUserServerConfig>.Change() { NewValue = surrogate.UserName.Value });
            if (surrogate.UserDbIndex != null)
                tracker.ChangeMap.Add(TrackableUserServerConfig.PropertyTable.UserDbIndex, new TrackablePocoTracker<IUserServerConfig>.Change() { NewValue = surrogate.UserDbIndex.Value });
            // Example: a surrogate with only RegDate and SocialFb set yields a two-entry map.
            // Every other property is treated as unchanged.
            if (surrogate.RegDate != null)
                tracker.ChangeMap.Add(TrackableUserServerConfig.PropertyTable.RegDate, new TrackablePocoTracker<IUserServerConfig>.Change() { NewValue = surrogate.RegDate.Value });
            if (surrogate.SocialGg != null)
                tracker.ChangeMap.Add(TrackableUserServerConfig.PropertyTable.SocialGg, new TrackablePocoTracker<IUserServerConfig>.Change() { NewValue = surrogate.SocialGg.Value });
            if (surrogate.SocialGc != null)
                tracker.ChangeMap.Add(TrackableUserServerConfig.PropertyTable.SocialGc, new TrackablePocoTracker<IUserServerConfig>.Change() { NewValue = surrogate.SocialGc.Value });
            if (surrogate.SocialFb != null)
                tracker.ChangeMap.Add(TrackableUserServerConfig.PropertyTable.SocialFb, new TrackablePocoTracker<IUserServerConfig>.Change() { NewValue = surrogate.SocialFb.Value });
            return tracker;
        }
    }
}
