/*
 * Table of building data that, once loaded, builds a blueprint picker over all entries and two
 * lookups per group type: how many buildings the group has, and the lowest chapter in which any of
 * them becomes available. The proceeds cache is created together with the table and looks entries
 * up in it by id.
 */
using PelvarelLib.GameData;
using System.Collections.Generic;

namespace Domain
{
	public class TownBuildingDataTable : GameDataTable<int, TownBuildingData>
	{
		public TownBuildingStatCache StatCache { get; private set; }
		public BlueprintPicker Picker { get; private set; }
		public Dictionary<TownBuildingGroupType, int> TotalCountByGroupTypeList { get; protected set; }
		public Dictionary<TownBuildingGroupType, int> AvailableChapterByGroupTypeList { get; protected set; }

		public TownBuildingDataTable()
		{
			// Made in the constructor rather than in Loaded, so it exists before any data arrives;
			// it reads entries only when asked for a value.
			StatCache = new TownBuildingStatCache(this);
		}

		protected override void Loaded()
		{
			Picker = new BlueprintPicker();
			Picker.Initialize(Values);

			TotalCountByGroupTypeList = new Dictionary<TownBuildingGroupType, int>();
			AvailableChapterByGroupTypeList = new Dictionary<TownBuildingGroupType, int>();
			foreach (TownBuildingData data in Values)
			{
				if (TotalCountByGroupTypeList.ContainsKey(data.GroupType) == false)
				{
					TotalCountByGroupTypeList.Add(data.GroupType, 1);
				}
				else
				{
					TotalCountByGroupTypeList[data.GroupType]++;
				}

				if (AvailableChapterByGroupTypeList.ContainsKey(data.GroupType) == false)
				{
					AvailableChapterByGroupTypeList.Add(data.GroupType, data.AvailableChapter);
				}
				else
				{
					// Keeps the minimum, so chapters 5, 3 and 7 in one group leave 3.
					if (data.AvailableChapter < AvailableChapterByGroupTypeList[data.GroupType])
					{
						AvailableChapterByGroupTypeList[data.GroupType] = data.AvailableChapter;
					}
				}
			}
		}

		/// <summary>
		/// Requires Loaded to have run; until then the dictionary is null.
		/// </summary>
		public int GetTotalCountByGroupType(TownBuildingGroupType type)
		{
			if (TotalCountByGroupTypeList.ContainsKey(type))
			{
				return TotalCountByGroupTypeList[type];
			}
			// A group with no buildings counts zero.
			return 0;
		}

		public int GetAvailableChapterByGroupType(TownBuildingGroupType type)
		{
			if (AvailableChapterByGroupTypeList.ContainsKey(type))
			{
				return AvailableChapterByGroupTypeList[type];
			}
			// Unknown groups yield int.MaxValue, which is above every real chapter number.
			return int.MaxValue;
		}
	}
}
