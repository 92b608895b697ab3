/*
 * Protobuf-serializable adviser grade and level; Clone copies both fields into a new independent
 * instance.
 */
using System;
using ProtoBuf;
using TrackableData;

namespace Domain
{
	[ProtoContract]
	public class UcAdviserStat
	{
		[ProtoMember(1)]
		public TownPeopleGradeType GradeType { get; set; }

		[ProtoMember(2)]
		public Int32 Level { get; set; }

		public UcAdviserStat Clone()
		{
			return new UcAdviserStat
				{
				GradeType = this.GradeType,
				Level = this.Level,
			};
		}
	}	// End of UcAdviserStat
}	// End of namespace Domain
