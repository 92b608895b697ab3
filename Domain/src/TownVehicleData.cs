/*
 * Game data for a town vehicle: its path, animation prefix, speed and talk ids; Loaded requires a
 * path, and PickTalkData draws one talk id at random.
 */
using PelvarelLib.GameData;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Domain
{
	[ProtoContract]
	public class TownVehicleData : IGameTableData<int>
	{
		public static TownVehicleDataTable Table;

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		[ProtoMember(3)]
		public string Path { get; set; }

		[ProtoMember(4)]
		public string PrefixAniName { get; set; }

		[ProtoMember(5)]
		public int MoveSpeed { get; set; }

		[ProtoMember(6)]
		public List<int> TalkDataIdList { get; set; }

		public void Loaded()
		{
			if (string.IsNullOrEmpty(Path))
			{
				throw new InvalidOperationException(string.Format("Path is not set. ({0})", Id));
			}
		}

		public static bool IsValid(int id)
		{
			// True when the id divided by ten million is 15, as with 150000042.
			return (id / 10000000 == 15);
		}

		public int PickTalkData()
		{
			if (TalkDataIdList == null || TalkDataIdList.Count == 0)
			{
				// Zero signals that the vehicle has no talk to pick.
				return 0;
			}

			return TalkDataIdList[XorRand.StaticRange(0, TalkDataIdList.Count)];
		}
	}
}
