/*
 * Moves the changes recorded on a time-quest tracker to and from a protobuf-net surrogate with
 * three optional fields. Serializing copies each changed property's new value into its envelope,
 * chosen by property name. Deserializing adds a change entry to a new tracker for each envelope
 * that is present. A missing envelope stands for an unchanged property, so a change to DataId 0 or
 * to a default EndTime stays distinct from no change.
 */
namespace Domain
{
    using System;
    using TrackableData;

    [ProtoBuf.ProtoContract]
    public class TrackableUcTimeQuestTrackerSurrogate
    {
        [ProtoBuf.ProtoMember(1)]
        public EnvelopedObject<int> DataId;
        [ProtoBuf.ProtoMember(2)]
        public EnvelopedObject<QuestState> State;
        [ProtoBuf.ProtoMember(3)]
        public EnvelopedObject<DateTime> EndTime;

        [ProtoBuf.ProtoConverter]
        public static TrackableUcTimeQuestTrackerSurrogate Convert(TrackablePocoTracker<IUcTimeQuest> tracker)
        {
            if (tracker == null)
                return null;

            var surrogate = new TrackableUcTimeQuestTrackerSurrogate();
            // Property names without a matching case fall through the switch and are dropped from
            // the surrogate.
            foreach (var kvp in tracker.ChangeMap)
            {
                switch (kvp.Key.Name)
                {
                    case "DataId":
                        surrogate.DataId = new EnvelopedObject<int>{ Value = (int)kvp.Value.NewValue };
                        break;
                    case "State":
                        surrogate.State = new EnvelopedObject<QuestState>{ Value = (QuestState)kvp.Value.NewValue };
                        break;
                    case "EndTime":
                        // NewValue must be a boxed DateTime; a null here throws
                        // NullReferenceException on unboxing.
                        surrogate.EndTime = new EnvelopedObject<DateTime>{ Value = (DateTime)kvp.Value.NewValue };
                        break;
                }
            }
            return surrogate;
        }

        [ProtoBuf.ProtoConverter]
        public static TrackablePocoTracker<IUcTimeQuest> Convert(TrackableUcTimeQuestTrackerSurrogate surrogate)
        {
            if (surrogate == null)
                return null;

            // Only envelopes that arrived add entries. For example, a surrogate with just State
            // set gives a tracker holding a single State change, with DataId and EndTime treated
            // as untouched.
            var tracker = new TrackablePocoTracker<IUcTimeQuest>();
            if (surrogate.DataId != null)
                tracker.ChangeMap.Add(TrackableUcTimeQuest.PropertyTable.DataId, new TrackablePocoTracker<IUcTimeQuest>.Change() { NewValue = surrogate.DataId.Value });
            if (surrogate.State != null)
                tracker.ChangeMap.Add(TrackableUcTimeQuest.PropertyTable.State, new TrackablePocoTracker<IUcTimeQuest>.Change() { NewValue = surrogate.State.Value });
            if (surrogate.EndTime != null)
                tracker.ChangeMap.Add(TrackableUcTimeQuest.PropertyTable.EndTime, new TrackablePocoTracker<IUcTimeQuest>.Change() { NewValue = surrogate.EndTime.Value });
            return tracker;
        }
    }
}
