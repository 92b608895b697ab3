/*
 * Game data for a town: its ground, starting building, gem and point values, unlock chapter,
 * resident and vehicle lists, carnival link, music, UI flags and order, preview buildings, and
 * four talk sequences for first and return visits. TownTalkData is one line of dialogue with a
 * portrait, speaker name, text, animation and sound. Loaded rejects a town with a zero Point, no
 * leader or no residents.
 */
using PelvarelLib.GameData;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Domain
{
	[ProtoContract]
	public class TownTalkData
	{
		/// <summary>
		/// protobuf-net stores these as their numeric values, so existing members must keep their
		/// numbers.
		/// </summary>
		public enum PortraitType
		{
			BigCut = 0,
			PapaFairyCut = 1,
			PapaFairyCutSpace = 2,
			PapaFairyCutUnderwater = 3,
			MamaFairyCut = 4,
			Ma = 5,
			Adviser = 6,
			Carnival = 7,
			Narration = 8,
		}

		[ProtoMember(1)]
		public PortraitType Portrait { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		[ProtoMember(3)]
		public string Message { get; set; }

		[ProtoMember(4)]
		public string Animation { get; set; }

		[ProtoMember(5)]
		public string Sound { get; set; }
	}

	[ProtoContract]
	public class TownData : IGameTableData<int>
	{
		public static TownDataTable Table;

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		[ProtoMember(3)]
		public string Desc { get; set; }

		[ProtoMember(4)]
		public int GroundDataId { get; set; }

		[ProtoMember(5)]
		public int StartBuildingDataId { get; set; }

		[ProtoMember(6)]
		public int Gem { get; set; }

		[ProtoMember(7)]
		public int Point { get; set; }

		[ProtoMember(8)]
		public int AvailableChapter { get; set; }

		[ProtoMember(9)]
		public int SpecialSitePlusProceedsPercent { get; set; }

		[ProtoMember(10)]
		public int TownLeaderDataId { get; set; }

		[ProtoMember(11)]
		public List<int> TownPeopleList { get; set; }

		[ProtoMember(12)]
		public List<int> TownVehicleList { get; set; }

		[ProtoMember(13)]
		public int TownVehicleMax { get; set; }

		[ProtoMember(14)]
		public int CarnivalDataId { get; set; }

		[ProtoMember(15)]
		public string TownBgm { get; set; }

		[ProtoMember(16)]
		public string CarnivalBgm { get; set; }

		[ProtoMember(17)]
		public bool IsHideUI { get; set; }

		[ProtoMember(18)]
		public int UIOrder { get; set; }

		[ProtoMember(19)]
		public List<string> PreviewBuildingList { get; set; }

		[ProtoMember(20)]
		public List<TownTalkData> HelloTalkList { get; set; }

		[ProtoMember(21)]
		public List<TownTalkData> ByeTalkList { get; set; }

		[ProtoMember(22)]
		public List<TownTalkData> RevisitHelloTalkList { get; set; }

		[ProtoMember(23)]
		public List<TownTalkData> RevisitByeTalkList { get; set; }

		/// <summary>
		/// Throws InvalidOperationException naming the entry id at the first check that fails.
		/// </summary>
		public void Loaded()
		{
			if (Point == 0)
			{
				throw new InvalidOperationException(string.Format("Point must be greater than 0. ({0})", Id));
			}

			if (TownLeaderDataId == 0)
			{
				throw new InvalidOperationException(string.Format("TownLeaderDataId is not set. ({0})", Id));
			}

			// A null list and an empty list are both rejected.
			if (TownPeopleList == null || TownPeopleList.Count == 0)
			{
				throw new InvalidOperationException(string.Format("TownPeopleList is not set. ({0})", Id));
			}
		}
	}
}
