/*
 * Tracks changes to a six-field event record by reporting each real property change to an attached
 * tracker and leaving the backing fields as the stored state. Every setter checks for an attached
 * tracker and a differing value, calls TrackSet with the old and new values, and only then
 * overwrites its backing field. PropertyTable supplies the PropertyInfo keys used for those
 * reports, so a change is identified by interface property rather than by name. The ProtoMember
 * numbers 1 to 6 fix the wire layout of the record.
 */
namespace Domain {
	[global::ProtoBuf.ProtoContract]
	public class TrackableFunEvent: IFunEvent, TrackableData.ITrackablePoco<IFunEvent>
	{
		/// <summary>
		/// Each key is looked up once on IFunEvent, not on this class, so every tracker entry for a
		/// property uses this same PropertyInfo instance.
		/// </summary>
		public static class PropertyTable {
			public static readonly global::System.Reflection.PropertyInfo Id = typeof(IFunEvent).GetProperty("Id");
			public static readonly global::System.Reflection.PropertyInfo Type = typeof(IFunEvent).GetProperty("Type");
			public static readonly global::System.Reflection.PropertyInfo Tag = typeof(IFunEvent).GetProperty("Tag");
			public static readonly global::System.Reflection.PropertyInfo StartTime = typeof(IFunEvent).GetProperty("StartTime");
			public static readonly global::System.Reflection.PropertyInfo EndTime = typeof(IFunEvent).GetProperty("EndTime");
			public static readonly global::System.Reflection.PropertyInfo Param = typeof(IFunEvent).GetProperty("Param");
		}

		private int _Id;
		private string _Type;
		private string _Tag;
		private global::System.DateTime _StartTime;
		private global::System.DateTime _EndTime;
		private string _Param;

		[global::ProtoBuf.ProtoMember(1)]
		public int Id{ 
			get{ 	
				return _Id; 
			} 
			set {
				// TrackSet runs before the assignment so it still receives the old value in _Id;
				// assigning first would record the new value as both old and new.
				if (this.Tracker != null
&&	Id != value)
				{
					Tracker.TrackSet(PropertyTable.Id, _Id, value);
				}
				this._Id=value;	
			}
		}
		[global::ProtoBuf.ProtoMember(2)]
		public string Type{ 
			get{ 	
				return _Type; 
			} 
			set {
				if (this.Tracker != null
&&	Type != value)
				{
					Tracker.TrackSet(PropertyTable.Type, _Type, value);
				}
				this._Type=value;	
			}
		}
		[global::ProtoBuf.ProtoMember(3)]
		public string Tag{ 
			get{ 	
				return _Tag; 
			} 
			set {
				if (this.Tracker != null
&&	Tag != value)
				{
					Tracker.TrackSet(PropertyTable.Tag, _Tag, value);
				}
				this._Tag=value;	
			}
		}
		[global::ProtoBuf.ProtoMember(4)]
		public global::System.DateTime StartTime{ 
			get{ 	
				return _StartTime; 
			} 
			set {
				// DateTime equality compares only ticks and ignores Kind, so the Kind check makes
				// a switch such as Local to Utc at the same ticks count as a change.
				if (this.Tracker != null
&&	(this.StartTime != value ||
	(this.StartTime.Kind != value.Kind))
)
				{
					Tracker.TrackSet(PropertyTable.StartTime, _StartTime, value);
				}
				this._StartTime=value;	
			}
		}
		[global::ProtoBuf.ProtoMember(5)]
		public global::System.DateTime EndTime{ 
			get{ 	
				return _EndTime; 
			} 
			set {
				if (this.Tracker != null
&&	(this.EndTime != value ||
	(this.EndTime.Kind != value.Kind))
)
				{
					Tracker.TrackSet(PropertyTable.EndTime, _EndTime, value);
				}
				this._EndTime=value;	
			}
		}
		[global::ProtoBuf.ProtoMember(6)]
		public string Param{ 
			get{ 	
				return _Param; 
			} 
			set {
				if (this.Tracker != null
&&	Param != value)
				{
					Tracker.TrackSet(PropertyTable.Param, _Param, value);
				}
				this._Param=value;	
			}
		}

		/// <summary>
		/// Kept out of data-contract serialization so only the six values are stored, never the
		/// tracker attached to them.
		/// </summary>
		[global::System.Runtime.Serialization.IgnoreDataMember]
		public global::TrackableData.IPocoTracker<IFunEvent> Tracker { get; set; }

		/// <summary>
		/// Copies only the backing fields and leaves Tracker unset, so the copy starts untracked
		/// and changes to it are never reported to this object's tracker.
		/// </summary>
		public TrackableFunEvent Clone()
		{
			return new TrackableFunEvent {
				_Id = this._Id,
				_Type = this._Type,
				_Tag = this._Tag,
				_StartTime = this._StartTime,
				_EndTime = this._EndTime,
				_Param = this._Param,
			};
		}

		[global::System.Runtime.Serialization.IgnoreDataMember]
		public bool Changed { get { return Tracker != null && Tracker.HasChange; } }

		global::TrackableData.ITracker global::TrackableData.ITrackable.Tracker
		{
			get { return Tracker; }
			// The cast requires a tracker of type IPocoTracker<IFunEvent>; any other ITracker
			// makes the setter throw InvalidCastException.
			set { Tracker = (global::TrackableData.IPocoTracker<IFunEvent>)value; }
		}

		global::TrackableData.ITracker<IFunEvent> global::TrackableData.ITrackable<IFunEvent>.Tracker
		{
			get { return Tracker; }
			set { Tracker = (global::TrackableData.IPocoTracker<IFunEvent>)value; }
		}

		global::TrackableData.ITrackable global::TrackableData.ITrackable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// The record holds no nested trackable values, so no child is ever returned for any name.
		/// </summary>
		public global::TrackableData.ITrackable GetChildTrackable(object name)
		{
			string Key = (string) name;
			return null;
		}

		public global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<object, global::TrackableData.ITrackable>> GetChildTrackables(bool changedOnly = false)
		{
			yield break;
		}
	}


}
