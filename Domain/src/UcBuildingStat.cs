/*
 * Protobuf-serializable EvGrade and EvPieceCount pair; Clone copies both so edits to the copy stay
 * separate.
 */
using System;
using ProtoBuf;
using TrackableData;

namespace Domain
{
	[ProtoContract]
	public class UcBuildingStat
	{
		[ProtoMember(1)]
		public Int32 EvGrade { get; set; }

		[ProtoMember(2)]
		public Int32 EvPieceCount { get; set; }

		public UcBuildingStat Clone()
		{
			return new UcBuildingStat
				{
				EvGrade = this.EvGrade,
				EvPieceCount = this.EvPieceCount,
			};
		}
	}	// End of UcBuildingStat
}	// End of namespace Domain
