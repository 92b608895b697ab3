/*
 * Game data for a totem: its path, a single buff id, description texts and a failure message;
 * Loaded rejects a zero buff id.
 */
using PelvarelLib.GameData;
using ProtoBuf;
using System;

namespace Domain
{
	[ProtoContract]
	public class TownTotemData : IGameTableData<int>
	{
		public static TownTotemDataTable Table;

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		[ProtoMember(3)]
		public string Path { get; set; }

		[ProtoMember(4)]
		public int BuffDataId { get; set; }

		[ProtoMember(5)]
		public string Desc { get; set; }

		[ProtoMember(6)]
		public string DescOn { get; set; }

		[ProtoMember(7)]
		public string DescOff { get; set; }

		[ProtoMember(8)]
		public string FailedMessage { get; set; }

		public static bool IsValid(int id)
		{
			// Accepts ids whose value divided by ten million is 21, such as 210000005.
			return (id / 10000000 == 21);
		}

		public void Loaded()
		{
			if (BuffDataId == 0)
			{
				throw new InvalidOperationException(string.Format("BuffDataId is not set. ({0})", Id));
			}
		}
	}
}
