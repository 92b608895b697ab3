/*
 * Records an applied buff's data id, grade, start time and condition under protobuf tags.
 * Condition, Data and EndTime are computed on each read and skipped by serialization and SQL.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using TrackableData;

namespace Domain
{
	[ProtoContract]
	public class UcBuff
	{
		[ProtoMember(1)]
		public Int32 DataId { get; set; }

		[ProtoMember(2)]
		public Int32 Grade { get; set; }

		[ProtoMember(3)]
		public DateTime StartTime { get; set; }

		[ProtoMember(4)]
		public BuffConditionType ConditionType { get; set; }

		[ProtoMember(5)]
		public string ConditionValue { get; set; }

		public UcBuff Clone()
		{
			return new UcBuff
			{
				DataId = this.DataId,
				Grade = this.Grade,
				StartTime = this.StartTime,
				ConditionType = this.ConditionType,
				ConditionValue = this.ConditionValue,
			};
		}	// End of Clone()

		[IgnoreDataMemberAttribute]
		[TrackableProperty("sql.ignore")]
		public BuffCondition Condition
		{ 
			get 
			{ 
				return new BuffCondition() { Type = this.ConditionType, Value = this.ConditionValue };
			} 
		}

		[IgnoreDataMemberAttribute]
		[TrackableProperty("sql.ignore")]
		public BuffData Data { get { return BuffData.Table.TryGet(this.DataId); } }

		[IgnoreDataMemberAttribute]
		[TrackableProperty("sql.ignore")]
		public DateTime EndTime 
		{ 
			get 
			{ 
				// Persistent buffs end at DateTimeExt.MaxValue; others add Duration seconds to
				// StartTime, so a start of 10:00 with Duration 90 gives 10:01:30.
				var data = this.Data;

                return data.IsPersistent ? DateTimeExt.MaxValue : 
					(this.StartTime + TimeSpan.FromSeconds(data.Duration));
			}
		}
		 
		/// <summary>
		/// The result is negative once now is past EndTime.
		/// </summary>
		public TimeSpan GetRemainTime(DateTime now)
		{
			return this.EndTime - now;
		}
	}	// End of UcBuff
}	// End of namespace Domain
