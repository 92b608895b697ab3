/*
 * Holds one placed building's state: level, work start time, BigInteger kept, bonus and total
 * amounts, and harvest count. Data looks up the building table entry on every read. The level
 * helpers cap against GameConst.Data.MaxUpgradeLevel.
 */
using System;
using System.Numerics;
using ProtoBuf;
using System.Runtime.Serialization;
using TrackableData;

namespace Domain
{
	[ProtoContract]
	public class UcPlayBuilding
    {
		[ProtoMember(1)]
		public Int32 DataId { get; set; }

		[ProtoMember(2)]
		public Int32 Level { get; set; }

		[ProtoMember(3)]
		public DateTime WorkStartTime { get; set; }

		[ProtoMember(4)]
		public BigInteger KeepAmount { get; set; }

		[ProtoMember(5)]
		public BigInteger BonusAmount { get; set; }

		[ProtoMember(6)]
		public BigInteger TotalProceeds { get; set; }

		[ProtoMember(7)]
		public Int32 HarvestCount { get; set; }

		public UcPlayBuilding Clone()
		{
			return new UcPlayBuilding
				{
				DataId = this.DataId,
				Level = this.Level,
				WorkStartTime = this.WorkStartTime,
				KeepAmount = this.KeepAmount,
				BonusAmount = this.BonusAmount,
				TotalProceeds = this.TotalProceeds,
				HarvestCount = this.HarvestCount,
			};
		}	// End of Clone()

		[IgnoreDataMember]
		[TrackableProperty("sql.ignore")]
		public TownBuildingData Data { get { return TownBuildingData.Table.TryGet(DataId); } }

		[IgnoreDataMember]
		[TrackableProperty("sql.ignore")]
		public Boolean IsFull { get { return this.WorkStartTime == DateTimeExt.MaxValue; } }

		/// <summary>
		/// Uses &gt;=, so a level above the cap also counts as maxed.
		/// </summary>
		public Boolean IsMaxUpgradeLevel()
		{
			return ( this.Level >= GameConst.Data.MaxUpgradeLevel );
		}	// End of IsMaxUpgradeLevel()

        public Int32 GetNextLevel()
        {
			// With MaxUpgradeLevel 10, Level 4 gives 5 and Level 10 gives 10; a level above the
			// cap returns the cap.
			return Math.Min(this.Level + 1, GameConst.Data.MaxUpgradeLevel);
		}	// End of GetNextLevel()
	}	// End of UcPlayBuilding
}	// End of namespace Domain
