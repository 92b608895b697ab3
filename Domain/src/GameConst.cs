/*
 * Holds the global game tuning values deserialized with protobuf-net, plus the helpers that turn
 * them into unlock costs, relocation thresholds and per-grade counts. Loaded checks list lengths
 * and shop settings up front. Several helpers then index those lists and rely on those checks
 * having passed. The static Data field is a single slot for one instance, and the static counts
 * sit beside it as plain fields outside the serialized members.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Numerics;
using PelvarelLib.GameData;

namespace Domain
{
    /// <summary>
    /// Per building grade, lists how many EV are needed at each EV grade, indexed by grade number.
    /// </summary>
    [ProtoContract]
    public class BuildingEvNeedCount
    {
        [ProtoMember(1)]
        public TownBuildingGradeType BuildingGradeType { get; set; }
        [ProtoMember(2)]
        public List<int> EvNeedCountsByEvGrade { get; set; }
    }
    
    [ProtoContract]
    public class GameConst : IGameNonTableData
    {
        public static readonly int UserNameMinValue = 3;
        public static readonly int UserNameMaxValue = 10;
        public static readonly int BuffReduceMinValue = 70;

        /// <summary>
        /// Unlike the readonly limits above, these statics are plain mutable fields and are not
        /// serialized.
        /// </summary>
        public static int AssignAdviserCount = 3;
        public static int TimeQuestMissionCount = 3;
        public static GameConst Data;

        [ProtoMember(1)]
        public int SeedGem;

        [ProtoMember(2)]
        public List<int> DefaultTownList;
        [ProtoMember(3)]
        public int TownRouteChangeableChapter;
        
        
        [ProtoMember(4)]
        public List<ulong> TownSiteUnlockCostList;
        [ProtoMember(5)]
        public float TownSiteUnlockCostRepeatRefValue;
        [ProtoMember(6)]
        public List<float> TownSiteUnlockCostRefValueList;

        [ProtoMember(7)]
        public int MaxEvGrade;
        [ProtoMember(8)]
        public List<BuildingEvNeedCount> BuildingEvNeedCountList;
        [ProtoMember(9)]
        public int ProductTimeRefValueByEvGrade;
        [ProtoMember(10)]
        public List<int> ProceedsRefValueByEvGrade;
        
        [ProtoMember(11)]
        public int MaxUpgradeLevel;
        [ProtoMember(12)]
        public int UpgradeBigLevelInterval;
        [ProtoMember(13)]
        public int RefundPercent;

        [ProtoMember(14)]
        public Dictionary<TownPeopleGradeType, int> AdviserGradeToMaxLevel;

        [ProtoMember(15)]
        public TownRelocationData TownRelocation;
        
        [ProtoMember(16)]
        public int AdviserGachaOpenCountPerPoint;

        [ProtoMember(17)]
        public int StartTownQuestDataId;
        [ProtoMember(18)]
        public int StartTimeQuestDataId;
        [ProtoMember(19)]
        public int RepeatStartTimeQuestDataId;

        [ProtoMember(20)]
        public int FreeAdsGem;

        [ProtoMember(21)]
        public int FreeAdsInterval;

        [ProtoMember(22)]
        public int ShopAdviserRefreshInterval;

        [ProtoMember(23)]
        public int ShopBlueprintRefreshInterval;
        
        [ProtoMember(24)]
        public int ShopAdviserRefreshGem;

        [ProtoMember(25)]
        public int ShopBlueprintRefreshGem;

        [ProtoMember(26)]
        public int BuildingProceedsCycleCount;

        [ProtoMember(27)]
        public int StartBuildingProceedsLimitLevel;
        
        [ProtoMember(28)]
        public int ProceedsDoubleChanceOfflineTime;

        [ProtoMember(29)]
        public int OfflinePenaltyPercent;

        [ProtoMember(30)]
        public int TermsVersion;

        [ProtoMember(31)]
        public int MiniGamePeriod;

        [ProtoMember(32)]
        public int MiniGameGemCost;

        [ProtoMember(33)]
        public int MiniGameContinueGemCost;

        [ProtoMember(34)]
        public string MiniGameLobbyBgm;

        /// <summary>
        /// Throws InvalidOperationException at the first failed check, so a bad table stops loading
        /// instead of failing later inside a lookup.
        /// </summary>
        public void Loaded()
        {
            // Count equal to TownRouteChangeableChapter passes; only a shorter list fails.
            if (DefaultTownList.Count < TownRouteChangeableChapter)
            {
                throw new InvalidOperationException("DefaultTownList is less than TownRouteChangeableChapter (Must be large)");
            }

            // A count of at least MaxEvGrade + 1 is required, so both lists have an entry at index
            // MaxEvGrade.
            if (BuildingEvNeedCountList.Count <= MaxEvGrade)
            {
                throw new InvalidOperationException("BuildingEvNeedCountList is less than or equal to MaxEvGrade (Must be large)");
            }

            if (ProceedsRefValueByEvGrade.Count <= MaxEvGrade)
            {
                throw new InvalidOperationException("ProceedsRefValueByEvGrade is less than or equal to MaxEvGrade (Must be large)");
            }

            // Only zero is rejected here; a negative value passes.
            if (FreeAdsGem == 0)
            {
                throw new InvalidOperationException("FreeAdsGem must be greater than 0");
            }

            // The allowed set is exactly the divisors of 24 below 24. For example, 5 or 24 throws.
            if (ShopAdviserRefreshInterval != 1 && ShopAdviserRefreshInterval != 2 && ShopAdviserRefreshInterval != 3 &&
                ShopAdviserRefreshInterval != 4 && ShopAdviserRefreshInterval != 6 && ShopAdviserRefreshInterval != 8 &&
                ShopAdviserRefreshInterval != 12)
            {
                throw new InvalidOperationException("ShopAdviserRefreshInterval must be a divisor of 24 (24 is excluded)");
            }

            if (ShopBlueprintRefreshInterval != 1 && ShopBlueprintRefreshInterval != 2 && ShopBlueprintRefreshInterval != 3 &&
                ShopBlueprintRefreshInterval != 4 && ShopBlueprintRefreshInterval != 6 && ShopBlueprintRefreshInterval != 8 &&
                ShopBlueprintRefreshInterval != 12)
            {
                throw new InvalidOperationException("ShopBlueprintRefreshInterval must be a divisor of 24 (24 is excluded)");
            }

            if (ShopAdviserRefreshGem == 0)
            {
                throw new InvalidOperationException("ShopAdviserRefreshGem must be greater than 0");
            }

            if (ShopBlueprintRefreshGem == 0)
            {
                throw new InvalidOperationException("ShopBlueprintRefreshGem must be greater than 0");
            }
        }

        /// <summary>
        /// Returns ulong.MaxValue as the cost for an out-of-range site in a later chapter, and
        /// never fails on a bad index there.
        /// </summary>
        public BigInteger GetTownSiteUnlockCost(int chapter, int siteIndex)
        {
            // no cost for starter
            if (chapter == 0)
            {
                // Chapter 0 ignores the cost tables: sites 0 and 1 are free, site 2 costs 500000,
                // and every higher index, even one past the list end, costs 1000000.
                if (siteIndex <= 1)
                    return 0;
                else if (siteIndex == 2)
                    return 500000;
                else
                    return 1000000;
            }
            else if (siteIndex < 0 || siteIndex >= TownSiteUnlockCostList.Count)
            {
                // A negative chapter also reaches the lower branches, since only chapter 0 is
                // special-cased.
                return ulong.MaxValue;
            }
            else
            {
                // The first two sites use their listed cost unchanged.
                if (siteIndex <= 1)
                {
                    return TownSiteUnlockCostList[siteIndex];
                }
                else
                {
                    var result = BigInteger.Zero;

                    // b is the last index and i the current one, so i/b runs from 0 toward 1
                    // across the list.
                    var b = (float) (TownSiteUnlockCostList.Count - 1);
                    var i = (float) siteIndex;

                    var up = 0.0;
                    if (chapter < TownSiteUnlockCostRefValueList.Count)
                    {
                        // The listed cost is raised to the chapter's exponent.
                        up = Math.Pow(TownSiteUnlockCostList[siteIndex], TownSiteUnlockCostRefValueList[chapter]);
                    }
                    else
                    {
                        // Past the end of the exponent list, the exponent keeps growing linearly.
                        // For example, with 3 exponents and chapter 5, repeatCount is 3 and the
                        // exponent is the last entry plus 3 * TownSiteUnlockCostRepeatRefValue.
                        var repeatCount = chapter - (TownSiteUnlockCostRefValueList.Count - 1);
                        var realValue = TownSiteUnlockCostRefValueList[TownSiteUnlockCostRefValueList.Count - 1] +
                                        TownSiteUnlockCostRepeatRefValue * repeatCount;
                        up = Math.Pow(TownSiteUnlockCostList[siteIndex], realValue);
                    }

                    // Blends the powered cost with the plain cost by position. With 5 listed costs
                    // and siteIndex 2, b = 4 and i = 2, so the result is half the powered value
                    // plus half the listed value. The last index uses the powered value alone.
                    result += new BigInteger(up * (i / b) + TownSiteUnlockCostList[siteIndex] * ((b - i) / b));

                    // The blended value is passed through MathZ.CutHighDigit with 4 before it is
                    // returned.
                    return MathZ.CutHighDigit(result, 4);
                }
            }
        }

        /// <summary>
        /// Uses the fixed table for early chapters, then compounds a ratio from the last fixed
        /// entry and rounds down to two leading digits.
        /// </summary>
        public BigInteger GetTownRelocationGoldCondition(int chapter)
        {
            //step1
            if (chapter < TownRelocation.FixedGoldConditionByChapter.Count)
            {
                return TownRelocation.FixedGoldConditionByChapter[chapter];
            }

            // FixedGoldConditionByChapter must be non-empty here, or preIdx becomes -1 and the
            // indexer throws.
            var preIdx = TownRelocation.FixedGoldConditionByChapter.Count - 1;
            var preValue = TownRelocation.FixedGoldConditionByChapter[preIdx];

            //step2
            for (var i = 0; i < chapter - preIdx; ++i)
            {
                // The ratio is truncated to hundredths and applied once per chapter past the
                // table, with integer division each time. With ratio 1.5 and preValue 12345, one
                // step gives 12345 * 150 / 100 = 18517.
                preValue = preValue * (int) (TownRelocation.GoldRatioOfPreviousChapter * 100) / 100;
            }

            //step3
            var ns = preValue.ToString().ToCharArray();
            for (var i = 2; i < ns.Length; ++i) //keep the first two digits, zero the rest
            {
                ns[i] = '0';
            }

            // Continuing the example, 18517 becomes 18000. Values under 100 are returned
            // unchanged.
            return BigInteger.Parse(new string(ns));
        }

        /// <summary>
        /// With PointPercentByChapter 10, TownRouteChangeableChapter 3 and chapter 5, the percent
        /// is 20 and the ratio is 1.2. Earlier chapters always get 1.0.
        /// </summary>
        public float GetTownRelocationPointRatio(int chapter)
        {
            if (chapter < TownRouteChangeableChapter)
            {
                return 1.0f;
            }
            else
            {
                var percent = TownRelocation.PointPercentByChapter * (chapter - TownRouteChangeableChapter);
                return 1.0f + percent / 100.0f;
            }
        }

        /// <summary>
        /// Returns int.MaxValue as an unreachable requirement for a grade outside 0 to MaxEvGrade -
        /// 1, for an unknown building grade, or for a grade past that building's list.
        /// </summary>
        public int GetEvNeedCountByEvGrade(int grade, TownBuildingGradeType buildingGradeType)
        {
            if (grade < 0 || grade >= MaxEvGrade)
                return int.MaxValue;

            // The first entry with a matching building grade decides the result; later duplicates
            // are never consulted.
            foreach (var data in BuildingEvNeedCountList)
            {
                if (data.BuildingGradeType == buildingGradeType)
                {
                    if (grade < data.EvNeedCountsByEvGrade.Count)
                    {
                        return data.EvNeedCountsByEvGrade[grade];
                    }
                    else
                    {
                        return int.MaxValue;
                    }
                }
            }

            return int.MaxValue;
        }
      
        /// <summary>
        /// Unlike GetEvNeedCountByEvGrade, grade MaxEvGrade itself is accepted. Out-of-range grades
        /// yield 0 instead of throwing.
        /// </summary>
        public int GetProceedsRefValueByEvGrade(int grade)
        {
            if (grade < 0 || grade > MaxEvGrade || grade >= ProceedsRefValueByEvGrade.Count)
                return 0;

            return ProceedsRefValueByEvGrade[grade];
        }
        
        /// <summary>
        /// Unknown grades fall back to the Legendary entry. If that key is missing too, the
        /// dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public int GetAdviserMaxLevelByGrade(TownPeopleGradeType type)
        {
            if (AdviserGradeToMaxLevel.ContainsKey(type))
            {
                return AdviserGradeToMaxLevel[type];
            }
            else
            {
                return AdviserGradeToMaxLevel[TownPeopleGradeType.Legendary];
            }
        }

        /// <summary>
        /// Counts of zero or less still give 1 point. Otherwise integer division floors, so with 10
        /// opens per point, 25 opens give 2. An AdviserGachaOpenCountPerPoint of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public int GetAdviserGachaPoint(int gachaOpenCount)
        {
            if (gachaOpenCount <= 0)
            {
                return 1;
            }

            return gachaOpenCount / AdviserGachaOpenCountPerPoint;
        }
    }
}
