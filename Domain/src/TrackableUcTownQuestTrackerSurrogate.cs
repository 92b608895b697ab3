/*
 * Converts a town-quest tracker's change set to a protobuf-net surrogate and back. Outbound, the
 * property name of each change-map entry selects which of the three enveloped fields receives the
 * new value. Inbound, each non-null envelope becomes one change keyed by the town-quest
 * PropertyTable entry. Envelope presence, not the wrapped value, marks a change, so a
 * CompletedIndex changed to 0 is still recorded.
 */
namespace Domain
{
    using System;
    using TrackableData;

    [ProtoBuf.ProtoContract]
    public class TrackableUcTownQuestTrackerSurrogate
    {
        [ProtoBuf.ProtoMember(1)]
        public EnvelopedObject<int> DataId;
        [ProtoBuf.ProtoMember(2)]
        public EnvelopedObject<QuestState> State;
        [ProtoBuf.ProtoMember(3)]
        public EnvelopedObject<long> CompletedIndex;

        [ProtoBuf.ProtoConverter]
        public static TrackableUcTownQuestTrackerSurrogate Convert(TrackablePocoTracker<IUcTownQuest> tracker)
        {
            if (tracker == null)
                return null;

            var surrogate = new TrackableUcTownQuestTrackerSurrogate();
            // Unrecognized property names are ignored rather than rejected.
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
                    case "CompletedIndex":
                        // Unboxing to long needs a boxed long. A boxed int throws
                        // InvalidCastException rather than widening.
                        surrogate.CompletedIndex = new EnvelopedObject<long>{ Value = (long)kvp.Value.NewValue };
                        break;
                }
            }
            return surrogate;
        }

        [ProtoBuf.ProtoConverter]
        public static TrackablePocoTracker<IUcTownQuest> Convert(TrackableUcTownQuestTrackerSurrogate surrogate)
        {
            if (surrogate == null)
                return null;

            // The tracker gets one entry per present envelope. For example, State and
            // CompletedIndex set with DataId null produce two changes.
            var tracker = new TrackablePocoTracker<IUcTownQuest>();
            if (surrogate.DataId != null)
                tracker.ChangeMap.Add(TrackableUcTownQuest.PropertyTable.DataId, new TrackablePocoTracker<IUcTownQuest>.Change() { NewValue = surrogate.DataId.Value });
            if (surrogate.State != null)
                tracker.ChangeMap.Add(TrackableUcTownQuest.PropertyTable.State, new TrackablePocoTracker<IUcTownQuest>.Change() { NewValue = surrogate.State.Value });
            if (surrogate.CompletedIndex != null)
                tracker.ChangeMap.Add(TrackableUcTownQuest.PropertyTable.CompletedIndex, new TrackablePocoTracker<IUcTownQuest>.Change() { NewValue = surrogate.CompletedIndex.Value });
            return tracker;
        }
    }
}
