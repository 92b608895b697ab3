/*
 * Stores a timed quest's data id, state and end time as a protobuf-serializable trackable object.
 * Each setter sends the old and new value to the attached tracker when the value changes, then
 * stores it; without a tracker it only stores. Clone copies backing fields, so the copy has no
 * tracker and its creation records nothing.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using TrackableData;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domain
{
	[ProtoContract]
	public class TrackableUcTimeQuest : IQuest, IUcTimeQuest, ITrackablePoco<IUcTimeQuest>
	{
		/// <summary>
		/// PropertyInfo keys from IUcTimeQuest passed to TrackSet; names must match the interface
		/// properties.
		/// </summary>
		public static class PropertyTable
		{
			public static readonly System.Reflection.PropertyInfo DataId = typeof(IUcTimeQuest).GetProperty("DataId");
			public static readonly System.Reflection.PropertyInfo State = typeof(IUcTimeQuest).GetProperty("State");
			public static readonly System.Reflection.PropertyInfo EndTime = typeof(IUcTimeQuest).GetProperty("EndTime");
		};

		int _DataId;

		QuestState _State;

		DateTime _EndTime;

		[IgnoreDataMember]
		public IPocoTracker<IUcTimeQuest> Tracker { get; set; }

		public TrackableUcTimeQuest Clone()
		{
			return new TrackableUcTimeQuest
				{
				_DataId = this._DataId,
				_State = this._State,
				_EndTime = this._EndTime,
			};
		}	// End of Clone()

		[IgnoreDataMember]
		public Boolean Changed { get { return (this.Tracker != null && this.Tracker.HasChange); } }

		/// <summary>
		/// A tracker of another type than IPocoTracker&lt;IUcTimeQuest&gt; fails the cast with
		/// InvalidCastException.
		/// </summary>
		ITracker ITrackable.Tracker {
			get { return this.Tracker; }
			set { this.Tracker = (IPocoTracker<IUcTimeQuest>)value; }
		}

		ITracker<IUcTimeQuest> ITrackable<IUcTimeQuest>.Tracker {
			get { return this.Tracker; }
			set { this.Tracker = (IPocoTracker<IUcTimeQuest>)value; }
		}

		ITrackable ITrackable.Clone()
		{
			return this.Clone();
		}


		/// <summary>
		/// No child trackables exist: any string gives null and a non-string name throws on the
		/// cast.
		/// </summary>
		public ITrackable GetChildTrackable(object name)
		{
			switch ((string)name) {
			default: return null;
			}
		}

		public IEnumerable<KeyValuePair<object, ITrackable>> GetChildTrackables(bool changedOnly = false)
        {
            yield break;
		}

		/// <summary>
		/// Tag numbers set the protobuf wire fields and must stay stable for stored data.
		/// </summary>
		[ProtoMember(1)]
		public int DataId {
			get { return _DataId; }
			set { if (this.Tracker != null && this.DataId != value) this.Tracker.TrackSet(PropertyTable.DataId, _DataId, value); _DataId = value; }
		}

		[ProtoMember(2)]
		public QuestState State {
			get { return _State; }
			set { if (this.Tracker != null && this.State != value) this.Tracker.TrackSet(PropertyTable.State, _State, value); _State = value; }
		}

		[ProtoMember(3)]
		public DateTime EndTime {
			get { return _EndTime; }
			// DateTime equality ignores Kind, so the Kind check also records a change when only
			// Kind differs, such as UTC and Local values with equal ticks.
			set { if (this.Tracker != null && (this.EndTime != value || this.EndTime.Kind != value.Kind)) this.Tracker.TrackSet(PropertyTable.EndTime, _EndTime, value); _EndTime = value; }
		}
	}	// End TrackableUcTimeQuest
}	// End of namespace Domain
