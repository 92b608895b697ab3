/*
 * Converts the property change map of a tracker to and from a protobuf message, so pending changes
 * to the event record can be sent or stored. Each of the six properties has its own envelope
 * field, and a null field means that property was not changed. Only new values cross over; the old
 * values recorded by the setters are not kept. The property keys are rebuilt from PropertyTable,
 * so they match those used by the record's setters.
 */
using ProtoBuf;

namespace Domain {
	[ProtoContract]
	public class TrackableFunEventTrackerSurrogate
	{
		[ProtoConverter]
		public static TrackableFunEventTrackerSurrogate Convert(global::TrackableData.TrackablePocoTracker<IFunEvent> tracker)
		{
			if(tracker == null)
				return null;

			TrackableFunEventTrackerSurrogate surrogate = new TrackableFunEventTrackerSurrogate();
			// Each map entry is matched to a field by property name, and an entry with any other
			// name is skipped without error. For example, Id changed from 5 to 7 becomes an Id
			// envelope holding 7.
			foreach (var kvp in tracker.ChangeMap)
			{
				switch (kvp.Key.Name)
				{
					case "Id":
						// The cast unboxes NewValue and throws if the stored object is not an int.
						surrogate.Id = new global::TrackableData.EnvelopedObject<int> { Value = (int) kvp.Value.NewValue };
						break;
					case "Type":
						surrogate.Type = new global::TrackableData.EnvelopedObject<string> { Value = (string) kvp.Value.NewValue };
						break;
					case "Tag":
						surrogate.Tag = new global::TrackableData.EnvelopedObject<string> { Value = (string) kvp.Value.NewValue };
						break;
					case "StartTime":
						surrogate.StartTime = new global::TrackableData.EnvelopedObject<global::System.DateTime> { Value = (global::System.DateTime) kvp.Value.NewValue };
						break;
					case "EndTime":
						surrogate.EndTime = new global::TrackableData.EnvelopedObject<global::System.DateTime> { Value = (global::System.DateTime) kvp.Value.NewValue };
						break;
					case "Param":
						surrogate.Param = new global::TrackableData.EnvelopedObject<string> { Value = (string) kvp.Value.NewValue };
						break;
				}
			}
			return surrogate;
		}

		[ProtoConverter]
		public static global::TrackableData.TrackablePocoTracker<IFunEvent> Convert(TrackableFunEventTrackerSurrogate surrogate)
		{
			if(surrogate == null)
				return null;

			// The map starts empty, so each Add below inserts at most one entry per property and
			// cannot hit a duplicate key.
			global::TrackableData.TrackablePocoTracker<IFunEvent> tracker = new global::TrackableData.TrackablePocoTracker<IFunEvent>();
			if (surrogate.Id != null)
				tracker.ChangeMap.Add(TrackableFunEvent.PropertyTable.Id,
									new global::TrackableData.TrackablePocoTracker<IFunEvent>.Change { NewValue = surrogate.Id.Value });
			// Checking the envelope rather than its Value lets a change to a null string come
			// through as a Change with NewValue null.
			if (surrogate.Type != null)
				tracker.ChangeMap.Add(TrackableFunEvent.PropertyTable.Type,
									new global::TrackableData.TrackablePocoTracker<IFunEvent>.Change { NewValue = surrogate.Type.Value });
			if (surrogate.Tag != null)
				tracker.ChangeMap.Add(TrackableFunEvent.PropertyTable.Tag,
									new global::TrackableData.TrackablePocoTracker<IFunEvent>.Change { NewValue = surrogate.Tag.Value });
			if (surrogate.StartTime != null)
				tracker.ChangeMap.Add(TrackableFunEvent.PropertyTable.StartTime,
									new global::TrackableData.TrackablePocoTracker<IFunEvent>.Change { NewValue = surrogate.StartTime.Value });
			if (surrogate.EndTime != null)
				tracker.ChangeMap.Add(TrackableFunEvent.PropertyTable.EndTime,
									new global::TrackableData.TrackablePocoTracker<IFunEvent>.Change { NewValue = surrogate.EndTime.Value });
			if (surrogate.Param != null)
				tracker.ChangeMap.Add(TrackableFunEvent.PropertyTable.Param,
									new global::TrackableData.TrackablePocoTracker<IFunEvent>.Change { NewValue = surrogate.Param.Value });
			return tracker;
		}

		/// <summary>
		/// Wrapping each value lets a present envelope stand for a change even when the value
		/// inside is null or default.
		/// </summary>
		[ProtoMember(1)]
		public global::TrackableData.EnvelopedObject<int> Id;
		[ProtoMember(2)]
		public global::TrackableData.EnvelopedObject<string> Type;
		[ProtoMember(3)]
		public global::TrackableData.EnvelopedObject<string> Tag;
		[ProtoMember(4)]
		public global::TrackableData.EnvelopedObject<global::System.DateTime> StartTime;
		[ProtoMember(5)]
		public global::TrackableData.EnvelopedObject<global::System.DateTime> EndTime;
		[ProtoMember(6)]
		public global::TrackableData.EnvelopedObject<string> Param;
	}
}
