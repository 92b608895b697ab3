/*
 * Protobuf record of one blueprint draw's effect on an entry's evolution grade and piece count.
 */
using ProtoBuf;

namespace Domain
{
	[ProtoContract]
	public class BlueprintGachaResult
	{
		[ProtoMember(1)]
		public int DataId { get; set; }

		[ProtoMember(2)]
		public int OldEvGrade { get; set; }

		[ProtoMember(3)]
		public int NewEvGrade { get; set; }

		[ProtoMember(4)]
		public int OldEvPieceCount { get; set; }

		[ProtoMember(5)]
		public int NewEvPieceCount { get; set; }

		/// <summary>
		/// True only when both old values are zero and at least one new value is not.
		/// </summary>
		public bool IsNew()
		{
			return (OldEvGrade == 0 && OldEvPieceCount == 0 && (NewEvGrade != 0 || NewEvPieceCount != 0));
		}
	}
}
