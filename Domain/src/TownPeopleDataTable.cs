/*
 * After loading, collects every adviser entry into one list sorted by ascending id, so its order
 * does not depend on how the table enumerates.
 */
using PelvarelLib.GameData;
using System;
using System.Collections.Generic;

namespace Domain
{
	public class TownPeopleDataTable : GameDataTable<int, TownPeopleData>
	{
		public List<TownPeopleData> AdviserDataList { get; protected set; }

		protected override void Loaded()
		{
			AdviserDataList = new List<TownPeopleData>();
			foreach (TownPeopleData data in Values)
			{
				if (data.Role == TownPeopleRole.Adviser)
				{
					AdviserDataList.Add(data);
				}
			}
			AdviserDataList.Sort(
				delegate (TownPeopleData a, TownPeopleData b)
				{
					return a.Id.CompareTo(b.Id);
				});
		}
	}
}
