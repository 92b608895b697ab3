/*
 * Game data for a town's ground: a map id and a base line ratio; Loaded rejects an entry whose
 * MapId is zero, naming its id.
 */
using PelvarelLib.GameData;
using ProtoBuf;
using System;

namespace Domain
{
	[ProtoContract]
	public class TownGroundData : IGameTableData<int>
	{
		public static TownGroundDataTable Table;

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		[ProtoMember(3)]
		public int MapId { get; set; }

		[ProtoMember(4)]
		public float BaseLineRatio { get; set; }

		public void Loaded()
		{
			if (MapId == 0)
			{
				throw new InvalidOperationException(string.Format("MapId is not set. ({0})", Id));
			}
		}
	}
}
