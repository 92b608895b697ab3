/*
 * Computes production time, proceeds and upgrade cost for town buildings, adjusted by percentage
 * bonuses from buffs and from special sites. It subscribes to the user context's change event and
 * rebuilds two caches. The first maps a building DataId to its site proceeds percent. The second
 * holds the summed PlusValues for each building, and it reads the first cache. Each public getter
 * computes a base value from table data and level or evolution grade, looks up the cached
 * PlusValues, and applies the percent in a Final step. Both caches start empty, so getters return
 * base values until RefreshValues runs or a relevant change arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Domain
{
    public partial class TrackableUserContext
    {
        public class GameCalculator
        {
            private TrackableUserContext _userContext;
            /// <summary>
            /// Maps a play building's DataId to the extra proceeds percent granted by its site. It
            /// is filled only by RefreshPlusProceedsPercentValue and read by the
            /// ProceedsBonusBySite buff case.
            /// </summary>
            private Dictionary<int, int> _plusProceedsPercentValueList = new Dictionary<int, int>();

            /// <summary>
            /// Holds summed buff percents keyed by TownBuildingData Id. It is rebuilt wholesale by
            /// RefreshPlusValues, and a missing key reads as all zero.
            /// </summary>
            private Dictionary<int, PlusValues> _plusValueCache = new Dictionary<int, PlusValues>();

            private class PlusValues
            {
                public int ProceedsBonusPercent { get; set; }
                public int ProductTimeReducePercent { get; set; }
                public int UpgradeCostDiscountPercent { get; set; }
            }

            /// <summary>
            /// A null context is tolerated. No event is subscribed, the caches stay empty and cost
            /// getters short-circuit to zero.
            /// </summary>
            public GameCalculator(TrackableUserContext userContext)
            {
                _userContext = userContext;
                if (_userContext != null)
                {
                    _userContext.ContextChanged += UserContextChanged;
                }
            }

            public void RefreshValues()
            {
                // The order matters: plus values for ProceedsBonusBySite buffs add the site
                // percent, so the site cache must be current first.
                RefreshPlusProceedsPercentValue();
                RefreshPlusValues();
            }

            private void UserContextChanged(int version, TrackableUserContextTracker tracker, UserContextChangeReason reason, int tag)
            {
                // A change to chapter, sites or buildings can change which buildings get site
                // bonuses, so both caches are rebuilt in dependency order.
                if (tracker.UserTracker.ChangeMap.ContainsKey(TrackableUcUser.PropertyTable.Chapter) ||
                    tracker.PlaySitesTracker.HasChange ||
                    tracker.PlayBuildingsTracker.HasChange)
                {
                    RefreshPlusProceedsPercentValue();
                    RefreshPlusValues();
                }

                // Buff changes do not affect the site cache, which reads site buff ids rather than
                // the Buffs collection, so only plus values are rebuilt.
                if (tracker.BuffsTracker.HasChange)
                {
                    RefreshPlusValues();
                }
            }

            #region helper
            private TownData GetTownData()
            {
                if (_userContext == null)
                    return null;

                return TownData.Table.TryGet(_userContext.PlayTown.DataId);
            }

            private IEnumerable<UcBuff> GetBuffs()
            {
                if (_userContext == null)
                    return null;

                return _userContext.Buffs.Values;
            }

            #endregion

            #region plus proceeds percent

            private void RefreshPlusProceedsPercentValue()
            {
                // Without a town the cache is left as it was, not cleared.
                if (_userContext == null || _userContext.PlayTown.DataId == 0)
                    return;

                var townData = GetTownData();

                _plusProceedsPercentValueList.Clear();

                // Site bonuses apply only past TownRouteChangeableChapter and only when the town
                // defines a positive per-chapter percent. Otherwise the cache ends empty.
                if (_userContext.User.Chapter > GameConst.Data.TownRouteChangeableChapter && townData.SpecialSitePlusProceedsPercent > 0)
                {
                    // The same percent is granted to every qualifying building, so it is computed
                    // once outside the loop.
                    var plusPercent = GetSpecialSitePlusProceedsPercent();
                    foreach (var site in _userContext.PlaySites)
                    {
                        var siteIndex = site.Key;
                        var plusSite = site.Value;
                        if (plusSite.BuffId != 0)
                        {
                            UcPlayBuilding playBuilding;
                            if (_userContext.PlayBuildings.TryGetValue(siteIndex, out playBuilding))
                            {
                                var data = BuffData.Table.TryGet(plusSite.BuffId);
                                // A site's buff counts only if every condition of that buff
                                // matches the building standing at the same site index.
                                if (data.Conditions.All(condition => CheckBuffCondition(condition, playBuilding.Data)))
                                {
                                    SetPlusProceedsPercentValue(playBuilding.DataId, plusPercent);
                                }
                            }
                        }
                    }
                }
            }

            private void SetPlusProceedsPercentValue(int id, int percent)
            {
                // On a duplicate DataId the first value written is kept, and later ones are
                // ignored rather than added.
                if (_plusProceedsPercentValueList.ContainsKey(id))
                    return;

                _plusProceedsPercentValueList.Add(id, percent);
            }

            private int GetPlusProceedsPercentValue(int id)
            {
                int percent;
                if (_plusProceedsPercentValueList.TryGetValue(id, out percent))
                {
                    return percent;
                }
                return 0;
            }

            public int GetSpecialSitePlusProceedsPercent()
            {
                var townData = GetTownData();
                // The percent grows linearly with chapters beyond the changeable chapter. For
                // example, a town percent of 5, a changeable chapter of 3 and a user chapter of 7
                // give 5 * 4 = 20.
                var chapter = _userContext.User.Chapter - GameConst.Data.TownRouteChangeableChapter;
                return townData.SpecialSitePlusProceedsPercent * chapter;
            }
            #endregion

            #region plus values
            private PlusValues GetPlusValues(TownBuildingData buildingData)
            {
                PlusValues plusValues;
                if (_plusValueCache.TryGetValue(buildingData.Id, out plusValues))
                {
                    return plusValues;
                }
                // A building absent from the cache gets a fresh zeroed instance, so every Final
                // step returns its input unchanged.
                return new PlusValues();
            }

            private void RefreshPlusValues()
            {
                // Clearing happens before the null check, so a null context leaves an empty cache
                // and no bonuses.
                _plusValueCache.Clear();

                if (_userContext == null)
                    return;

                var buffs = GetBuffs();

                foreach (var playBuilding in _userContext.PlayBuildings.Values)
                {
                    var plusValues = new PlusValues();
                    var buildingData = TownBuildingData.Table.TryGet(playBuilding.DataId);
                    foreach (var buff in GetBuffs())
                    {
                        var data = buff.Data;

                        bool checkedBuffConditions;
                        if (data.Conditions != null)
                        {
                            // A buff with null Conditions imposes no table-level restriction.
                            // Otherwise every condition must match this building.
                            checkedBuffConditions = data.Conditions.All(condition => CheckBuffCondition(condition, buildingData));
                        }
                        else
                        {
                            checkedBuffConditions = true;
                        }

                        // Besides the table conditions, each buff instance carries its own
                        // Condition, which must also match.
                        var isChecked = CheckBuffCondition(buff.Condition, buildingData);
                        if (checkedBuffConditions && isChecked)
                        {
                            // Percents from all matching buffs of the same kind are summed. Buff
                            // types not listed here contribute nothing.
                            switch (data.Type)
                            {
                                case BuffType.ProceedsBonus:
                                    plusValues.ProceedsBonusPercent += data.GetValue(buff.Grade);
                                    break;
                                case BuffType.ProceedsBonusBySite:
                                    // Site-bound proceeds buffs add the building's site percent on
                                    // top of the graded value. Each such matching buff adds that
                                    // percent again.
                                    plusValues.ProceedsBonusPercent += data.GetValue(buff.Grade) + GetPlusProceedsPercentValue(playBuilding.DataId);
                                    break;
                                case BuffType.ProductTimeReduce:
                                    plusValues.ProductTimeReducePercent += data.GetValue(buff.Grade);
                                    Math.Min(plusValues.ProductTimeReducePercent, GameConst.BuffReduceMinValue);
                                    break;
                                case BuffType.UpgradeCostDiscount:
                                    plusValues.UpgradeCostDiscountPercent += data.GetValue(buff.Grade);
                                    Math.Min(plusValues.UpgradeCostDiscountPercent, GameConst.BuffReduceMinValue);
                                    break;
                            }
                        }
                    }

                    // Entries are keyed by table Id. Dictionary.Add throws if two play buildings
                    // share a DataId.
                    _plusValueCache.Add(buildingData.Id, plusValues);
                }
            }

            private bool CheckBuffCondition(BuffCondition condition, TownBuildingData buildingData)
            {
                // A condition fails only on a mismatch. Unlisted condition types always pass.
                switch (condition.Type)
                {
                    case BuffConditionType.Town:
                        if (condition.DataIdValue != GetTownData().Id)
                        {
                            return false;
                        }
                        break;
                    case BuffConditionType.Building:
                        if (condition.DataIdValue != buildingData.Id)
                        {
                            return false;
                        }
                        break;
                    case BuffConditionType.BuildingGroupType:
                        // A group type of None acts as a wildcard that matches any building group.
                        if (condition.BuildingGroupType != TownBuildingGroupType.None && condition.BuildingGroupType != buildingData.GroupType)
                        {
                            return false;
                        }
                        break;
                }

                return true;
            }
            #endregion

            #region product time
            /// <summary>
            /// Base time is scaled by the cached reduction percent. For example, a base of 60 with
            /// a 30 percent reduction, if BuffReduceMinValue allows 30, gives 60 * 70 / 100 = 42.
            /// </summary>
            public float GetTownBuildingProductTime(TownBuildingData data, int evGrade)
            {
                var prevTime = CalcTownBuildingProductTimeBase(data, evGrade);
                var plusValues = GetPlusValues(data);
                return CalcTownBuildingProductTimeFinal(data, prevTime, plusValues.ProductTimeReducePercent);
            }

            public float GetTownBuildingProductTimePlus(TownBuildingData data, int evGrade)
            {
                var prevTime = CalcTownBuildingProductTimeBase(data, evGrade);
                var plusValues = GetPlusValues(data);
                // Returns the change from base time, which is zero or negative when a reduction
                // applies.
                return CalcTownBuildingProductTimeFinal(data, prevTime, plusValues.ProductTimeReducePercent) - prevTime;
            }

            public float GetTownBuildingProductTimeCustom(TownBuildingData data, int evGrade, int customPlusValue)
            {
                var prevTime = CalcTownBuildingProductTimeBase(data, evGrade);
                // A caller-supplied percent is added to the cached one, letting a caller evaluate
                // an extra reduction without touching the cache.
                var productTimePercent = GetPlusValues(data).ProductTimeReducePercent + customPlusValue;
                return CalcTownBuildingProductTimeFinal(data, prevTime, productTimePercent);
            }

            private float CalcTownBuildingProductTimeBase(TownBuildingData data, int evGrade)
            {
                // 서버는 클라이언트보다 연산이 신뢰할만 할 것으로 생각하여 그냥 서버는 float 기반으로 연산.
                return data.ProductTime * MathfZ.Pow(GameConst.Data.ProductTimeRefValueByEvGrade / 100.0f, evGrade);
            }

            private float CalcTownBuildingProductTimeFinal(TownBuildingData data, float prevTime, int timeReducePercent)
            {
                // Zero or negative percents leave time unchanged. Positive ones are capped at
                // BuffReduceMinValue before being applied.
                if (timeReducePercent > 0)
                {
                    var clampedPercent = Math.Min(timeReducePercent, GameConst.BuffReduceMinValue);
                    return prevTime * (100 - clampedPercent) / 100.0f;
                }
                return prevTime;
            }
            #endregion

            #region proceeds
            public BigInteger GetTownBuildingProceeds(TownBuildingData data, int level, int evGrade)
            {
                var prevProceeds = CalcTownBuildingProceeds(data, level, evGrade);
                var plusValues = GetPlusValues(data);
                return CalcTownBuildingProceedsFinal(data, prevProceeds, plusValues.ProceedsBonusPercent);
            }

            public BigInteger GetTownBuildingProceedsPlus(TownBuildingData data, int level, int evGrade)
            {
                var prevProceeds = CalcTownBuildingProceeds(data, level, evGrade);
                var plusValues = GetPlusValues(data);
                // Returns only the bonus part, which is zero when no positive bonus applies.
                return CalcTownBuildingProceedsFinal(data, prevProceeds, plusValues.ProceedsBonusPercent) - prevProceeds;
            }

            public BigInteger GetTownBuildingProceedsCustom(TownBuildingData data, int level, int evGrade, int customPlusValue)
            {
                var prevProceeds = CalcTownBuildingProceeds(data, level, evGrade);
                var proceedsBonusPercent = GetPlusValues(data).ProceedsBonusPercent + customPlusValue;
                return CalcTownBuildingProceedsFinal(data, prevProceeds, proceedsBonusPercent);
            }

            private BigInteger CalcTownBuildingBaseProceeds(TownBuildingData data, int level, int evGrade)
            {
                return TownBuildingData.Table.StatCache.GetBaseProceeds(data, level, evGrade);
            }

            private BigInteger CalcTownBuildingProceeds(TownBuildingData data, int level, int evGrade)
            {
                return TownBuildingData.Table.StatCache.GetProceeds(data, level, evGrade);
            }

            private BigInteger CalcTownBuildingProceedsFinal(TownBuildingData data, BigInteger prevProceeds, int proceedsBonusPercent)
            {
                // 선택 효과
                if (proceedsBonusPercent > 0)
                {
                    // Multiplication happens before the BigInteger division, so only the final
                    // result truncates. For example, 999 with 15 percent gives 114885 / 100 =
                    // 1148.
                    return prevProceeds * (100 + proceedsBonusPercent) / 100;
                }
                return prevProceeds;
            }
            #endregion
            /// <summary>
            /// Returns the total cost and the number of levels affordable when buying levels from
            /// currentLevel + 1 towards targetLevel, stopping at the first level that would exceed
            /// avaliableCost.
            /// </summary>
            public Tuple<BigInteger, int> GetTownBuildingUpgradeCostToLevel(TownBuildingData data, int currentLevel, int targetLevel, BigInteger avaliableCost)
            {
                if (_userContext == null)
                    return Tuple.Create(BigInteger.Zero, 0);

                // During the early tutorial in chapter 0, this specific building upgrades for free
                // up to level 25, and every requested level is granted.
                if (_userContext.User.TutorialStep <= TutorialStep.Arrow0 && _userContext.User.Chapter == 0 && data.Id == 130101001 && targetLevel <= 25)
                    return Tuple.Create(BigInteger.Zero, targetLevel - currentLevel);

                // The discount is looked up once and applied to each level separately, so rounding
                // happens per level.
                var plusValues = GetPlusValues(data);

                BigInteger cost = 0;
                for (int i = currentLevel + 1; i <= targetLevel; i++)
                {
                    var prevCost = CalcTownBuildingUpgradeCostBase(data, i);
                    var finalCost = CalcTownBuildingUpgradeCostFinal(data, prevCost, plusValues.UpgradeCostDiscountPercent);
                    // Worked case: current level 3, target 6, level costs 100, 150 and 200, and
                    // 300 available. Levels 4 and 5 fit for a running total of 250. Level 6 would
                    // need 450, so the result is (250, 2).
                    if (avaliableCost >= finalCost + cost)
                    {
                        cost += finalCost;
                    }
                    else
                    {
                        return Tuple.Create(cost, i - 1 - currentLevel);
                    }
                }
                // This is reached only when every level fit, or when targetLevel ≤ currentLevel,
                // which yields (0, a non-positive count).
                return Tuple.Create(cost, targetLevel - currentLevel);
            }

            public BigInteger GetTownBuildingUpgradeCost(TownBuildingData data, int level)
            {
                if (_userContext == null)
                    return BigInteger.Zero;

                // This path uses level < 25, while the range method uses targetLevel <= 25, so
                // level 25 itself is charged here.
                if (_userContext != null && _userContext.User.TutorialStep <= TutorialStep.Arrow0 && _userContext.User.Chapter == 0 && data.Id == 130101001 && level < 25)
                    return BigInteger.Zero;

                var prevCost = CalcTownBuildingUpgradeCostBase(data, level);
                var plusValues = GetPlusValues(data);
                return CalcTownBuildingUpgradeCostFinal(data, prevCost, plusValues.UpgradeCostDiscountPercent);
            }

            public BigInteger GetTownBuildingUpgradeCostPlus(TownBuildingData data, int level)
            {
                var prevCost = CalcTownBuildingUpgradeCostBase(data, level);
                var plusValues = GetPlusValues(data);
                // Returns the change from base cost, which is zero or negative when a discount
                // applies.
                return CalcTownBuildingUpgradeCostFinal(data, prevCost, plusValues.UpgradeCostDiscountPercent) - prevCost;
            }

            private BigInteger CalcTownBuildingUpgradeCostBase(TownBuildingData data, int level)
            {
                // Levels start at 1. Reaching level 1 costs nothing, and level 2 costs exactly the
                // table's UpgradeCost.
                if (level < 1)
                    throw new ArgumentOutOfRangeException();

                if (level == 1)
                    return 0;

                if (level == 2)
                    return data.UpgradeCost;

                var refLevelValue = data.UpgradeCostRefValueByLevel / 100d;
                // From level 3 on, the cost grows geometrically. For example, an UpgradeCost of
                // 1000 and a reference value of 150 at level 4 give 1000 * 1.5^2 = 2250 before
                // CutHighDigit with 4.
                var refPowLevelValue = Math.Pow(refLevelValue, level - 2);
                // Converting the double to BigInteger drops any fractional part.
                return MathZ.CutHighDigit(new BigInteger((double)data.UpgradeCost * refPowLevelValue), 4);
            }

            private BigInteger CalcTownBuildingUpgradeCostFinal(TownBuildingData data, BigInteger prevCost, int costDiscountPercent)
            {
                // 선택 효과
                if (costDiscountPercent > 0)
                {
                    // The discount is capped at BuffReduceMinValue, like the time reduction. For
                    // example, 2250 with a 10 percent discount gives 2250 * 90 / 100 = 2025.
                    var clampedPercent = Math.Min(costDiscountPercent, GameConst.BuffReduceMinValue);
                    return prevCost * (100 - clampedPercent) / 100;
                }
                return prevCost;
            }
        }

    }
}
