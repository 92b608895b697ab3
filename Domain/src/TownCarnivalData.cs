/*
 * Game data for a carnival event: the minutes past each hour when it starts, how long it runs, tap
 * limits and gold, the parade entries that appear, and the reward tiers. Loaded rejects any entry
 * missing one of its three lists, and GetNextTime turns the minute list into the next start time.
 */
using PelvarelLib.GameData;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Domain
{
	[ProtoContract]
	public class CarnivalParadeData
	{
		[ProtoMember(1)]
		public int DataId { get; set; }

		[ProtoMember(2)]
		public float AppearInterval { get; set; }

		[ProtoMember(3)]
		public float PosOffsetX { get; set; }
	}

	[ProtoContract]
	public class CarnivalRewardData
	{
		[ProtoMember(1)]
		public int TappingCount { get; set; }

		[ProtoMember(2)]
		public int TappingGoldMultiplePercent { get; set; }

		[ProtoMember(3)]
		public bool IsShowDoubleAds { get; set; }

		[ProtoMember(4)]
		public RewardBox Reward { get; set; }
	}

	[ProtoContract]
	public class TownCarnivalData : IGameTableData<int>
	{
		public static TownCarnivalDataTable Table;

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		/// <summary>
		/// GetNextTime takes the first entry above the current minute, so the list must be
		/// ascending for that entry to be the earliest start.
		/// </summary>
		[ProtoMember(3)]
		public List<int> IntervalTimeList;

		[ProtoMember(4)]
		public int PlayTime { get; set; }

		[ProtoMember(5)]
		public int AllowableTouchCount { get; set; }

		[ProtoMember(6)]
		public int TappingGoldPercent { get; set; }

		[ProtoMember(7)]
		public int PromoterPeopleDataId { get; set; }

		[ProtoMember(8)]
		public List<CarnivalParadeData> ParadeList { get; set; }

		[ProtoMember(9)]
		public List<CarnivalRewardData> RewardList { get; set; }

		public void Loaded()
		{
			if (IntervalTimeList == null || IntervalTimeList.Count == 0)
			{
				throw new InvalidOperationException(string.Format("IntervalTimeList is not set. ({0})", Id));
			}
			if (ParadeList == null || ParadeList.Count == 0)
			{
				throw new InvalidOperationException(string.Format("ParadeList is not set. ({0})", Id));
			}
			if (RewardList == null || RewardList.Count == 0)
			{
				throw new InvalidOperationException(string.Format("RewardList is not set. ({0})", Id));
			}
		}

		public DateTime GetNextTime(DateTime serverNow)
		{
			// Only the minute is compared and seconds are ignored, so a start at the current
			// minute is skipped.
			int now = serverNow.Minute;
			for (int i = 0; i < IntervalTimeList.Count; ++i)
			{
				int intervalTime = IntervalTimeList[i];
				if (intervalTime > now)
				{
					// At 14:25 with the list 0, 20, 40 the result is 14:40:00.
					return new DateTime(serverNow.Year, serverNow.Month, serverNow.Day, serverNow.Hour, intervalTime, 0);
				}
			}

			// Past the last entry, the first minute of the next hour is used: at 14:50 this gives
			// 15:00, and AddHours also rolls over the day at 23:50.
			return new DateTime(serverNow.Year, serverNow.Month, serverNow.Day, serverNow.Hour, IntervalTimeList[0], 0).AddHours(1);
		}
	}
}
