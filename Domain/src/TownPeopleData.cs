/*
 * Game data for a town resident: assets, movement, role, unlock chapter, buff ids for three grades
 * and a timed event. For advisers it finds the building group that the grade's first buff applies
 * to by looking that buff up in BuffData's table. IsValid checks an id's leading digits, and
 * Loaded requires a prefab path.
 */
using PelvarelLib.GameData;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Domain
{
	[ProtoContract]
	public class TownPeopleEvent
	{
		[ProtoMember(1)]
		public int IntervalTime { get; set; }

		[ProtoMember(2)]
		public int GroupTalkPb { get; set; }
	}

	[ProtoContract]
	public class TownPeopleData : IGameTableData<int>
	{
		public static TownPeopleDataTable Table;

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		[ProtoMember(3)]
		public string ImagePath { get; set; }

		[ProtoMember(4)]
		public string PrefabPath { get; set; }

		[ProtoMember(5)]
		public string PrefixAniName { get; set; }

		[ProtoMember(6)]
		public int MoveSpeed { get; set; }

		[ProtoMember(7)]
		public TownPeopleRole Role { get; set; }

		[ProtoMember(8)]
		public int AvailableChapter { get; set; }

		[ProtoMember(9)]
		public List<int> NormalBuffs { get; set; }

		[ProtoMember(10)]
		public List<int> RareBuffs { get; set; }

		[ProtoMember(11)]
		public List<int> LegendaryBuffs { get; set; }

		[ProtoMember(12)]
		public TownPeopleEvent Event { get; set; }

		public static bool IsValid(int id)
		{
			// Integer division by ten million keeps the leading digits: 140000123 passes,
			// 150000123 does not.
			return (id / 10000000 == 14);
		}

		public TownBuildingGroupType GetGroupTypeByAdviser(TownPeopleGradeType gradeType)
		{
			// Non-advisers, grades with no buff, and buffs without a group condition all fall
			// through to None.
			if (Role == TownPeopleRole.Adviser)
			{
				int buffDataId = 0;
				if (gradeType == TownPeopleGradeType.Normal)
				{
					// Only the first buff of the grade is consulted.
					buffDataId = NormalBuffs != null ? NormalBuffs[0] : 0;
				}
				else if (gradeType == TownPeopleGradeType.Rare)
				{
					buffDataId = RareBuffs != null ? RareBuffs[0] : 0;
				}
				else if (gradeType == TownPeopleGradeType.Legendary)
				{
					buffDataId = LegendaryBuffs != null ? LegendaryBuffs[0] : 0;
				}

				if (buffDataId != 0)
				{
					BuffData buffData = BuffData.Table.TryGet(buffDataId);
					// The first BuildingGroupType condition wins; any later ones are ignored.
					foreach (BuffCondition condition in buffData.Conditions)
					{
						if (condition.Type == BuffConditionType.BuildingGroupType)
						{
							return condition.BuildingGroupType;
						}
					}
				}
			}

			return TownBuildingGroupType.None;
		}

		public List<int> GetBuffsByGradeType(TownPeopleGradeType gradeType)
		{
			switch (gradeType)
			{
				case TownPeopleGradeType.Rare:
					return RareBuffs;

				case TownPeopleGradeType.Legendary:
					return LegendaryBuffs;

				// Any grade other than Rare or Legendary, including unlisted values, gets the
				// normal list, which may be null.
				default:
					return NormalBuffs;
			}
		}

		public void Loaded()
		{
			if (string.IsNullOrEmpty(PrefabPath))
			{
				throw new InvalidOperationException(string.Format("PrefabPath is not set. ({0})", Id));
			}
		}
	}
}
