/*
 * Protobuf record of one finished mini game: the score and high score, whether a new high was set,
 * the gems and two kinds of tickets paid out, a separate bonus amount of each, and the rank.
 */
using ProtoBuf;

namespace Domain
{
	[ProtoContract]
	public class MiniGameResult
	{
		[ProtoMember(1)]
		public int DataId { get; set; }

		[ProtoMember(2)]
		public int Score { get; set; }

		[ProtoMember(3)]
		public int HighScore { get; set; }

		[ProtoMember(4)]
		public bool IsHighScore { get; set; }

		[ProtoMember(5)]
		public int Gem { get; set; }

		[ProtoMember(6)]
		public int BasicTicket { get; set; }

		[ProtoMember(7)]
		public int SpecialTicket { get; set; }

		[ProtoMember(8)]
		public int BonusGem { get; set; }

		[ProtoMember(9)]
		public int BonusBasicTicket { get; set; }

		[ProtoMember(10)]
		public int BonusSpecialTicket { get; set; }

		[ProtoMember(11)]
		public int Rank { get; set; }
	}
}
