/*
 * Stores a town quest's data id, state and CompletedIndex as a protobuf-serializable trackable
 * object. Each setter sends the old and new value to an attached tracker when the value differs,
 * then always writes the backing field. Clone copies backing fields without a tracker, and Changed
 * is false until a tracker is attached and reports a change.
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
	public class TrackableUcTownQuest : IQuest, IUcTownQuest, ITrackablePoco<IUcTownQuest>
	{
		/// <summary>
		/// These PropertyInfo objects from IUcTownQuest identify each property in TrackSet calls;
		/// names must match the interface.
		/// </summary>
		public static class PropertyTable
		{
			public static readonly System.Reflection.PropertyInfo DataId = typeof(IUcTownQuest).GetProperty("DataId");
			public static readonly System.Reflection.PropertyInfo State = typeof(IUcTownQuest).GetProperty("State");
			public static readonly System.Reflection.PropertyInfo CompletedIndex = typeof(IUcTownQuest).GetProperty("CompletedIndex");
		};

		int _DataId;

		QuestState _State;

		Int64 _CompletedIndex;

		[IgnoreDataMember]
		public IPocoTracker<IUcTownQuest> Tracker { get; set; }

		public TrackableUcTownQuest Clone()
		{
			return new TrackableUcTownQuest
				{
				_DataId = this._DataId,
				_State = this._State,
				_CompletedIndex = this._CompletedIndex,
			};
		}	// End of Clone()

		[IgnoreDataMember]
		public Boolean Changed { get { return (this.Tracker != null && this.Tracker.HasChange); } }

		/// <summary>
		/// Assigning a tracker that is not IPocoTracker&lt;IUcTownQuest&gt; throws
		/// InvalidCastException.
		/// </summary>
		ITracker ITrackable.Tracker {
			get { return this.Tracker; }
			set { this.Tracker = (IPocoTracker<IUcTownQuest>)value; }
		}

		ITracker<IUcTownQuest> ITrackable<IUcTownQuest>.Tracker {
			get { return this.Tracker; }
			set { this.Tracker = (IPocoTracker<IUcTownQuest>)value; }
		}

		ITrackable ITrackable.Clone()
		{
			return this.Clone();
		}


		/// <summary>
		/// Every string name returns null, as there are no children; a non-string name throws on
		/// the cast.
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
		/// Protobuf tags fix the wire layout, so changing them breaks data already serialized.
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
		public Int64 CompletedIndex {
			get { return _CompletedIndex; }
			// The Int64 value is compared directly; a tracker sees only real changes.
			set { if (this.Tracker != null && this.CompletedIndex != value) this.Tracker.TrackSet(PropertyTable.CompletedIndex, _CompletedIndex, value); _CompletedIndex = value; }
		}
	}	// End TrackableUcTownQuest
}	// End of namespace Domain
