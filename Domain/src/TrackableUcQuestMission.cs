/*
 * Holds one quest mission's target and progress as a protobuf-serializable trackable object. Each
 * property setter reports the old and new value to an attached tracker when the value changes, and
 * then stores it. Set fills the mission from QuestData mission data and the user context, and
 * picks either a gold goal or a count goal. Progress and IsComplete read whichever goal is in use:
 * gold whenever GoalGold is positive, the counts otherwise. Set, SetComplete and Clear each do
 * their writes inside a TrackerLock on the user context.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;
using ProtoBuf;
using TrackableData;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domain
{
	[ProtoContract]
	public class TrackableUcQuestMission : IUcQuestMission, ITrackablePoco<IUcQuestMission>
	{
		/// <summary>
		/// These cached PropertyInfo objects from IUcQuestMission are the keys handed to TrackSet,
		/// so each name must match a property of the interface.
		/// </summary>
		public static class PropertyTable
		{
			public static readonly System.Reflection.PropertyInfo DataId = typeof(IUcQuestMission).GetProperty("DataId");
			public static readonly System.Reflection.PropertyInfo Index = typeof(IUcQuestMission).GetProperty("Index");
			public static readonly System.Reflection.PropertyInfo IssueValue = typeof(IUcQuestMission).GetProperty("IssueValue");
			public static readonly System.Reflection.PropertyInfo DeltaValue = typeof(IUcQuestMission).GetProperty("DeltaValue");
			public static readonly System.Reflection.PropertyInfo GoalValue = typeof(IUcQuestMission).GetProperty("GoalValue");
			public static readonly System.Reflection.PropertyInfo DeltaGold = typeof(IUcQuestMission).GetProperty("DeltaGold");
			public static readonly System.Reflection.PropertyInfo GoalGold = typeof(IUcQuestMission).GetProperty("GoalGold");
		};

		int _DataId;

		int _Index;

		int _IssueValue;

		int _DeltaValue;

		int _GoalValue;

		BigInteger _DeltaGold;

		BigInteger _GoalGold;

		[IgnoreDataMember]
		[TrackableProperty("sql.ignore")]
		public float Progress
		{
			get 
			{
				// The gold goal wins whenever it is positive; progress is cut to whole percent
				// with BigInteger division, so DeltaGold 333 over GoalGold 1000 gives 33300/1000 =
				// 33, then 0.33, and it stays at 1.0 once the goal is met.
				if (this.GoalGold > 0) 
					return (this.DeltaGold >= this.GoalGold) ? 1.0f : (int)(this.DeltaGold * 100 / this.GoalGold) / 100.0f;

				// This count ratio is not clamped, so it passes 1 when DeltaValue exceeds
				// GoalValue; a GoalValue of 0 yields a float infinity or NaN rather than an
				// exception.
				return (float)this.DeltaValue / this.GoalValue;
			}
		}

		[IgnoreDataMember]
		[TrackableProperty("sql.ignore")]
		public Boolean IsComplete
		{
			get
			{
				return this.GoalGold > 0 ? (this.DeltaGold >= this.GoalGold) : (this.DeltaValue >= this.GoalValue);
			}
		}

		/// <summary>
		/// Initialises the mission for a quest data id and mission index, resetting progress and
		/// choosing the goal from the mission data's type.
		/// </summary>
		internal void Set(TrackableUserContext userContext, Int32 dataId, Int32 index)
		{
			using (new TrackableUserContext.TrackerLock(userContext))
            {
				this.DataId = dataId;
				this.Index = index;

                // The lookup reads Index only after it has been assigned above, so it uses the new
                // index.
                var missionData = QuestData.Table.GetMissionData(dataId, this.Index);

                switch (missionData.Type)
                {
                    case MissionType.MiniGame:
					case MissionType.MiniGameScore:
						this.IssueValue = missionData.IssueValue;
						break;

					case MissionType.ConstructRandom:
						// The key of the BuildingStats entry at a random position among non-start
						// buildings becomes IssueValue; if no building qualifies, First throws.
						var selectableBuildings = userContext
                            .BuildingStats
							.Where(b => !TownBuildingData.IsStartBuildingId(b.Key));

						var buildingIndex = XorRand.StaticRange(0, 
							selectableBuildings.Count());
                        this.IssueValue = selectableBuildings
                            .Skip(buildingIndex)
                            .First()
							.Key;
                        break;

					case MissionType.AdviserTalkingRandom:
					case MissionType.AdviserCorrectAnswerRandom:
						// Same random pick over AdviserStats keys; an empty AdviserStats makes
						// First throw.
						var adviserIndex = XorRand.StaticRange(0, 
							userContext.AdviserStats.Count());
                        this.IssueValue = userContext
                            .AdviserStats.Keys
							.Skip(adviserIndex)
							.First();
						break;

					default:
						this.IssueValue = 0;
						break;
				}	// End switch

				// Progress restarts at zero on every Set, whatever the previous mission was.
				this.DeltaValue = 0;
				this.DeltaGold = BigInteger.Zero;

                if (missionData.Type == MissionType.FixedGold)
                {
					this.GoalValue = 0;
					// BigInteger.Parse throws on a GoalGold string that is not a number.
					this.GoalGold = BigInteger.Parse(missionData.GoalGold);
				}
				else if (missionData.Type == MissionType.PercentGold)
				{
					this.GoalValue = 0;
					// The goal is a percentage of the chapter's relocation gold, multiplied before
					// dividing by 100: a condition of 5000 with GoalValue1 30 gives 150000 / 100 =
					// 1500.
					this.GoalGold = (GameConst.Data.GetTownRelocationGoldCondition(userContext.User.Chapter) * missionData.GoalValue1) / 100;
				}
				else
				{
					// GoalGold stays zero here so Progress and IsComplete take the count path.
					this.GoalValue = missionData.GoalValue1;
					this.GoalGold = BigInteger.Zero;
				}
			}
		}

		/// <summary>
		/// Fills whichever counter is active up to its goal, which makes IsComplete true.
		/// </summary>
		internal void SetComplete(TrackableUserContext userContext)
		{
			using (new TrackableUserContext.TrackerLock(userContext))
			{
				if (this.GoalGold > 0)
					this.DeltaGold = this.GoalGold;

				else
					this.DeltaValue = this.GoalValue;
			}
		}

		internal void Clear(TrackableUserContext userContext)
		{
			using (new TrackableUserContext.TrackerLock(userContext))
			{
				this.DeltaGold = BigInteger.Zero;
				this.GoalGold = BigInteger.Zero;
				this.DeltaValue = 0;
				this.GoalValue = 0;

				this.DataId = 0;
				this.Index = 0;
			}
		}

		[IgnoreDataMember]
		public IPocoTracker<IUcQuestMission> Tracker { get; set; }

		/// <summary>
		/// Copies backing fields directly, so no tracker calls fire and the copy starts without a
		/// Tracker.
		/// </summary>
		public TrackableUcQuestMission Clone()
		{
			return new TrackableUcQuestMission
				{
				_DataId = this._DataId,
				_Index = this._Index,
				_IssueValue = this._IssueValue,
				_DeltaValue = this._DeltaValue,
				_GoalValue = this._GoalValue,
				_DeltaGold = this._DeltaGold,
				_GoalGold = this._GoalGold,
			};
		}	// End of Clone()

		/// <summary>
		/// False when no tracker is attached, even if values were set.
		/// </summary>
		[IgnoreDataMember]
		public Boolean Changed { get { return (this.Tracker != null && this.Tracker.HasChange); } }

		/// <summary>
		/// Assigning a tracker of any other type than IPocoTracker&lt;IUcQuestMission&gt; throws
		/// InvalidCastException.
		/// </summary>
		ITracker ITrackable.Tracker {
			get { return this.Tracker; }
			set { this.Tracker = (IPocoTracker<IUcQuestMission>)value; }
		}

		ITracker<IUcQuestMission> ITrackable<IUcQuestMission>.Tracker {
			get { return this.Tracker; }
			set { this.Tracker = (IPocoTracker<IUcQuestMission>)value; }
		}

		ITrackable ITrackable.Clone()
		{
			return this.Clone();
		}


		/// <summary>
		/// There are no child trackables: every string name yields null, and a non-string name
		/// throws on the cast.
		/// </summary>
		public ITrackable GetChildTrackable(object name)
		{
			switch ((string)name) {
			default: return null;
			}
		}

		/// <summary>
		/// Yields nothing whatever changedOnly is.
		/// </summary>
		public IEnumerable<KeyValuePair<object, ITrackable>> GetChildTrackables(bool changedOnly = false)
        {
            yield break;
		}

		/// <summary>
		/// Protobuf tag numbers fix each field's wire position, so renumbering breaks data already
		/// serialized. The setter tracks only with a tracker present and a changed value, and
		/// always stores the value.
		/// </summary>
		[ProtoMember(1)]
		public int DataId {
			get { return _DataId; }
			set { if (this.Tracker != null && this.DataId != value) this.Tracker.TrackSet(PropertyTable.DataId, _DataId, value); _DataId = value; }
		}

		[ProtoMember(2)]
		public int Index {
			get { return _Index; }
			set { if (this.Tracker != null && this.Index != value) this.Tracker.TrackSet(PropertyTable.Index, _Index, value); _Index = value; }
		}

		[ProtoMember(3)]
		public int IssueValue {
			get { return _IssueValue; }
			set { if (this.Tracker != null && this.IssueValue != value) this.Tracker.TrackSet(PropertyTable.IssueValue, _IssueValue, value); _IssueValue = value; }
		}

		[ProtoMember(4)]
		public int DeltaValue {
			get { return _DeltaValue; }
			set { if (this.Tracker != null && this.DeltaValue != value) this.Tracker.TrackSet(PropertyTable.DeltaValue, _DeltaValue, value); _DeltaValue = value; }
		}

		[ProtoMember(5)]
		public int GoalValue {
			get { return _GoalValue; }
			set { if (this.Tracker != null && this.GoalValue != value) this.Tracker.TrackSet(PropertyTable.GoalValue, _GoalValue, value); _GoalValue = value; }
		}

		/// <summary>
		/// BigInteger compares by value, so setting an equal amount records no change.
		/// </summary>
		[ProtoMember(6)]
		public BigInteger DeltaGold {
			get { return _DeltaGold; }
			set { if (this.Tracker != null && this.DeltaGold != value) this.Tracker.TrackSet(PropertyTable.DeltaGold, _DeltaGold, value); _DeltaGold = value; }
		}

		[ProtoMember(7)]
		public BigInteger GoalGold {
			get { return _GoalGold; }
			set { if (this.Tracker != null && this.GoalGold != value) this.Tracker.TrackSet(PropertyTable.GoalGold, _GoalGold, value); _GoalGold = value; }
		}
	}	// End TrackableUcQuestMission
}	// End of namespace Domain
