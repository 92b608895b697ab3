/*
 * Carries the pending property changes of a quest-mission tracker through protobuf-net
 * serialization. The first Convert walks the tracker's change map and copies each recorded new
 * value into the enveloped field of the same name. The second Convert builds a fresh tracker and
 * adds one change entry for each non-null field. A null envelope means the property did not
 * change, so a change to zero or to a zero gold amount is still represented. Old values are not
 * carried; only NewValue is copied in either direction.
 */
namespace Domain
{
    using System;
    using System.Numerics;
    using TrackableData;

    [ProtoBuf.ProtoContract]
    public class TrackableUcQuestMissionTrackerSurrogate
    {
        /// <summary>
        /// Tags 1 to 7 fix each field's wire identity; renumbering them would make previously
        /// encoded change sets decode into the wrong fields.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public EnvelopedObject<int> DataId;
        [ProtoBuf.ProtoMember(2)]
        public EnvelopedObject<int> Index;
        [ProtoBuf.ProtoMember(3)]
        public EnvelopedObject<int> IssueValue;
        [ProtoBuf.ProtoMember(4)]
        public EnvelopedObject<int> DeltaValue;
        [ProtoBuf.ProtoMember(5)]
        public EnvelopedObject<int> GoalValue;
        [ProtoBuf.ProtoMember(6)]
        public EnvelopedObject<BigInteger> DeltaGold;
        [ProtoBuf.ProtoMember(7)]
        public EnvelopedObject<BigInteger> GoalGold;

        [ProtoBuf.ProtoConverter]
        public static TrackableUcQuestMissionTrackerSurrogate Convert(TrackablePocoTracker<IUcQuestMission> tracker)
        {
            if (tracker == null)
                return null;

            var surrogate = new TrackableUcQuestMissionTrackerSurrogate();
            // Entries whose property name matches no case are skipped without error. A property
            // added to the mission interface is therefore left out until a field and a case are
            // added here.
            foreach (var kvp in tracker.ChangeMap)
            {
                switch (kvp.Key.Name)
                {
                    case "DataId":
                        // Unboxing requires NewValue to hold exactly a boxed int. A null throws
                        // NullReferenceException, and a boxed value of another numeric type throws
                        // InvalidCastException.
                        surrogate.DataId = new EnvelopedObject<int>{ Value = (int)kvp.Value.NewValue };
                        break;
                    case "Index":
                        surrogate.Index = new EnvelopedObject<int>{ Value = (int)kvp.Value.NewValue };
                        break;
                    case "IssueValue":
                        surrogate.IssueValue = new EnvelopedObject<int>{ Value = (int)kvp.Value.NewValue };
                        break;
                    case "DeltaValue":
                        surrogate.DeltaValue = new EnvelopedObject<int>{ Value = (int)kvp.Value.NewValue };
                        break;
                    case "GoalValue":
                        surrogate.GoalValue = new EnvelopedObject<int>{ Value = (int)kvp.Value.NewValue };
                        break;
                    case "DeltaGold":
                        // NewValue must be a boxed BigInteger; a boxed long or int throws
                        // InvalidCastException instead of being widened.
                        surrogate.DeltaGold = new EnvelopedObject<BigInteger>{ Value = (BigInteger)kvp.Value.NewValue };
                        break;
                    case "GoalGold":
                        surrogate.GoalGold = new EnvelopedObject<BigInteger>{ Value = (BigInteger)kvp.Value.NewValue };
                        break;
                }
            }
            return surrogate;
        }

        [ProtoBuf.ProtoConverter]
        public static TrackablePocoTracker<IUcQuestMission> Convert(TrackableUcQuestMissionTrackerSurrogate surrogate)
        {
            if (surrogate == null)
                return null;

            // Each rebuilt Change sets only NewValue, so the tracker returned here knows what each
            // property became but not what it held before.
            var tracker = new TrackablePocoTracker<IUcQuestMission>();
            if (surrogate.DataId != null)
                tracker.ChangeMap.Add(TrackableUcQuestMission.PropertyTable.DataId, new TrackablePocoTracker<IUcQuestMission>.Change() { NewValue = surrogate.DataId.Value });
            if (surrogate.Index != null)
                tracker.ChangeMap.Add(TrackableUcQuestMission.PropertyTable.Index, new TrackablePocoTracker<IUcQuestMission>.Change() { NewValue = surrogate.Index.Value });
            if (surrogate.IssueValue != null)
                tracker.ChangeMap.Add(TrackableUcQuestMission.PropertyTable.IssueValue, new TrackablePocoTracker<IUcQuestMission>.Change() { NewValue = surrogate.IssueValue.Value });
            if (surrogate.DeltaValue != null)
                tracker.ChangeMap.Add(TrackableUcQuestMission.PropertyTable.DeltaValue, new TrackablePocoTracker<IUcQuestMission>.Change() { NewValue = surrogate.DeltaValue.Value });
            if (surrogate.GoalValue != null)
                tracker.ChangeMap.Add(TrackableUcQuestMission.PropertyTable.GoalValue, new TrackablePocoTracker<IUcQuestMission>.Change() { NewValue = surrogate.GoalValue.Value });
            // Example: a surrogate with only GoalValue = {Value = 0} and DeltaGold = {Value = 500}
            // yields a two-entry map. Every other property counts as unchanged.
            if (surrogate.DeltaGold != null)
                tracker.ChangeMap.Add(TrackableUcQuestMission.PropertyTable.DeltaGold, new TrackablePocoTracker<IUcQuestMission>.Change() { NewValue = surrogate.DeltaGold.Value });
            if (surrogate.GoalGold != null)
                tracker.ChangeMap.Add(TrackableUcQuestMission.PropertyTable.GoalGold, new TrackablePocoTracker<IUcQuestMission>.Change() { NewValue = surrogate.GoalGold.Value });
            return tracker;
        }
    }
}
