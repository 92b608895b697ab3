/*
 * Holds one player's whole game state as trackable children (user record, current town, sites,
 * buildings, stats, buffs, quests, achievements, shop and mini-game data) and implements the game
 * actions that change it. Each action runs inside a TrackerLock: the outermost lock needs a real
 * reason, nested locks fold their changes into a group tracker, and closing the outermost lock
 * raises ContextChanged once with a bumped version. ThrowResultException rolls both trackers back
 * before throwing, which undoes the whole action. Currency, building and adviser changes feed
 * UpdateQuestValue and UpdateAchievement, and buffs that affect production first bank pending
 * output through KeepAllPlayBuildings.
 */
using TrackableData;
using Domain;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;

namespace Domain
{
    [ProtoContract]
    public partial class TrackableUserContext : IUserContext, ITrackableContainer<IUserContext>
    {
        /// <summary>
        /// Created once in the constructor with a back reference to this context and exposed
        /// through Calculator; every production time, proceeds and upgrade cost figure used in this
        /// class comes from it.
        /// </summary>
        private TrackableUserContext.GameCalculator _calculator;
        /// <summary>
        /// Injected through SetTownSiteDataIdProvider and dereferenced without a null check by
        /// InitializeTown and by the Totem branch of UpdateAlreadyCompleteQuest. It therefore has
        /// to be set before Initialize, before any relocation, and before accepting a quest that
        /// carries a Totem mission.
        /// </summary>
        private ITownSiteDataIdProvider _townSiteDataIdProvider;
        /// <summary>
        /// Non-null only while an outermost TrackerLock is open. Nested locks move the changes
        /// recorded so far into it, ThrowResultException rolls it back, and the outermost Dispose
        /// hands it to NotifyContextChanged and then clears it.
        /// </summary>
        private TrackableUserContextTracker _groupTracker;

        public TrackableUserContext()
        {
            // The calculator keeps this instance, so Clone, which builds its copy through this
            // constructor, gets its own calculator rather than sharing one.
            _calculator = new TrackableUserContext.GameCalculator(this);
        }

        /// <summary>
        /// Must run before Initialize or RelocateTown, because both load the site layout through
        /// this provider.
        /// </summary>
        public void SetTownSiteDataIdProvider(ITownSiteDataIdProvider townSiteDataIdProvider)
        {
            _townSiteDataIdProvider = townSiteDataIdProvider;
        }

        #region Implementation
        /// <summary>
        /// Applies an int value to every achievement of the given type that the player's chapter
        /// has unlocked. It opens a lock with reason None, which TrackerLock accepts only while an
        /// outer lock is open, so it must be called from inside another action. Completed entries
        /// stay as they are, existing ones are replaced by GetUpdated, and missing ones are created
        /// with the value in Create's third argument.
        /// </summary>
        private void UpdateAchievement(AchievementType type, int value, ValueOpType opType)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var dataList = AchievementData.Table.GetAchievementDataList(type);
                // A type with no achievement rows is a silent no-op.
                if (dataList == null)
                    return;

                foreach (var data in dataList)
                {
                    // Rows whose AvailableChapter is above the current chapter are neither created
                    // nor updated, so no progress is kept for them before they unlock.
                    if (User.Chapter >= data.AvailableChapter)
                    {
                        UcAchievement achievement;
                        if (Achievements.TryGetValue(data.Id, out achievement))
                        {
                            // 업적 달성을 했다면 변경 무시.
                            if (achievement.State == AchievementState.Completed)
                                continue;

                            // The returned object is stored through the indexer rather than by
                            // changing the old one, which is what lets the trackable dictionary
                            // record a modification.
                            Achievements[data.Id] = achievement.GetUpdated(data, value, opType);
                        }
                        else
                        {
                            // A first update creates the entry, with the int value in the third
                            // argument and 0 in the second.
                            achievement = UcAchievement.Create(data, 0, value);
                            Achievements.Add(data.Id, achievement);
                        }

                        var state = achievement.State;
                    }
                }
            }
        }

        /// <summary>
        /// BigInteger overload used for gold balances; IncGold passes the whole User.Gold with
        /// GreaterThan. It follows the same rules as the int version, including the need for an
        /// outer lock, but a new entry receives the value in Create's second argument and 0 in the
        /// third.
        /// </summary>
        public void UpdateAchievement(AchievementType type, BigInteger value, ValueOpType opType)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var dataList = AchievementData.Table.GetAchievementDataList(type);
                if (dataList == null)
                    return;

                foreach (var data in dataList)
                {
                    if (User.Chapter >= data.AvailableChapter)
                    {
                        UcAchievement achievement;
                        if (Achievements.TryGetValue(data.Id, out achievement))
                        {
                            // 업적 달성을 했다면 변경 무시.
                            if (achievement.State == AchievementState.Completed)
                                continue;

                            Achievements[data.Id] = achievement.GetUpdated(data, value, opType);
                        }
                        else
                        {
                            achievement = UcAchievement.Create(data, value, 0);
                            Achievements.Add(data.Id, achievement);
                        }

                        var state = achievement.State;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the people data id seated in the slot, or 0 for an empty or unknown slot.
        /// </summary>
        public int GetAdviser(int slotIndex)
        {
            UcAssignedAdviser assignedAdviser;
            if (AssignedAdvisers.TryGetValue(slotIndex, out assignedAdviser))
            {
                return assignedAdviser.PeopleDataId;
            }
            return 0;
        }

        /// <summary>
        /// Linear scan over the seated advisers. AddAdviserStat relies on it to decide whether
        /// buffs must follow a level or grade change.
        /// </summary>
        public bool IsAssignedAdviser(int peopleDataId)
        {
            return AssignedAdvisers.Values.Any(v => v.PeopleDataId == peopleDataId);
        }

        /// <summary>
        /// True when the number of occupied slots equals GameConst.AssignAdviserCount.
        /// AssignAdviser only writes keys from 0 up to that count minus one, so a true result means
        /// every slot is filled.
        /// </summary>
        public bool IsAllAssignedAdviser()
        {
            return AssignedAdvisers.Count == GameConst.AssignAdviserCount;
        }

        /// <summary>
        /// Seats an adviser in a slot and attaches the buffs of its current grade. A negative
        /// slotIndex asks for the lowest free slot. The previous occupant of the slot is retired
        /// first. The people data id is the lock's tag, so listeners of ContextChanged receive it.
        /// </summary>
        public void AssignAdviser(int slotIndex, int peopleDataId)
        {
            using (new TrackerLock(this, UserContextChangeReason.AssignAdviser, peopleDataId))
            {
                // Stays true when the caller names a slot and becomes false only when a free slot
                // is chosen below. While it is true, the ReassignAdviser mission is advanced.
                var firstAssign = true;

                // 배치할 슬롯을 찾아준다.
                if (slotIndex < 0)
                {
                    // Scans the slots in ascending order. If every slot is taken, slotIndex stays
                    // negative and the range check below rejects the request.
                    for (var i = 0; i < GameConst.AssignAdviserCount; ++i)
                    {
                        if (!AssignedAdvisers.ContainsKey(i))
                        {
                            slotIndex = i;
                            firstAssign = false;
                            break;
                        }
                    }
                }

                // Explicit indices outside the slot range are rejected here too;
                // ThrowResultException rolls back anything this action has already recorded.
                if (slotIndex < 0 || slotIndex >= GameConst.AssignAdviserCount)
                    ThrowResultException(ResultCode.InvalidRequest);

                // 이미 해당 슬롯에 다른 어드바이어가 배치되어 있으면 내보내준다.
                if (AssignedAdvisers.ContainsKey(slotIndex))
                    RetireAdviser(slotIndex);

                // Any previous occupant has already been retired above, so its buffs are detached
                // before the new ones are attached. Only people whose role is Adviser carry buffs;
                // other people are seated without any.
                var data = TownPeopleData.Table.TryGet(peopleDataId);
                if (data.Role == TownPeopleRole.Adviser)
                {
                    // Buffs come from the adviser's current grade and are keyed by
                    // GetDependentIdForAdviser, with the adviser level as the buff grade. For
                    // example, adviser 1203 gets dependent ids 12030, 12031 and so on.
                    var stat = GetAdviserStat(peopleDataId);
                    var effects = data.GetBuffsByGradeType(stat.GradeType);
                    for (var i = 0; i < effects.Count; i++)
                    {
                        var dataId = effects[i];
                        var dependentId = GetDependentIdForAdviser(i, peopleDataId);
                        // AttachBuff returns false when the buff data id is 0 or the dependent id
                        // is already in Buffs, for instance when the same adviser already sits in
                        // another slot. Either case aborts the whole action.
                        if (!AttachBuff(dataId, dependentId, stat.Level))
                            ThrowResultException(ResultCode.InternalError);
                    }
                }

                // Written through the indexer, so both a new slot and a replaced slot are recorded
                // as a change.
                AssignedAdvisers[slotIndex] = new UcAssignedAdviser
                {
                    PeopleDataId = peopleDataId
                };

                if (firstAssign)
                    UpdateQuestValue(MissionType.ReassignAdviser, 1, ValueOpType.Add);

                // The AssignAdviser mission tracks the number of occupied slots, so it is set
                // rather than added.
                UpdateQuestValue(MissionType.AssignAdviser, AssignedAdvisers.Count, ValueOpType.Set);
            }
        }

        /// <summary>
        /// Removes the adviser in a slot and detaches the buffs it attached. The range check runs
        /// before any lock, so a bad index throws straight away, and an empty slot is a no-op. When
        /// AssignAdviser calls this, the lock here is nested, so its RetireAdviser reason is not
        /// what listeners see.
        /// </summary>
        public void RetireAdviser(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= GameConst.AssignAdviserCount)
                ThrowResultException(ResultCode.InvalidRequest);

            if (!AssignedAdvisers.ContainsKey(slotIndex))
                return;

            var peopleDataId = AssignedAdvisers[slotIndex].PeopleDataId;
            using (new TrackerLock(this, UserContextChangeReason.RetireAdviser, peopleDataId))
            {
                var data = TownPeopleData.Table.TryGet(peopleDataId);
                if (data.Role == TownPeopleRole.Adviser)
                {
                    var stat = GetAdviserStat(peopleDataId);
                    var effects = data.GetBuffsByGradeType(stat.GradeType);
                    // Walks the same grade buff list that AssignAdviser used, so the dependent ids
                    // match. AddAdviserStat swaps the buffs on a grade-up, which keeps this
                    // pairing valid.
                    for (var i = 0; i < effects.Count; ++i)
                    {
                        var dependentId = GetDependentIdForAdviser(i, peopleDataId);
                        // A missing buff means the state is out of step, and the whole action is
                        // rolled back with InternalError.
                        if (!DetachBuff(dependentId))
                            ThrowResultException(ResultCode.InternalError);
                    }
                }

                AssignedAdvisers.Remove(slotIndex);

                // Set to the occupied count after removal; three seated advisers minus one gives
                // 2.
                UpdateQuestValue(MissionType.AssignAdviser, AssignedAdvisers.Count, ValueOpType.Set);
            }
        }

        /// <summary>
        /// Draws a random adviser for points and levels it up by one. It returns the picked people
        /// data id, whether the adviser was newly acquired, and whether its grade rose. The cost is
        /// looked up by User.AdviserGachaOpenCount. A cost of 0 makes the draw free; otherwise a
        /// shortfall fails with NotEnoughPoint.
        /// </summary>
        public Tuple<int, bool, bool> BuyAdviserGacha()
        {
            using (new TrackerLock(this, UserContextChangeReason.BuyAdviserGacha))
            {
                var cost = GameConst.Data.GetAdviserGachaPoint(User.AdviserGachaOpenCount);
                if (cost > 0 && !DecPoint(cost))
                    ThrowResultException(ResultCode.NotEnoughPoint);

                // The candidates are all adviser rows unlocked by the current chapter; having none
                // at all fails with NoBlueprintToBuy.
                var availableDataList = TownPeopleData.Table.AdviserDataList.Where(d => d.AvailableChapter <= User.Chapter).ToList();
                if (availableDataList.Count == 0)
                    ThrowResultException(ResultCode.NoBlueprintToBuy);

                // 슬롯에 배치된 어드바이저가 3명 이하일 때는 중복 방지.
                if (AdviserStats.Keys.Count < GameConst.AssignAdviserCount)
                    availableDataList.RemoveAll(d => AdviserStats.ContainsKey(d.Id));

                // While the player owns fewer advisers than there are slots, advisers already
                // owned were removed from the candidates. This check therefore fails only when
                // every unlocked adviser is owned and that number is still below the slot count.
                if (availableDataList.Count == 0)
                    ThrowResultException(ResultCode.InternalError);

                var rand = new XorRand();
                // One candidate index is drawn with a fresh XorRand over the list's count.
                var pickedData = availableDataList[rand.Range(0, availableDataList.Count)];

                bool isNew = true;
                bool isGradeUp = false;
                // The initial values are overwritten, because AddAdviserStat sets both out
                // parameters.
                AddAdviserStat(pickedData.Id, 1, out isNew, out isGradeUp);

                var peopleData = TownPeopleData.Table.TryGet(pickedData.Id);

                // Read after AddAdviserStat, so it holds the stored and possibly upgraded grade.
                var adviserStat = GetAdviserStat(pickedData.Id);

                // 달성도 설정에 관한 부분을 도메인 레벨의 API에서 처리하면 보다 깔끔하게 처리 가능할 것 같다.
                if (isNew)
                {
                    // For a new adviser, the owned advisers are grouped by the group type each one
                    // returns for the picked adviser's grade. The number of groups feeds the
                    // AdviserByGroupType achievement, which only rises.
                    var typeGroups = AdviserStats.Keys.GroupBy(id => TownPeopleData.Table.TryGet(id).GetGroupTypeByAdviser(adviserStat.GradeType));
                    UpdateAchievement(AchievementType.AdviserByGroupType, typeGroups.Count(), ValueOpType.GreaterThan);
                }
                else
                {
                    // For a repeat draw, the highest grade held by any adviser, as an int, feeds
                    // AdviserHighestEvLevel; grades 1, 3 and 2 give 3.
                    var highestGrade = 0;
                    Algorithm.ForEachItem(AdviserStats.Values, s =>
                    {
                        if (highestGrade < (int)s.GradeType)
                            highestGrade = (int)s.GradeType;
                    });

                    UpdateAchievement(AchievementType.AdviserHighestEvLevel, highestGrade, ValueOpType.GreaterThan);
                }

                UpdateQuestValue(MissionType.UseAdviserGacha, 1, ValueOpType.Add);

                // The tuple order is data id, isNew, isGradeUp.
                return Tuple.Create(pickedData.Id, isNew, isGradeUp);
            }
        }

        /// <summary>
        /// Null when the adviser has never been acquired.
        /// </summary>
        public UcAdviserStat GetAdviserStat(int peopleDataId)
        {
            UcAdviserStat adviserStat;
            if (AdviserStats.TryGetValue(peopleDataId, out adviserStat))
            {
                return adviserStat;
            }
            return null;
        }

        /// <summary>
        /// Grows an adviser by levelUpCount levels and creates its stat when absent; a non-positive
        /// count is rejected. At most one grade-up happens per call: when the level passes the
        /// current grade's maximum, that maximum is subtracted and the grade rises by one, and the
        /// remainder is not compared with the next grade's maximum. A Legendary adviser that
        /// overflows its maximum is clamped to it instead.
        /// </summary>
        private void AddAdviserStat(int peopleDataId, int levelUpCount, out bool isNew, out bool isGradeUp)
        {
            if (levelUpCount <= 0)
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                isNew = false;
                isGradeUp = false;

                UcAdviserStat currentStat;
                // An existing Legendary adviser already at its maximum level is left untouched,
                // and both out flags stay false.
                if (AdviserStats.TryGetValue(peopleDataId, out currentStat))
                {
                    // legendary에서 만렙이면 변경 안함.
                    if (currentStat.GradeType == TownPeopleGradeType.Legendary &&
                        currentStat.Level >= GameConst.Data.GetAdviserMaxLevelByGrade(TownPeopleGradeType.Legendary))
                        return;
                }
                else
                {
                    isNew = true;
                }

                // Works on a clone, or on a default stat for a new adviser, so the stored value is
                // replaced as a whole and the dictionary records the change.
                var newStat = currentStat != null ? currentStat.Clone() : new UcAdviserStat();

                newStat.Level += levelUpCount;

                // 등급업 체크.
                var nextGradeMaxLevel = GameConst.Data.GetAdviserMaxLevelByGrade(newStat.GradeType);
                // Example with a grade maximum of 10: level 8 plus 5 gives 13, so the stat becomes
                // level 3 of the next grade and isGradeUp is true. A Legendary adviser at 8 plus 5
                // stays Legendary at 10.
                if (newStat.Level > nextGradeMaxLevel)
                {
                    if (newStat.GradeType != TownPeopleGradeType.Legendary)
                    {
                        newStat.Level = newStat.Level - nextGradeMaxLevel;
                        newStat.GradeType = newStat.GradeType + 1;
                        isGradeUp = true;
                    }
                    else
                    {
                        newStat.Level = nextGradeMaxLevel;
                    }
                }

                // 사용중인 어드바이저는 버프값을 업데이트해준다.
                var data = TownPeopleData.Table.TryGet(peopleDataId);

                // Only seated advisers have live buffs. On a grade-up the previous grade's buff
                // set is detached and the new grade's set is attached, since the two sets can
                // differ in ids and length. Otherwise the same buffs simply get the new level as
                // their grade.
                if (IsAssignedAdviser(peopleDataId))
                {
                    if (isGradeUp)
                    {
                        // 기존꺼 remove, 새걸로 set
                        var prevEffects = data.GetBuffsByGradeType(newStat.GradeType - 1);
                        // Detached by index using the previous grade's list length, which matches
                        // the ids attached while that grade was current.
                        for (var i = 0; i < prevEffects.Count; ++i)
                        {
                            var dependentId = GetDependentIdForAdviser(i, peopleDataId);
                            if (!DetachBuff(dependentId))
                                ThrowResultException(ResultCode.InternalError);
                        }

                        var nextEffects = data.GetBuffsByGradeType(newStat.GradeType);
                        for (var i = 0; i < nextEffects.Count; i++)
                        {
                            var dataId = nextEffects[i];
                            var dependentId = GetDependentIdForAdviser(i, peopleDataId);
                            if (!AttachBuff(dataId, dependentId, newStat.Level))
                                ThrowResultException(ResultCode.InternalError);
                        }
                    }
                    else
                    {
                        var effects = data.GetBuffsByGradeType(newStat.GradeType);
                        for (var i = 0; i < effects.Count; i++)
                        {
                            var dependentId = GetDependentIdForAdviser(i, peopleDataId);
                            // UpdateBuffGrade ignores missing buffs and levels beyond the buff's
                            // value table, so a level past the table keeps the old buff grade.
                            UpdateBuffGrade(dependentId, newStat.Level);
                        }
                    }
                }

                // Stored through the indexer, which records either an add or a replace.
                AdviserStats[peopleDataId] = newStat;

                // HighestAdviserEv missions only rise, so a lower grade from another adviser never
                // reduces them.
                UpdateQuestValue(MissionType.HighestAdviserEv, (int)newStat.GradeType, ValueOpType.GreaterThan);
            }
        }

        /// <summary>
        /// Removes every non-persistent buff whose end time has passed. The expiry query is checked
        /// before the lock opens, so a call with nothing to expire opens no top-level lock and
        /// raises no ContextChanged.
        /// </summary>
        public void CheckTimeBuff()
        {
            var now = DateTime.UtcNow;
            // Lazy query over Buffs; it is evaluated again inside the lock.
            var expiredBuffs = Buffs.Where(p => !p.Value.Data.IsPersistent && p.Value.EndTime < now);
            if (!expiredBuffs.Any())
                return;

            using (new TrackerLock(this, UserContextChangeReason.CheckTimeBuff))
            {
                // Materialized into a list because DetachBuff removes entries from Buffs, which
                // must not happen while the dictionary is being enumerated.
                var expiredList = expiredBuffs.Select(p => Tuple.Create(p.Value.EndTime, p.Key)).ToList();
                // Sorted earliest end first, so when DetachBuff banks building output up to each
                // buff's end time, the banking runs in chronological order.
                expiredList.Sort((Tuple<DateTime, long> a, Tuple<DateTime, long> b) => { return a.Item1.CompareTo(b.Item1); });
                foreach (var expiredTuple in expiredList)
                {
                    DetachBuff(expiredTuple.Item2);
                }
            }
        }

        /// <summary>
        /// Starts a totem buff with grade 0, keyed by the totem data id itself. AttachBuff's result
        /// is ignored, so a totem whose buff is still active changes nothing but still advances the
        /// Totem mission.
        /// </summary>
        public void AddTotemTimeBuff(int totemDataId)
        {
            using (new TrackerLock(this, UserContextChangeReason.AddTotemTimeBuff))
            {
                var data = TownTotemData.Table.TryGet(totemDataId);
                AttachBuff(data.BuffDataId, totemDataId, 0);
                UpdateQuestValue(MissionType.Totem, 1, ValueOpType.Add);
            }
        }

        /// <summary>
        /// Removes every buff whose key is a valid totem data id, as AddTotemTimeBuff keys them;
        /// the keys are cast from long to int for the lookup. As in CheckTimeBuff, the query is
        /// tested first, so the lock opens only when there is work.
        /// </summary>
        private void DetachTotemTimeBuff()
        {
            var totemBuffs = Buffs.Keys.Where(id => TownTotemData.IsValid((int)id));
            if (!totemBuffs.Any())
                return;

            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                // Copied into a list before detaching because DetachBuff changes the dictionary
                // that the query reads.
                var totemBuffArray = totemBuffs.ToList();
                foreach (var id in totemBuffArray)
                {
                    DetachBuff(id);
                }
            }
        }

        #region buff
        /// <summary>
        /// Adds a buff under dependentId, which identifies the buff's source: an adviser id from
        /// GetDependentIdForAdviser, a totem data id, a site data id, or 0 for shop buffs. It
        /// returns false without changing anything when dataId is 0 or the key is taken, so one
        /// source holds at most one buff. Buffs that change cost, site proceeds or production time
        /// first bank every building's pending output up to now.
        /// </summary>
        private bool AttachBuff(int dataId, long dependentId, int level, BuffConditionType conditionType = BuffConditionType.None, string conditionValue = "")
        {
            if (dataId == 0 || Buffs.ContainsKey(dependentId))
                return false;

            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var buffData = BuffData.Table.TryGet(dataId);
                if (buffData.Type == BuffType.UpgradeCostDiscount ||
                    buffData.Type == BuffType.ProceedsBonusBySite ||
                    buffData.Type == BuffType.ProductTimeReduce)
                {
                    // Banking resets each building's work start to now minus its partial cycle, so
                    // output before this moment is settled before the buff is added.
                    KeepAllPlayBuildings(System.DateTime.UtcNow);
                }

                // The level becomes the buff grade, and StartTime is the current UTC time.
                var buff = new UcBuff
                {
                    DataId = dataId,
                    Grade = level,
                    StartTime = System.DateTime.UtcNow,
                    ConditionType = conditionType,
                    ConditionValue = conditionValue,
                };

                Buffs.Add(dependentId, buff);
                return true;
            }
        }

        /// <summary>
        /// Removes the buff under dependentId and returns false if there is none. Before removal,
        /// the output the buff affected is banked. A timed discount or proceeds bonus is banked up
        /// to its own EndTime, so a buff that CheckTimeBuff finds late does not count the time
        /// after it ran out. Persistent buffs and production time reductions are banked up to now.
        /// </summary>
        private bool DetachBuff(long dependentId)
        {
            if (!Buffs.ContainsKey(dependentId))
                return false;

            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var buff = Buffs[dependentId];
                var data = buff.Data;
                if (data.Type == BuffType.UpgradeCostDiscount ||
                    data.Type == BuffType.ProceedsBonusBySite)
                {
                    if (data.IsPersistent)
                        KeepAllPlayBuildings(System.DateTime.UtcNow);
                    else
                        KeepAllPlayBuildings(buff.EndTime);
                }
                else if (data.Type == BuffType.ProductTimeReduce)
                {
                    KeepAllPlayBuildings(System.DateTime.UtcNow);
                }

                Buffs.Remove(dependentId);
                return true;
            }
        }

        /// <summary>
        /// Changes a buff's grade by storing a clone. Missing buffs, an unchanged grade and a grade
        /// that is not a valid index into the buff's Values are ignored; with five values, grades 0
        /// to 4 are accepted and 5 is skipped.
        /// </summary>
        private void UpdateBuffGrade(long dependentId, int grade)
        {
            if (!Buffs.ContainsKey(dependentId))
                return;

            var prevBuff = Buffs[dependentId];
            if (prevBuff.Grade == grade)
                return;

            var data = prevBuff.Data;
            if (data.Values.Count <= grade)
                return;

            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (data.Type == BuffType.UpgradeCostDiscount ||
                    data.Type == BuffType.ProceedsBonusBySite ||
                    data.Type == BuffType.ProductTimeReduce)
                {
                    // Production is banked at the old grade before the new grade takes effect.
                    KeepAllPlayBuildings(System.DateTime.UtcNow);
                }

                // Cloned and written back, so the dictionary records a replacement.
                var newBuff = prevBuff.Clone();
                newBuff.Grade = grade;
                Buffs[dependentId] = newBuff;
            }
        }

        /// <summary>
        /// Derives a Buffs key from the adviser and the buff index; adviser 1203 with index 2 gives
        /// 12032. The product is computed in int before widening, and keys stay distinct only while
        /// a grade lists at most ten buffs.
        /// </summary>
        private long GetDependentIdForAdviser(int buffIndex, int peopleDataId)
        {
            return (peopleDataId * 10 + buffIndex);
        }
        #endregion

        #region group
        /// <summary>
        /// Null when the building has never been acquired.
        /// </summary>
        public UcBuildingStat GetBuildingStat(int buildingDataId)
        {
            UcBuildingStat buildingStat;
            if (BuildingStats.TryGetValue(buildingDataId, out buildingStat))
            {
                return buildingStat;
            }
            return null;
        }

        private UcBuildingStat AddBuildingStat(int buildingDataId, int pieceCount)
        {
            UcBuildingStat oldBuildingStat;
            return AddBuildingStat(buildingDataId, pieceCount, out oldBuildingStat);
        }

        private UcBuildingStat AddBuildingStat(TownBuildingData data, int pieceCount)
        {
            UcBuildingStat oldBuildingStat;
            return AddBuildingStat(data, pieceCount, out oldBuildingStat);
        }

        private UcBuildingStat AddBuildingStat(int buildingDataId, int pieceCount, out UcBuildingStat oldBuildingStat)
        {
            return AddBuildingStat(TownBuildingData.Table.TryGet(buildingDataId), pieceCount, out oldBuildingStat);
        }

        /// <summary>
        /// Creates the stat for a newly acquired building with pieceCount pieces. If the building
        /// is already owned, it returns null and hands back the existing stat through
        /// oldBuildingStat; callers read null as a request to add pieces with
        /// AddBuildingStatEvPiece. A non-positive count for a new building is rejected.
        /// </summary>
        private UcBuildingStat AddBuildingStat(TownBuildingData data, int pieceCount, out UcBuildingStat oldBuildingStat)
        {
            if (BuildingStats.TryGetValue(data.Id, out oldBuildingStat))
                return null;

            if (pieceCount <= 0)
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var newStat = new UcBuildingStat() { EvPieceCount = pieceCount };
                // A single piece is stored as is, while more pieces are converted into grades
                // right away. For example, five pieces where grade 0 needs two become grade 1 with
                // three left, which are then checked against grade 1's need.
                if (pieceCount > 1)
                    AdjustBuildingPieceCount(newStat, data.GradeType);

                // Added before the group counts below, so the new building is included in them.
                BuildingStats.Add(data.Id, newStat);

                // Start buildings are excluded. The number of distinct group types among the rest
                // feeds BlueprintByGroupType, which only rises.
                var typeGroups = BuildingStats.Keys.Where(id => !TownBuildingData.IsStartBuildingId(id)).GroupBy(id => TownBuildingData.Table.TryGet(id).GroupType);
                UpdateAchievement(AchievementType.BlueprintByGroupType, typeGroups.Count(), ValueOpType.GreaterThan);

                // A group counts as complete when the player owns at least as many of its
                // buildings as the table lists for that group type.
                var completeGroupList = typeGroups.Where(group => group.Count() >= TownBuildingData.Table.GetTotalCountByGroupType(group.Key));
                var completeGroupCount = completeGroupList.Count();
                UpdateAchievement(AchievementType.CollectAllBlueprintByGroupType, completeGroupCount, ValueOpType.GreaterThan);

                return newStat;
            }
        }

        /// <summary>
        /// Adds pieces to an owned building. It returns null when the building data or the stat is
        /// missing, and the unchanged stat when the building is already at MaxEvGrade, so pieces
        /// added at the top grade are dropped.
        /// </summary>
        private UcBuildingStat AddBuildingStatEvPiece(int buildingDataId, int amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var data = TownBuildingData.Table.TryGet(buildingDataId);
                if (data == null)
                    return null;

                UcBuildingStat currentStat;
                if (!BuildingStats.TryGetValue(buildingDataId, out currentStat))
                    return null;

                if (currentStat.EvGrade == GameConst.Data.MaxEvGrade)
                    return currentStat;

                // The clone is adjusted and then stored, so the tracker sees one replacement.
                var newStat = currentStat.Clone();
                newStat.EvPieceCount += amount;
                bool isEvGradeUp = AdjustBuildingPieceCount(newStat, data.GradeType);

                BuildingStats[buildingDataId] = newStat;

                // 달성도 설정에 관한 부분을 도메인 레벨의 API에서 처리하면 보다 깔끔하게 처리 가능할 것 같다.
                if (isEvGradeUp)
                {
                    // On a grade-up, the buff keyed by the building data id is updated with the
                    // grade taken from the stat as it was before this change. The grade mission
                    // and achievement are then raised; the achievement uses the highest grade
                    // across all owned buildings.
                    UpdateBuffGrade(buildingDataId, currentStat.EvGrade);
                    UpdateQuestValue(MissionType.HighestBuildingEv, newStat.EvGrade, ValueOpType.GreaterThan);

                    var highestEvGrade = BuildingStats.Values.Max(s => s.EvGrade);
                    UpdateAchievement(AchievementType.BlueprintHighestEvLevel, highestEvGrade, ValueOpType.GreaterThan);
                }

                return newStat;
            }
        }

        /// <summary>
        /// Converts pieces into grades on the given stat, changing it in place, and returns whether
        /// any grade was gained. Each step uses the need of the grade before that step, and
        /// reaching MaxEvGrade zeroes the pieces and stops. With needs of 2, 5 and 10 for grades 0
        /// to 2, 8 pieces at grade 0 give grade 1 with 6 pieces, then grade 2 with 1 piece, and the
        /// loop ends because 1 is below 10.
        /// </summary>
        private bool AdjustBuildingPieceCount(UcBuildingStat buildingStat, TownBuildingGradeType grade)
        {
            var result = false;

            var needCount = GameConst.Data.GetEvNeedCountByEvGrade(buildingStat.EvGrade, grade);
            while (buildingStat.EvPieceCount >= needCount)
            {
                result = true;

                // 그레이드업
                buildingStat.EvGrade += 1;

                // 그레이드업 후 조각 수 다시 정산.
                if (buildingStat.EvGrade == GameConst.Data.MaxEvGrade)
                {
                    buildingStat.EvPieceCount = 0;
                    break;
                }

                buildingStat.EvPieceCount -= needCount;
                needCount = GameConst.Data.GetEvNeedCountByEvGrade(buildingStat.EvGrade, grade);
            }

            return result;
        }

        /// <summary>
        /// Draws blueprints and returns one result per picked building, holding its grade and piece
        /// count before and after. It pays with a ticket when one is held and with gems otherwise.
        /// Only the Normal and Special types are accepted.
        /// </summary>
        public List<BlueprintGachaResult> BuyBlueprintGacha(BlueprintGachaType type)
        {
            var data = BlueprintGachaData.Table.GetByType(type);
            if (data == null)
                ThrowResultException(ResultCode.InvalidRequest);

            if (data.Type != BlueprintGachaType.Normal &&
                data.Type != BlueprintGachaType.Special)
                ThrowResultException(ResultCode.InvalidRequest);

            // The change reason must be fixed before the lock opens, because the outermost lock
            // reports the reason it was created with. The conditions here mirror the payment
            // branches below, so the reason and the payment always agree.
            var reason = UserContextChangeReason.None;
            if (data.Type == BlueprintGachaType.Normal && User.BasicTicket > 0)
                reason = UserContextChangeReason.BuyBlueprintGachaByBasic;
            else if (data.Type == BlueprintGachaType.Special && User.SpecialTicket > 0)
                reason = UserContextChangeReason.BuyBlueprintGachaBySpecial;
            else
                reason = UserContextChangeReason.BuyBlueprintGachaByGem;

            using (new TrackerLock(this, reason))
            {
                // 기본 뽑기
                if (data.Type == BlueprintGachaType.Normal && User.BasicTicket > 0)
                {
                    // A Normal draw uses one basic ticket when any are held.
                    if (!DecBasicTicket(1))
                        ThrowResultException(ResultCode.NotEnoughBasicTicket);
                }
                // 특수 뽑기
                else if (data.Type == BlueprintGachaType.Special && User.SpecialTicket > 0)
                {
                    // A Special draw uses one special ticket and counts it in
                    // TotalSpecialTicketUse.
                    if (!DecSpecialTicket(1))
                        ThrowResultException(ResultCode.NotEnoughSpecialTicket);

                    User.TotalSpecialTicketUse += 1;
                }
                else
                {
                    // With gem payment, a price of 0 is free; otherwise a shortfall fails with
                    // NotEnoughGem and nothing is drawn.
                    if (data.Gem > 0 && !DecGem(data.Gem))
                        ThrowResultException(ResultCode.NotEnoughGem);
                }

                // The owned non-start buildings; the query is lazy and is evaluated both for the
                // count and by the picker.
                var dataIdList = BuildingStats.Keys.Where(id => !TownBuildingData.IsStartBuildingId(id));
                var rowCount = dataIdList.Count();

                // When fewer non-start buildings are owned than the town has sites minus one, the
                // owned id list is passed to Picker.Pick; otherwise the picker gets no list. Both
                // calls pass the gacha data, the chapter and true.
                List<Tuple<int, int>> pickList = null;
                // 다 획득하지 못할 때는 aggregate된 리스트에서 추출
                if (rowCount < PlaySites.Count - 1)
                    pickList = TownBuildingData.Table.Picker.Pick(data, User.Chapter, true, dataIdList);
                // 다 획득시는 start 빌딩을 제외한 다른 빌딩에서 추출
                else
                    pickList = TownBuildingData.Table.Picker.Pick(data, User.Chapter, true);

                // A null list, or fewer picks than the gacha's Count, is treated as an internal
                // failure and rolls back the payment.
                if (pickList == null || pickList.Count < data.Count)
                    ThrowResultException(ResultCode.InternalError);

                var evList = new List<BlueprintGachaResult>();
                foreach (var pickItem in pickList)
                {
                    var result = new BlueprintGachaResult
                    {
                        DataId = pickItem.Item1,
                    };

                    UcBuildingStat oldBuildingStat;
                    // Each pick is a building id and a piece count. An unowned building is created
                    // with that many pieces, and an owned building gets the pieces added instead.
                    var newBuildingStat = AddBuildingStat(pickItem.Item1, pickItem.Item2, out oldBuildingStat);

                    if (newBuildingStat == null)
                    {
                        newBuildingStat = AddBuildingStatEvPiece(pickItem.Item1, pickItem.Item2);
                        if (newBuildingStat == null)
                            ThrowResultException(ResultCode.InternalError);
                    }

                    // For a new building the old values are reported as 0; for an owned building
                    // they come from the stat returned by AddBuildingStat.
                    result.OldEvGrade = oldBuildingStat != null ? oldBuildingStat.EvGrade : 0;
                    result.OldEvPieceCount = oldBuildingStat != null ? oldBuildingStat.EvPieceCount : 0;
                    result.NewEvGrade = newBuildingStat.EvGrade;
                    result.NewEvPieceCount = newBuildingStat.EvPieceCount;

                    evList.Add(result);

                    // UseBlueprintGacha advances once per picked building, not once per draw.
                    UpdateQuestValue(MissionType.UseBlueprintGacha, 1, ValueOpType.Add);
                }

                return evList;
            }
        }
        #endregion

        #endregion

        #region value
        /// <summary>
        /// Version counter, bumped on every reported change; it starts at 1.
        /// </summary>
        public int GetVersion()
        {
            return _version;
        }

        /// <summary>
        /// Lets a loader restore the counter, which is not a ProtoMember and so is not part of the
        /// serialized state.
        /// </summary>
        public void SetVersion(int version)
        {
            _version = version;
        }
        #endregion

        #region action
        /// <summary>
        /// The arguments are the new version, the group tracker holding every change of the action,
        /// and the outermost lock's reason and tag.
        /// </summary>
        public event Action<int, TrackableUserContextTracker, UserContextChangeReason, int> ContextChanged;
        /// <summary>
        /// Called by the outermost TrackerLock when its group tracker has changes. The version is
        /// bumped before the event is raised, so listeners receive the number that includes this
        /// change.
        /// </summary>
        public void NotifyContextChanged(TrackableUserContextTracker tracker, UserContextChangeReason reason, int tag)
        {
            _version++;

            if (ContextChanged != null)
                ContextChanged(_version, tracker, reason, tag);
        }

        /// <summary>
        /// Undoes the current action and throws ResultException with the code. Tracker is detached
        /// first so that the rollback's own writes are not recorded. The most recent unflushed
        /// changes are undone, then the earlier ones gathered in the group tracker, which is then
        /// dropped. A fresh Tracker is installed so the context stays usable, and the locks being
        /// unwound find nothing left to report. Tracker must not be null here.
        /// </summary>
        private void ThrowResultException(ResultCode resultCode)
        {
            var prevTracker = Tracker;
            Tracker = null;

            if (prevTracker.HasChange)
                prevTracker.RollbackTo(this);

            if (_groupTracker != null && _groupTracker.HasChange)
            {
                _groupTracker.RollbackTo(this);
                _groupTracker = null;
            }

            Tracker = new TrackableUserContextTracker();

            throw new ResultException(resultCode);
        }

        /// <summary>
        /// Sets up a new player: registration and chapter times, seed gems, the first default town
        /// and route, the owned default towns, chapter 0 blueprints, advisers granted from the
        /// start, the start quests and both shop lists; it then builds the first town.
        /// DefaultTownList must hold at least TownRouteChangeableChapter entries. Only the
        /// Initialize reason reaches listeners, since every inner lock is nested.
        /// </summary>
        public void Initialize()
        {
            using (new TrackerLock(this, UserContextChangeReason.Initialize))
            {
                User.RegisterTime = DateTime.UtcNow;
                User.ChapterStartTime = DateTime.UtcNow;
                User.Gem = GameConst.Data.SeedGem;

                PlayTown.DataId = GameConst.Data.DefaultTownList[0];

                // Routes 0 to TownRouteChangeableChapter minus one are filled from the default
                // list in order.
                for (var i = 0; i < GameConst.Data.TownRouteChangeableChapter; ++i)
                {
                    TownRoutes.Add(i, new UcTownRoute { TownDataId = GameConst.Data.DefaultTownList[i] });
                }

                // Each default town gets a stat with PlayCount 0, which InitializeTown needs for
                // the current town.
                foreach (var id in GameConst.Data.DefaultTownList)
                    AddTownStat(id);

                AddDefaultBlueprint();

                // People rows with a negative AvailableChapter are granted at one level from the
                // start.
                foreach (var data in TownPeopleData.Table.Values)
                {
                    if (data.AvailableChapter < 0)
                    {
                        bool isNew;
                        bool isGradeUp;
                        AddAdviserStat(data.Id, 1, out isNew, out isGradeUp);
                    }
                }

                TownQuest.DataId = GameConst.Data.StartTownQuestDataId;
                TimeQuest.DataId = GameConst.Data.StartTimeQuestDataId;

                // The shop lists are rolled now and their refresh times stamped, so the timed
                // refresh counts from account creation.
                RefreshShopAdviserList();
                SetShopAdviserLastRefreshTime(System.DateTime.UtcNow);

                RefreshShopBlueprintList();
                SetShopBlueprintLastRefreshTime(System.DateTime.UtcNow);

                // Runs last because it reads PlayTown.DataId and the town stat set above.
                InitializeTown();
            }
        }

        public void AgreeTerms()
        {
            using (new TrackerLock(this, UserContextChangeReason.AgreeTerms))
            {
                // Stores the terms version under the fixed key -1 with the maximum expiry, so
                // GetUserValue(-1) keeps returning it.
                SetUserValue(-1, GameConst.Data.TermsVersion, DateTimeExt.MaxValue);
            }
        }

        public void SetNickname(string nickname)
        {
            using (new TrackerLock(this, UserContextChangeReason.SetNickname))
            {
                // The name is stored as given; this method does no validation.
                User.UserName = nickname;
            }
        }

        /// <summary>
        /// Gives every chapter 0 building not yet owned a stat with one piece. Owned buildings are
        /// skipped, so calling it again only adds newly listed buildings.
        /// </summary>
        public void AddDefaultBlueprint()
        {
            using (new TrackerLock(this, UserContextChangeReason.AddDefaultBlueprint))
            {
                foreach (var data in TownBuildingData.Table.Values)
                {
                    if (data.AvailableChapter == 0 && GetBuildingStat(data.Id) == null)
                    {
                        AddBuildingStat(data, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Pays the reward for a quiz answer and returns the chosen reward index. The index is
        /// drawn from the correct or incorrect probability list and then used on the matching
        /// reward list, so each pair must have the same length. The talk data id is the lock's tag.
        /// </summary>
        public int GiveQuizReward(int peopleDataId, int talkDataId, bool isCorrect)
        {
            using (new TrackerLock(this, UserContextChangeReason.QuizReward, talkDataId))
            {
                var talkData = TalkData.Table.TryGet(talkDataId);
                List<TalkReward> rewardList;

                if (isCorrect)
                    rewardList = talkData.CorrectRewardList;
                else
                    rewardList = talkData.IncorrectRewardList;

                var pickRewardPbList = isCorrect ? talkData.GetCorrectPickRewardPb() : talkData.GetIncorrectPickRewardPb();
                var rewardIndex = Algorithm.PickRandomIndex(pickRewardPbList, null);
                var reward = rewardList[rewardIndex];

                PlayTown.QuizCount += 1;

                ApplyReward(reward.Reward);

                UpdateQuestValue(MissionType.AdviserTalking, 1, ValueOpType.Add);
                // The people id is passed as refIssueValue, so a Random mission bound to one
                // adviser counts only talks with that adviser.
                UpdateQuestValue(MissionType.AdviserTalkingRandom, 1, ValueOpType.Add, peopleDataId);
                // For SpecificAdviserTalking the people id travels as the value, and
                // UpdateMissionValue adds one when it equals the mission's GoalValue2.
                UpdateQuestValue(MissionType.SpecificAdviserTalking, peopleDataId, ValueOpType.Add);

                if (isCorrect)
                {
                    UpdateQuestValue(MissionType.AdviserCorrectAnswer, 1, ValueOpType.Add);
                    UpdateQuestValue(MissionType.AdviserCorrectAnswerRandom, 1, ValueOpType.Add, peopleDataId);
                }

                return rewardIndex;
            }
        }

        /// <summary>
        /// Credits each positive field of the reward box and skips zero or negative fields. The
        /// reward box computes the proceeds-based gold from this context.
        /// </summary>
        private void ApplyReward(RewardBox rewardBox)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (rewardBox.Gold > 0)
                    IncGold(rewardBox.Gold);

                if (rewardBox.GoldMulOfSumProceedsPerSec > 0)
                    IncGold(rewardBox.GetValueGoldMulOfSumPerSec(this));

                if (rewardBox.Gem > 0)
                    IncGem(rewardBox.Gem);

                if (rewardBox.Point > 0)
                    IncPoint(rewardBox.Point);

                if (rewardBox.BasicTicket > 0)
                    IncBasicTicket(rewardBox.BasicTicket);

                if (rewardBox.SpecialTicket > 0)
                    IncSpecialTicket(rewardBox.SpecialTicket);
            }
        }

        /// <summary>
        /// Counts a tap on town people in the town's TalkCount, in a mission and in an achievement.
        /// </summary>
        public void ReactWithTownPeople()
        {
            using (new TrackerLock(this, UserContextChangeReason.ReactWithTownPeople))
            {
                PlayTown.TalkCount += 1;

                UpdateQuestValue(MissionType.PeopleTapping, 1, ValueOpType.Add);

                UpdateAchievement(AchievementType.PeopleTapping, 1, ValueOpType.Add);
            }
        }

        /// <summary>
        /// Moves the tutorial one enum step forward, and stepping onto Finished ends the tutorial.
        /// A call after the tutorial has ended is rejected before any lock opens.
        /// </summary>
        public void NextStepTutorial()
        {
            if (!IsTutorial())
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.NextStepTutorial))
            {
                var newStep = (int)User.TutorialStep;
                newStep++;
                User.TutorialStep = (TutorialStep)newStep;
            }
        }

        public void SkipTutorial()
        {
            if (!IsTutorial())
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.SkipTutorial))
            {
                User.TutorialStep = TutorialStep.Finished;
            }
        }

        /// <summary>
        /// Compares the underlying ints, so any step at or beyond Finished counts as done.
        /// </summary>
        public bool IsTutorial()
        {
            return (int)User.TutorialStep < (int)TutorialStep.Finished;
        }

        /// <summary>
        /// Not serialized as data, and marked for the tracker's sql layer to skip.
        /// </summary>
        [IgnoreDataMember]
        [TrackableProperty("sql.ignore")]
        public GameCalculator Calculator
        {
            get { return _calculator; }
        }

        /// <summary>
        /// Each ...ByGm method wraps a helper in a lock with its own reason, so the change is
        /// reported under that reason. The helper's result is ignored, so a negative amount or a
        /// decrease beyond the balance changes nothing and, with no recorded change, raises no
        /// event.
        /// </summary>
        public void IncGoldByGm(BigInteger value)
        {
            using (new TrackerLock(this, UserContextChangeReason.IncGoldByGm))
            {
                IncGold(value);
            }
        }

        public void DecGoldByGm(BigInteger value)
        {
            using (new TrackerLock(this, UserContextChangeReason.DecGoldByGm))
            {
                DecGold(value);
            }
        }

        public void IncGemByGm(long value)
        {
            using (new TrackerLock(this, UserContextChangeReason.IncGemByGm))
            {
                IncGem(value);
            }
        }

        public void DecGemByGm(long value)
        {
            using (new TrackerLock(this, UserContextChangeReason.DecGemByGm))
            {
                DecGem(value);
            }
        }

        public void IncPointByGm(long value)
        {
            using (new TrackerLock(this, UserContextChangeReason.IncPointByGm))
            {
                IncPoint(value);
            }
        }

        public void DecPointByGm(long value)
        {
            using (new TrackerLock(this, UserContextChangeReason.DecPointByGm))
            {
                DecPoint(value);
            }
        }

        public void IncBasicTicketByGm(long value)
        {
            using (new TrackerLock(this, UserContextChangeReason.IncBasicTicketByGm))
            {
                IncBasicTicket(value);
            }
        }

        public void DecBasicTicketByGm(long value)
        {
            using (new TrackerLock(this, UserContextChangeReason.DecBasicTicketByGm))
            {
                DecBasicTicket(value);
            }
        }

        public void IncSpecialTicketByGm(long value)
        {
            using (new TrackerLock(this, UserContextChangeReason.IncSpecialTicketByGm))
            {
                IncSpecialTicket(value);
            }
        }

        public void DecSpecialTicketByGm(long value)
        {
            using (new TrackerLock(this, UserContextChangeReason.DecSpecialTicketByGm))
            {
                DecSpecialTicket(value);
            }
        }

        /// <summary>
        /// Only positive values are applied.
        /// </summary>
        public void IncTotalProceedsByGm(BigInteger value)
        {
            using (new TrackerLock(this, UserContextChangeReason.IncChapterTotalProceedsByGm))
            {
                if (value > 0)
                {
                    User.ChapterTotalProceeds += value;
                }
            }
        }

        /// <summary>
        /// Only positive values are subtracted, and no lower bound is applied to
        /// ChapterTotalProceeds here.
        /// </summary>
        public void DecTotalProceedsByGm(BigInteger value)
        {
            using (new TrackerLock(this, UserContextChangeReason.DecChapterTotalProceedsByGm))
            {
                if (value > 0)
                {
                    User.ChapterTotalProceeds -= value;
                }
            }
        }

        /// <summary>
        /// Same calculation as AddPlayBuildingTimeAll, behind its own reported reason.
        /// </summary>
        public void AddPlayBuildingTimeAllByGm(int minutes)
        {
            using (new TrackerLock(this, UserContextChangeReason.AddPlayBuildingTimeAllByGm))
            {
                var offsetTimeSpan = new TimeSpan(0, minutes, 0);
                foreach (var key in PlayBuildings.Keys.ToList())
                {
                    var playBuilding = PlayBuildings[key];
                    var evGrade = GetBuildingStat(playBuilding.DataId).EvGrade;
                    var productTime = Calculator.GetTownBuildingProductTime(playBuilding.Data, evGrade);
                    var proceeds = Calculator.GetTownBuildingProceeds(playBuilding.Data, playBuilding.Level, evGrade);

                    TimeSpan workTimeSpan;
                    workTimeSpan = TimeSpan.FromSeconds(productTime);

                    var keepAmount = (BigInteger)(offsetTimeSpan.Ticks / workTimeSpan.Ticks) * proceeds;

                    PlayBuildings[key] = new UcPlayBuilding
                    {
                        DataId = playBuilding.DataId,
                        Level = playBuilding.Level,
                        WorkStartTime = playBuilding.WorkStartTime,
                        KeepAmount = playBuilding.KeepAmount,
                        BonusAmount = playBuilding.BonusAmount + keepAmount,
                        TotalProceeds = playBuilding.TotalProceeds,
                        HarvestCount = playBuilding.HarvestCount,
                    };
                }
            }
        }

        /// <summary>
        /// A negative index marks every mission of the current town quest as completed, clears the
        /// mission and ends the quest. Any other index fills the current mission's gold and value
        /// goals when the quest is Doing and the mission is unfinished, then moves the quest to
        /// Rewarding if that completes it.
        /// </summary>
        public void CompleteTownQuestMissionByGm(int missionIndex)
        {
            using (new TrackerLock(this, UserContextChangeReason.CompleteTownQuestMissionByGm))
            {
                if (missionIndex < 0)
                {
                    var questData = QuestData.Table.TryGet(TownQuest.DataId);
                    // Sets bit i of CompletedIndex for each mission, so progress reads 100
                    // afterwards.
                    for (var i = 0; i < questData.MissionList.Count; ++i)
                    {
                        if (!IsCompletedTownQuestMission(i))
                            SetCompletedTownQuestMission(i);
                    }

                    TownQuestMission.Clear(this);
                    TownQuest.State = QuestState.End;
                }
                else
                {
                    if (TownQuest.State == QuestState.Doing)
                    {
                        if (!TownQuestMission.IsComplete)
                        {
                            TownQuestMission.DeltaGold = TownQuestMission.GoalGold;
                            TownQuestMission.DeltaValue = TownQuestMission.GoalValue;

                            if (TownQuestMission.IsComplete)
                                CompleteTownQuest();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes only a running time quest and only for a positive number of seconds; the new end
        /// time is counted from now.
        /// </summary>
        public void SetTimeQuestRemainTimeByGm(int seconds)
        {
            using (new TrackerLock(this, UserContextChangeReason.SetTimeQuestRemainTimeByGm))
            {
                if (TimeQuest.State == QuestState.Doing && seconds > 0)
                {
                    TimeQuest.EndTime = DateTime.UtcNow + TimeSpan.FromSeconds(seconds);
                }
            }
        }

        /// <summary>
        /// Runs the totem removal behind a reported reason; with no totem buffs nothing is
        /// recorded.
        /// </summary>
        public void DetachTotemBuffByGm()
        {
            using (var t = new TrackerLock(this, UserContextChangeReason.DetachTotemBuffByGm))
            {
                DetachTotemTimeBuff();
            }
        }

        /// <summary>
        /// Forces the tutorial to Finished only while it is still running.
        /// </summary>
        public void FinishTutorialByGm()
        {
            using (var t = new TrackerLock(this, UserContextChangeReason.FinishTutorialByGm))
            {
                if (IsTutorial())
                {
                    User.TutorialStep = TutorialStep.Finished;
                }
            }
        }

        /// <summary>
        /// Relocates count times in one action, with each pass moving on to the next town and
        /// chapter. If a photo was taken, the album entries get DateTime.MinValue as their time and
        /// an empty message.
        /// </summary>
        public void RelocateTownByGm(int count)
        {
            using (var t = new TrackerLock(this, UserContextChangeReason.RelocateTownByGm))
            {
                for (var i = 0; i < count; ++i)
                {
                    RelocateTownInternal(System.DateTime.MinValue, string.Empty);
                }
            }
        }

        /// <summary>
        /// Sums the output per second over the placed buildings. Product time is scaled by 100 and
        /// rounded, so two decimal places survive the integer division: proceeds of 50 every 2.5
        /// seconds give 5000 / 250 = 20. Every placed building needs a BuildingStat.
        /// </summary>
        [IgnoreDataMember]
        [TrackableProperty("sql.ignore")]
        public BigInteger ProceedsAllSumPerSecond
        {
            get
            {
                var allSumPerSecond = (BigInteger)0;
                foreach (var playBuilding in PlayBuildings.Values)
                {
                    var buildingData = playBuilding.Data;
                    var buildingEv = GetBuildingStat(playBuilding.DataId);
                    var productTime = Calculator.GetTownBuildingProductTime(buildingData, buildingEv.EvGrade);
                    var proceeds = Calculator.GetTownBuildingProceeds(buildingData, playBuilding.Level, buildingEv.EvGrade);

                    var sumPerSecond = (proceeds * 100) / MathfZ.RoundToInt(productTime * 100);
                    allSumPerSecond += sumPerSecond;
                }
                return allSumPerSecond;
            }
        }

        /// <summary>
        /// Sum of the levels of the buildings in the current town; it is stored in the album on
        /// relocation.
        /// </summary>
        [IgnoreDataMember]
        [TrackableProperty("sql.ignore")]
        public int TotalLevel
        {
            get { return PlayBuildings.Values.Sum(b => b.Level); }
        }

        /// <summary>
        /// Sum of the harvest counts in the current town; it is stored in the album on relocation.
        /// </summary>
        [IgnoreDataMember]
        [TrackableProperty("sql.ignore")]
        public int HarvestCount
        {
            get { return PlayBuildings.Values.Sum(b => b.HarvestCount); }
        }
        #endregion

        #region relocate
        /// <summary>
        /// Chapter proceeds as a percent of the gold the chapter requires for relocation, truncated
        /// and not capped: 500 of 2000 gives 25, and 5000 gives 250.
        /// </summary>
        public BigInteger GetChapterGoldProgress()
        {
            var needOril = GameConst.Data.GetTownRelocationGoldCondition(User.Chapter);
            return User.ChapterTotalProceeds * 100 / needOril;
        }

        /// <summary>
        /// Blends gold progress, capped at 100, at 80 percent with town quest progress at 20
        /// percent. During the tutorial in chapter 0, the gold figure stands in for quest progress.
        /// Gold at 50 and quest at 100 give (4000 + 2000) / 100 = 60.
        /// </summary>
        public int GetChapterProgress()
        {
            var goldProgress = 0;
            var relocateMissionProgress = 0;

            var goldProgressBigInt = GetChapterGoldProgress();
            if (goldProgressBigInt > 100)
                goldProgress = 100;
            else
                goldProgress = (int)goldProgressBigInt;

            if (!IsTutorial() || User.Chapter >= 1)
                relocateMissionProgress = GetTownQuestProgressByTown();
            else
                relocateMissionProgress = goldProgress;

            return ((goldProgress * 80) + (relocateMissionProgress * 20)) / 100;
        }

        /// <summary>
        /// With gold capped at 100, the blend reaches 100 only when quest progress is at least 100
        /// as well.
        /// </summary>
        public bool IsTownRelocatable()
        {
            return GetChapterProgress() >= 100;
        }

        /// <summary>
        /// 마을 이동.
        /// </summary>
        /// <param name="localTime">UTC로 변환된 로컬 시간</param>
        public void RelocateTown(DateTime localTime, string albumMessage)
        {
            // The inner method opens its own nested lock, which lets RelocateTownByGm loop it
            // under a single reason.
            using (new TrackerLock(this, UserContextChangeReason.RelocateTown))
            {
                RelocateTownInternal(localTime, albumMessage);
            }
        }

        /// <summary>
        /// Ends the current chapter and moves to the next town on the route. In order, it counts a
        /// play of the old town, picks the next town and rewrites the route, and saves an album if
        /// a photo was taken. It then removes site, totem and carnival effects, folds play time,
        /// advances the chapter, resets and rebuilds the town, grants relocation points, zeroes
        /// gold, updates quests and achievements, and queues the next town quest.
        /// </summary>
        private void RelocateTownInternal(DateTime localTime, string albumMessage)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var prevTowndData = TownData.Table.TryGet(PlayTown.DataId);
                var prevTownStat = GetTownStat(PlayTown.DataId);
                // The old town must have a stat. The replacement carries only PlayCount, one
                // higher, which InitializeTown later uses to pick site buffs.
                TownStats[PlayTown.DataId] = new UcTownStat { PlayCount = prevTownStat.PlayCount + 1 };

                // 마을 루트 설정
                int count = TownRoutes.Count;
                // The routes form a ring keyed 0 to Count minus one; with four routes and the
                // current town at 3, the next town is taken from route 0.
                int index = GetTownRouteIndex(PlayTown.DataId);
                var nextTownDataId = TownRoutes[(index + 1) % count].TownDataId;

                // first chapter인 경우 default루트로 설정
                if (User.Chapter < GameConst.Data.TownRouteChangeableChapter)
                {
                    // Before route editing is unlocked, the slot being left gets the default town
                    // that follows the one in the previous slot. With default list A B C D E,
                    // routes 0:A 1:B 2:C and A being played at 0, the next town is B; the previous
                    // slot holds C, so slot 0 becomes D. If that town is last in the list or not
                    // in it, the slot keeps the current town.
                    var lastTownDataId = TownRoutes[(index + count - 1) % count].TownDataId;
                    int lastIndexOfDefaultRoute = GameConst.Data.DefaultTownList.FindIndex(id => id == lastTownDataId);
                    if (lastIndexOfDefaultRoute >= 0 && lastIndexOfDefaultRoute + 1 < GameConst.Data.DefaultTownList.Count)
                        TownRoutes[index] = new UcTownRoute { TownDataId = GameConst.Data.DefaultTownList[lastIndexOfDefaultRoute + 1] };
                    else
                        TownRoutes[index] = new UcTownRoute { TownDataId = PlayTown.DataId };
                }
                else
                {
                    // Once routes are editable, the slot keeps the town just played.
                    TownRoutes[index] = new UcTownRoute { TownDataId = PlayTown.DataId };
                }

                // 사진 찍기를 했으면 앨범 추가
                if (PlayTown.PhotoState == TownPhotoState.Shoot)
                {
                    // Pooled lists, released after the album is written.
                    var buildingIdList = ListPool<string>.Get();
                    var keyList = ListPool<int>.Get();
                    keyList.AddRange(PlaySites.Keys);
                    keyList.Sort();
                    // Sites in ascending key order become dataId_evGrade entries, with 0_0 for an
                    // empty site, joined by semicolons, for example 12_3;0_0;7_1.
                    for (var i = 0; i < keyList.Count; ++i)
                    {
                        var index2 = keyList[i];
                        if (PlayBuildings.ContainsKey(index2))
                        {
                            var stat = GetBuildingStat(PlayBuildings[index2].DataId);
                            buildingIdList.Add(string.Format("{0}_{1}", PlayBuildings[index2].DataId, stat.EvGrade));
                        }
                        else
                        {
                            buildingIdList.Add("0_0");
                        }
                    }

                    // Keyed by the chapter being finished, since the chapter is only advanced
                    // further down.
                    TownAlbums.Add(User.Chapter, new UcTownAlbum
                    {
                        Id = PlayTown.DataId,
                        Time = localTime,
                        Message = albumMessage,
                        BuildingIds = string.Join(";", buildingIdList.ToArray()),
                        TotalProceeds = User.ChapterTotalProceeds,
                        TotalLevel = TotalLevel,
                        HarvestCount = HarvestCount,
                        TalkCount = PlayTown.TalkCount,
                        QuizCount = PlayTown.QuizCount,
                    });

                    ListPool<string>.Release(buildingIdList);
                    ListPool<int>.Release(keyList);
                }

                // 마을 브프 원복
                foreach (var key in PlaySites.Keys)
                    DetachTownSiteBuff(key);

                // Site buffs above and totem buffs here are removed while the old sites still
                // exist; they are keyed by site and totem data ids.
                DetachTotemTimeBuff();

                // Any running carnival is dropped without its reward.
                CancelCarnival();

                // 마을 옮기기 전에 챕터 정보 저장.
                var prevStartTime = User.ChapterStartTime;

                // 초기화 및 다음 마을로 변경
                var now = DateTime.UtcNow;
                // The seconds since the last login, logout or relocation are added, together with
                // the banked ChapterPlayTimeCur, to the running total; 300 banked plus 120 elapsed
                // adds 420. The mark then moves to now.
                var elapsedSeconds = (int)(now - _chapterPlayTimeOfCurrentLogin).TotalSeconds;
                _chapterPlayTimeOfCurrentLogin = now;

                // From here on User.Chapter is the new chapter, which GetRelocationPoint below
                // also reads.
                User.Chapter++;
                User.ChapterStartTime = now;
                User.ChapterPlayTimeAccum += User.ChapterPlayTimeCur + elapsedSeconds;
                User.ChapterPlayTimeCur = 0;
                User.ChapterTotalProceeds = 0;

                PlayTown.DataId = nextTownDataId;
                PlayTown.TalkCount = 0;
                PlayTown.QuizCount = 0;
                PlayTown.PhotoState = TownPhotoState.None;
                PlayTown.TownFlag = 0;

                // The old sites and buildings are dropped, and InitializeTown next rebuilds them
                // from the new town's layout.
                PlaySites.Clear();
                PlayBuildings.Clear();

                // 마을 설정
                InitializeTown();

                // 마을 옮기면서 얻는 정보.
                var totalPoint = GetRelocationPoint(prevTowndData);
                // Points use the old town's data with the ratio of the new chapter. Gold is zeroed
                // right after, so any gold spent while building the new town, such as the site 0
                // unlock cost, came out of the old balance.
                IncPoint(totalPoint);

                // 소지금 초기화.
                DecGold(User.Gold);

                // 업적 진행 관련 수치는 여기 개별로 추가.
                var newStartTime = User.ChapterStartTime;
                // Wall-clock minutes between the old and new chapter start, not play time; the
                // value is sent to ClearChapterInTime with Set.
                var chapterPlayTime = (int)(newStartTime - prevStartTime).TotalMinutes;

                // Quest관련 수치...
                UpdateQuestValue(MissionType.TownRelocation, 1, ValueOpType.Add);
                UpdateAchievement(AchievementType.Chapter, User.Chapter, ValueOpType.GreaterThan);
                // The next town quest is queued right after this, so it starts with a clean
                // completion mask.
                UpdateAchievement(AchievementType.ClearChapterInTime, chapterPlayTime, ValueOpType.Set);

                // 바로 다음 마을 퀘스트 등장.
                MoveToNextTownQuest();
            }
        }

        /// <summary>
        /// Rounded product of the town's points and the chapter's ratio; 100 points at a ratio of
        /// 1.5 give 150.
        /// </summary>
        public int GetRelocationPoint(TownData townData)
        {
            return MathfZ.RoundToInt(townData.Point * GameConst.Data.GetTownRelocationPointRatio(User.Chapter));
        }

        /// <summary>
        /// Builds the sites of PlayTown from the provider's site ids for its ground, in provider
        /// order, keyed from 0 upwards. Each site gets a buff: none when the site has no buff list,
        /// the first entry on the town's first play, and otherwise a random entry whose building
        /// group the current chapter has unlocked. Site 0 is unlocked and, if the town defines one,
        /// gets the start building.
        /// </summary>
        private void InitializeTown()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var playTown = PlayTown;

                // The town's stat must exist; its PlayCount decides how buffs are chosen.
                var townStat = GetTownStat(playTown.DataId);
                var townData = TownData.Table.TryGet(playTown.DataId);

                var siteIdList = _townSiteDataIdProvider.LoadTownSiteDataId(townData.GroundDataId);

                var id = 0;
                foreach (var siteDataId in siteIdList)
                {
                    var buffId = 0;
                    var siteData = TownSiteData.Table.TryGet(siteDataId);
                    if (siteData.BuffDataIdList != null)
                    {
                        if (townStat.PlayCount == 0)
                        {
                            buffId = siteData.BuffDataIdList[0];
                        }
                        else
                        {
                            // Pooled candidate list, released after the pick.
                            var candidateList = ListPool<int>.Get();
                            siteData.BuffDataIdList.ForEach(buffDataId =>
                            {
                                var buffData = BuffData.Table.TryGet(buffDataId);
                                var availableChapter = TownBuildingData.Table.GetAvailableChapterByGroupType(buffData.GetTownBuildingGroupTypeByCondition());
                                if (User.Chapter >= availableChapter)
                                    candidateList.Add(buffDataId);
                            });

                            buffId = Algorithm.PickRandom(candidateList, null);
                            ListPool<int>.Release(candidateList);
                        }
                    }

                    // Site 0 is then unlocked through UnlockSite, which also runs its gold check
                    // with GetTownSiteUnlockCost for index 0.
                    AddSite(id, siteDataId, buffId);

                    // 첫 사이트는 무료로 개방.
                    if (id == 0)
                        UnlockSite(id, siteDataId);

                    ++id;
                }

                // The start building goes to site 0, which was unlocked above, and AddPlayBuilding
                // also attaches a matching site buff.
                if (townData.StartBuildingDataId != 0)
                {
                    AddPlayBuilding(0, townData.StartBuildingDataId);
                }
            }
        }

        /// <summary>
        /// Adds a locked site with its data id and chosen buff id; the sites are cleared before
        /// every rebuild.
        /// </summary>
        private void AddSite(int index, int dataId, int buffId)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                PlaySites.Add(index, new UcPlaySite { DataId = dataId, BuffId = buffId });
            }
        }

        public UcPlaySite GetPlaySite(int index)
        {
            UcPlaySite ucPlaySite;
            if (PlaySites.TryGetValue(index, out ucPlaySite))
            {
                return ucPlaySite;
            }
            return null;
        }

        /// <summary>
        /// Unlocks a site for gold. An unknown or already unlocked site is rejected before the lock
        /// opens. The cost depends on the chapter and the site index.
        /// </summary>
        public void UnlockSite(int siteIndex, int dataId)
        {
            if (!PlaySites.ContainsKey(siteIndex))
                ThrowResultException(ResultCode.InvalidRequest);

            var currentSite = PlaySites[siteIndex];
            if (currentSite.IsUnlocked)
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.UnlockSite))
            {
                if (!DecGold(GameConst.Data.GetTownSiteUnlockCost(User.Chapter, siteIndex)))
                    ThrowResultException(ResultCode.NotEnoughGold);

                // The site is cloned and written back so that the change is recorded.
                var newSite = currentSite.Clone();
                newSite.IsUnlocked = true;
                PlaySites[siteIndex] = newSite;
            }
        }

        /// <summary>
        /// False for unknown sites as well as locked ones.
        /// </summary>
        public bool IsUnlockedSite(int siteIndex)
        {
            UcPlaySite playSite;
            return PlaySites.TryGetValue(siteIndex, out playSite) && playSite.IsUnlocked;
        }

        /// <summary>
        /// Null when the site is locked, unknown or holds no building.
        /// </summary>
        public UcPlayBuilding GetPlayBuildingFromSiteIndex(int siteIndex)
        {
            if (!IsUnlockedSite(siteIndex))
                return null;

            UcPlayBuilding playBuilding;
            if (PlayBuildings.TryGetValue(siteIndex, out playBuilding))
            {
                return playBuilding;
            }
            return null;
        }

        /// <summary>
        /// Linear scan that returns the first building with the data id, or null.
        /// </summary>
        public UcPlayBuilding GetPlayBuildingFromDataId(int dataId)
        {
            foreach (var playBuilding in PlayBuildings.Values)
            {
                if (playBuilding.DataId == dataId)
                {
                    return playBuilding;
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetPlayBuildingFromDataId; AddPlayBuilding uses it to keep each building
        /// data id placed at most once.
        /// </summary>
        public bool IsExistPlayBuilding(int dataId)
        {
            foreach (var playBuilding in PlayBuildings.Values)
            {
                if (playBuilding.DataId == dataId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Caps the output a building can hold at GetMaxProceedsCycle cycles, where stored output
        /// is the kept gold plus whole cycles since the work start. Below the cap nothing happens
        /// unless isPenalty is set; then the pending output is banked with the offline penalty. At
        /// or above the cap, the building keeps exactly cap times proceeds, penalized when
        /// isPenalty is set, and its clock is stopped, or restarted now under a penalty.
        /// </summary>
        public void CheckMaxProceeds(int siteIndex, bool isPenalty = false)
        {
            var playBuilding = GetPlayBuildingFromSiteIndex(siteIndex);
            if (playBuilding == null)
                ThrowResultException(ResultCode.InvalidRequest);

            if (playBuilding.IsFull)
                return;

            // Includes KeepAmount but not BonusAmount.
            var salePrice = GetPlayBuildingSalePrice(siteIndex, System.DateTime.UtcNow);
            var evGrade = GetBuildingStat(playBuilding.DataId).EvGrade;
            var proceeds = Calculator.GetTownBuildingProceeds(playBuilding.Data, playBuilding.Level, evGrade);
            // Cycles' worth of stored output, truncated: 150 gold at 10 per cycle gives 15.
            var maxWorkingTime = salePrice / proceeds;

            var buildingProceedsCycle = GetMaxProceedsCycle();
            if (maxWorkingTime < buildingProceedsCycle && !isPenalty)
            {
                return;
            }

            using (new TrackerLock(this, UserContextChangeReason.CheckMaxProceeds))
            {
                // Below the cap with a penalty, the pending cycles are banked with the penalty
                // applied.
                if (maxWorkingTime < buildingProceedsCycle)
                {
                    playBuilding = playBuilding.Clone();
                    if (KeepPlayBuilding(ref playBuilding, DateTime.UtcNow, isPenalty))
                        PlayBuildings[siteIndex] = playBuilding;
                    return;
                }

                // With 10 per cycle and a cap of 12, exactly 120 is stored, however much had built
                // up.
                var afterProceeds = proceeds * buildingProceedsCycle;

                // A work start of MaxValue makes the elapsed time negative, which
                // GetPlayBuildingPureSalePrice clamps to zero, so no more output accrues until the
                // start time is reset.
                PlayBuildings[siteIndex] = new UcPlayBuilding
                {
                    DataId = playBuilding.DataId,
                    Level = playBuilding.Level,
                    WorkStartTime = isPenalty ? DateTime.UtcNow : DateTimeExt.MaxValue,
                    KeepAmount = isPenalty ? GetOfflinePenaltyApplied(afterProceeds) : afterProceeds,
                    BonusAmount = playBuilding.BonusAmount,
                    TotalProceeds = playBuilding.TotalProceeds,
                    HarvestCount = playBuilding.HarvestCount,
                };
            }
        }

        /// <summary>
        /// Cap on stored cycles, raised by one for each level of the site 0 building above
        /// StartBuildingProceedsLimitLevel; a base of 12, a limit of 10 and level 15 give 17. Site
        /// 0 must hold a building.
        /// </summary>
        public int GetMaxProceedsCycle()
        {
            if (PlayBuildings[0].Level <= GameConst.Data.StartBuildingProceedsLimitLevel)
                return GameConst.Data.BuildingProceedsCycleCount;
            return GameConst.Data.BuildingProceedsCycleCount + (PlayBuildings[0].Level - GameConst.Data.StartBuildingProceedsLimitLevel);
        }

        /// <summary>
        /// Places a new level 1 building on an unlocked, empty site and starts work now; the same
        /// building data id cannot be placed twice in a town. A site buff whose conditions match
        /// the building is attached, and then the construction missions and achievement advance.
        /// </summary>
        public void AddPlayBuilding(int siteIndex, int dataId)
        {
            if (!IsUnlockedSite(siteIndex))
                ThrowResultException(ResultCode.InvalidRequest);

            if (PlayBuildings.ContainsKey(siteIndex))
                ThrowResultException(ResultCode.InvalidRequest);

            if (IsExistPlayBuilding(dataId))
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.AddPlayBuilding))
            {
                PlayBuildings.Add(siteIndex, new UcPlayBuilding { DataId = dataId, Level = 1, WorkStartTime = System.DateTime.UtcNow });
                AttachTownSiteBuff(siteIndex, dataId);

                UpdateQuestValue(MissionType.Construct, 1, ValueOpType.Add);
                UpdateQuestValue(MissionType.ConstructRandom, 1, ValueOpType.Add, dataId);
                UpdateAchievement(AchievementType.Construct, 1, ValueOpType.Add);

                // Runs after the buff attach, so the check sees the new building.
                CheckAllSpecialSiteMatchBuildingForQuestMission();
            }
        }

        /// <summary>
        /// Sets the AllSpecialSiteMatchBuilding mission to 1 when every site whose buff has
        /// conditions holds a building of the group type that buff names. The first site that fails
        /// returns without touching the mission. Sites without a buff, or whose buff has no
        /// conditions, do not count.
        /// </summary>
        private void CheckAllSpecialSiteMatchBuildingForQuestMission()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                foreach (var pair in PlaySites)
                {
                    var siteIndex = pair.Key;
                    var site = pair.Value;

                    if (site.BuffId != 0)
                    {
                        var buffData = BuffData.Table.TryGet(site.BuffId);
                        if (buffData.Conditions != null)
                        {
                            // 3개가 열려있는 경우에는 대상 건물이 없는 경우에는 브프 조건이 만족이 되지 않으므로 리턴.
                            if (!PlayBuildings.ContainsKey(siteIndex))
                                return;

                            // scene 스펙에서는 조건이 있는 우대 타운에 그에 맞는 건물이 지어졌는지 검사.
                            if (PlayBuildings[siteIndex].Data.GroupType != buffData.GetTownBuildingGroupTypeByCondition())
                                return;
                        }
                    }
                }

                UpdateQuestValue(MissionType.AllSpecialSiteMatchBuilding, 1, ValueOpType.Set);
            }
        }

        /// <summary>
        /// Demolishes a building: it refunds part of the upgrade cost, harvests the pending output,
        /// removes the building and detaches the site buff. The refund and the harvest run first
        /// because both read the building.
        /// </summary>
        public void RemovePlayBuilding(int siteIndex)
        {
            if (!PlayBuildings.ContainsKey(siteIndex))
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.RemovePlayBuilding))
            {
                // IncGold fails only for a negative amount; passing the gold ceiling throws inside
                // it instead.
                if (!IncGold(GetPlayBuildingRefund(siteIndex)))
                    ThrowResultException(ResultCode.InternalError);

                HarvestPlayBuilding(siteIndex, System.DateTime.UtcNow);

                if (!PlayBuildings.Remove(siteIndex))
                    ThrowResultException(ResultCode.InvalidRequest);

                DetachTownSiteBuff(siteIndex);

                UpdateQuestValue(MissionType.Demolish, 1, ValueOpType.Add);
                UpdateAchievement(AchievementType.Demolish, 1, ValueOpType.Add);
            }
        }

        private void HarvestAllPlayBuildings(System.DateTime time)
        {
            // The keys are copied first because harvesting replaces entries in PlayBuildings.
            foreach (var siteIndex in PlayBuildings.Keys.ToList())
            {
                HarvestPlayBuilding(siteIndex, time);
            }
        }

        /// <summary>
        /// Collects a building's output into gold and returns the amount. The total is the whole
        /// finished cycles plus KeepAmount plus BonusAmount; when all three are zero it returns 0
        /// without opening a lock. The clock restarts at time minus the unfinished part, so a
        /// partial cycle carries over.
        /// </summary>
        public BigInteger HarvestPlayBuilding(int siteIndex, System.DateTime time)
        {
            UcPlayBuilding playBuilding;
            if (!PlayBuildings.TryGetValue(siteIndex, out playBuilding))
                ThrowResultException(ResultCode.InvalidRequest);

            var salePrice_ticks = GetPlayBuildingPureSalePrice(playBuilding, time);
            var salePrice = salePrice_ticks.Item1;
            var remainingTicks = salePrice_ticks.Item2;

            if (salePrice == 0 && playBuilding.KeepAmount.IsZero && playBuilding.BonusAmount.IsZero)
                return 0;

            // Tagged with the building data id for listeners.
            using (new TrackerLock(this, UserContextChangeReason.HarvestPlayBuilding, playBuilding.DataId))
            {
                salePrice += playBuilding.KeepAmount;
                salePrice += playBuilding.BonusAmount;

                if (IncGold(salePrice))
                {
                    var newPlayBuilding = playBuilding.Clone();
                    // With 10 second cycles, 35 seconds elapsed and 4 per cycle, the cycles yield
                    // 12 gold now and leave a remainder of 5 seconds, so work restarts at time
                    // minus 5 seconds.
                    newPlayBuilding.WorkStartTime = new System.DateTime(time.Ticks - remainingTicks);
                    newPlayBuilding.KeepAmount = 0;
                    newPlayBuilding.BonusAmount = 0;
                    newPlayBuilding.TotalProceeds += salePrice;
                    newPlayBuilding.HarvestCount += 1;

                    PlayBuildings[siteIndex] = newPlayBuilding;
                    // Harvested gold also counts toward the chapter's relocation progress.
                    User.ChapterTotalProceeds += salePrice;

                    UpdateQuestValue(MissionType.Harvest, 1, ValueOpType.Add);
                }

                return salePrice;
            }
        }

        /// <summary>
        /// Banks every building's pending output at the given time and replaces only the entries
        /// that KeepPlayBuilding changed. The keys are copied first because entries are replaced
        /// while iterating.
        /// </summary>
        private void KeepAllPlayBuildings(System.DateTime time)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                foreach (var siteIndex in PlayBuildings.Keys.ToList())
                {
                    var newPlayBuilding = PlayBuildings[siteIndex].Clone();
                    if (KeepPlayBuilding(ref newPlayBuilding, time))
                    {
                        PlayBuildings[siteIndex] = newPlayBuilding;
                    }
                }
            }
        }

        /// <summary>
        /// Moves finished cycles into KeepAmount on the given copy and restarts its clock at time
        /// minus the unfinished part; the caller stores the copy when this returns true. A full
        /// building, or one with nothing new and nothing kept, is left alone and returns false.
        /// With isPenalty, only the new output is reduced.
        /// </summary>
        private bool KeepPlayBuilding(ref UcPlayBuilding building, System.DateTime time, bool isPenalty = false)
        {
            if (building.IsFull)
                return false;

            var salePrice_ticks = GetPlayBuildingPureSalePrice(building, time);
            var salePrice = salePrice_ticks.Item1;
            var remainingTicks = salePrice_ticks.Item2;

            if (salePrice == 0)
            {
                if (building.KeepAmount.IsZero)
                    return false;
            }

            if (isPenalty)
                salePrice = GetOfflinePenaltyApplied(salePrice);

            // When time is at or after the work start and no cycle has finished, the remainder
            // equals the whole elapsed span, so the start time stays as it was.
            building.WorkStartTime = new System.DateTime(time.Ticks - remainingTicks);

            if (salePrice > 0)
                building.KeepAmount += salePrice;

            return true;
        }

        /// <summary>
        /// Keeps OfflinePenaltyPercent of the value, truncated: at 70 percent, 1234 becomes 863.
        /// </summary>
        private BigInteger GetOfflinePenaltyApplied(BigInteger value)
        {
            return value * GameConst.Data.OfflinePenaltyPercent / 100;
        }

        /// <summary>
        /// A single step adds one level. A BigLevel step adds the interval and rounds down to a
        /// multiple of it, so with an interval of 10, level 23 goes to 30 and level 30 goes to 40.
        /// The result is capped at MaxUpgradeLevel.
        /// </summary>
        public int GetUpgradeTargetLevel(int level, BuildingUpgradeUnitType unitType)
        {
            int resultLevel = level + (unitType == BuildingUpgradeUnitType.BigLevel ? GameConst.Data.UpgradeBigLevelInterval : 1);
            if (unitType == BuildingUpgradeUnitType.BigLevel)
                resultLevel = resultLevel / GameConst.Data.UpgradeBigLevelInterval * GameConst.Data.UpgradeBigLevelInterval;
            return Math.Min(resultLevel, GameConst.Data.MaxUpgradeLevel);
        }

        /// <summary>
        /// Raises a building toward the target level and pays what the calculator charges for the
        /// levels it grants at the current gold. It is free during the Upgrade tutorial step. A
        /// cost of 0 means not even one level is affordable.
        /// </summary>
        public void UpgradePlayBuilding(int siteIndex, BuildingUpgradeUnitType unitType)
        {
            var playBuilding = GetPlayBuildingFromSiteIndex(siteIndex);
            if (playBuilding == null)
                ThrowResultException(ResultCode.InvalidRequest);

            if (playBuilding.IsMaxUpgradeLevel())
                ThrowResultException(ResultCode.BuildingIsMaxLevelAlready);

            using (new TrackerLock(this, UserContextChangeReason.UpgradePlayBuilding))
            {
                var targetLevel = GetUpgradeTargetLevel(playBuilding.Level, unitType);

                var upgradeCost_level = Calculator.GetTownBuildingUpgradeCostToLevel(playBuilding.Data, playBuilding.Level, targetLevel, User.Gold);
                if (User.TutorialStep != TutorialStep.Upgrade)
                {
                    if (upgradeCost_level.Item1 == 0)
                        ThrowResultException(ResultCode.NotEnoughGold);

                    if (!DecGold(upgradeCost_level.Item1))
                        ThrowResultException(ResultCode.NotEnoughGold);
                }

                var newPlayBuilding = playBuilding.Clone();
                // The output so far is banked at the old level before the level changes.
                KeepPlayBuilding(ref newPlayBuilding, System.DateTime.UtcNow);

                // Item2 is the number of levels actually bought, which may be fewer than the
                // target.
                newPlayBuilding.Level += upgradeCost_level.Item2;
                // A building that was full restarts work now.
                if (newPlayBuilding.IsFull)
                    newPlayBuilding.WorkStartTime = System.DateTime.UtcNow;

                PlayBuildings[siteIndex] = newPlayBuilding;

                var resetSiteKeys = PlayBuildings.Keys.ToList();

                // Upgrading site 0 raises the cycle cap of every building, so the other full
                // buildings restart work now.
                if (siteIndex == 0)
                {
                    foreach (var key in resetSiteKeys)
                    {
                        if (key > 0)
                        {
                            var building = PlayBuildings[key];
                            if (building.IsFull)
                            {
                                var clonedBuilding = building.Clone();
                                clonedBuilding.WorkStartTime = System.DateTime.UtcNow;
                                PlayBuildings[key] = clonedBuilding;
                            }
                        }
                    }
                }

                // TotalLevel and HighestLevel only rise, while SomeLevel is recounted from
                // building levels inside UpdateMissionValue.
                var totalLevel = PlayBuildings.Values.Sum(v => v.Level);
                UpdateQuestValue(MissionType.TotalLevel, totalLevel, ValueOpType.GreaterThan);
                UpdateQuestValue(MissionType.HighestLevel, newPlayBuilding.Level, ValueOpType.GreaterThan);
                UpdateQuestValue(MissionType.SomeLevel, upgradeCost_level.Item2, ValueOpType.Add);
                UpdateAchievement(AchievementType.HighestLevel, newPlayBuilding.Level, ValueOpType.GreaterThan);
            }
        }

        /// <summary>
        /// Grants minutes of production to every building as BonusAmount, counting whole cycles
        /// only: 60 minutes at 25 seconds per cycle gives 144 cycles times proceeds. The work clock
        /// and KeepAmount are untouched, and every placed building needs a BuildingStat.
        /// </summary>
        private void AddPlayBuildingTimeAll(int minutes)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var offsetTimeSpan = new TimeSpan(0, minutes, 0);
                foreach (var key in PlayBuildings.Keys.ToList())
                {
                    var playBuilding = PlayBuildings[key];
                    var evGrade = GetBuildingStat(playBuilding.DataId).EvGrade;
                    var productTime = Calculator.GetTownBuildingProductTime(playBuilding.Data, evGrade);
                    var proceeds = Calculator.GetTownBuildingProceeds(playBuilding.Data, playBuilding.Level, evGrade);

                    TimeSpan workTimeSpan;
                    workTimeSpan = TimeSpan.FromSeconds(productTime);

                    // Integer tick division drops any partial cycle.
                    var keepAmount = (BigInteger)(offsetTimeSpan.Ticks / workTimeSpan.Ticks) * proceeds;

                    PlayBuildings[key] = new UcPlayBuilding
                    {
                        DataId = playBuilding.DataId,
                        Level = playBuilding.Level,
                        WorkStartTime = playBuilding.WorkStartTime,
                        KeepAmount = playBuilding.KeepAmount,
                        BonusAmount = playBuilding.BonusAmount + keepAmount,
                        TotalProceeds = playBuilding.TotalProceeds,
                        HarvestCount = playBuilding.HarvestCount,
                    };
                }
            }
        }

        /// <summary>
        /// Kept plus pending output of an unlocked site's building, without BonusAmount; the site
        /// must hold a building.
        /// </summary>
        public BigInteger GetPlayBuildingSalePrice(int siteIndex, System.DateTime time)
        {
            var playBuilding = GetPlayBuildingFromSiteIndex(siteIndex);

            var salePrice_diff_ticks = GetPlayBuildingPureSalePrice(playBuilding, time);

            return playBuilding.KeepAmount + salePrice_diff_ticks.Item1;
        }

        /// <summary>
        /// Returns the gold of the whole cycles finished between the work start and time, plus the
        /// ticks of the unfinished cycle. A full building yields (0, 0), and a time before the work
        /// start counts as no elapsed time.
        /// </summary>
        private Tuple<BigInteger, long> GetPlayBuildingPureSalePrice(UcPlayBuilding playBuilding, System.DateTime time)
        {
            if (playBuilding.IsFull)
                return Tuple.Create<BigInteger, long>(BigInteger.Zero, 0);

            var evGrade = GetBuildingStat(playBuilding.DataId).EvGrade;
            var productTime = Calculator.GetTownBuildingProductTime(playBuilding.Data, evGrade);
            var proceeds = Calculator.GetTownBuildingProceeds(playBuilding.Data, playBuilding.Level, evGrade);

            TimeSpan workTimeSpan;
            workTimeSpan = TimeSpan.FromSeconds(productTime);

            var timeSpan = time - playBuilding.WorkStartTime;
            if (TimeSpan.Zero > timeSpan)
                timeSpan = TimeSpan.Zero;

            // With 35 seconds elapsed and 10 second cycles, this gives 3 cycles and 5 seconds of
            // remainder, in ticks.
            var timeSpanTicks = timeSpan.Ticks / workTimeSpan.Ticks;
            var remainingTicks = timeSpan.Ticks % workTimeSpan.Ticks;

            return Tuple.Create<BigInteger, long>(timeSpanTicks * proceeds, remainingTicks);
        }

        /// <summary>
        /// Sums the upgrade cost of levels 1 to the current level and returns RefundPercent of the
        /// sum; costs of 100, 150 and 200 at 50 percent give 225. The site must be unlocked and
        /// hold a building.
        /// </summary>
        public BigInteger GetPlayBuildingRefund(int siteIndex)
        {
            var playBuilding = GetPlayBuildingFromSiteIndex(siteIndex);

            var totalGoldUsed = System.Numerics.BigInteger.Zero;
            for (var i = 1; i <= playBuilding.Level; ++i)
            {
                totalGoldUsed += Calculator.GetTownBuildingUpgradeCost(playBuilding.Data, i);
            }
            return (totalGoldUsed * GameConst.Data.RefundPercent) / 100;
        }

        /// <summary>
        /// Attaches the site's buff when every condition matches: Town against the current town,
        /// Building against the building on the site, and BuildingGroupType against that building's
        /// group. Condition types not listed here do not block. A site buff must have conditions,
        /// or the action fails. This must run after the building is placed, since it reads
        /// PlayBuildings at the site.
        /// </summary>
        private void AttachTownSiteBuff(int siteIndex, int buildingDataId)
        {
            var playSite = PlaySites[siteIndex];
            if (playSite.BuffId == 0)
                return;

            var data = BuffData.Table.TryGet(playSite.BuffId);

            if (data.Conditions == null)
                ThrowResultException(ResultCode.InternalError);

            bool matched = true;
            foreach (BuffCondition condition in data.Conditions)
            {
                switch (condition.Type)
                {
                    case BuffConditionType.Town:
                        if (condition.DataIdValue != PlayTown.DataId)
                            matched = false;
                        break;
                    case BuffConditionType.Building:
                        if (condition.DataIdValue != PlayBuildings[siteIndex].DataId)
                            matched = false;
                        break;
                    case BuffConditionType.BuildingGroupType:
                        if (condition.BuildingGroupType != PlayBuildings[siteIndex].Data.GroupType)
                            matched = false;
                        break;
                }

                if (!matched)
                    break;
            }

            if (!matched)
                return;

            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                // Keyed by the site data id with grade 0, and the building id recorded as a
                // Building condition value; a second buff under the same key fails the action.
                if (!AttachBuff(data.Id, playSite.DataId, 0, BuffConditionType.Building, buildingDataId.ToString()))
                    ThrowResultException(ResultCode.InvalidRequest);
            }
        }

        /// <summary>
        /// Detaches the buff keyed by the site's data id; an unknown site or an absent buff changes
        /// nothing.
        /// </summary>
        private void DetachTownSiteBuff(int siteIndex)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                UcPlaySite site;
                if (PlaySites.TryGetValue(siteIndex, out site))
                {
                    DetachBuff(site.DataId);
                }
            }
        }

        /// <summary>
        /// Records whether a town photo was taken; relocation saves an album only for Shoot.
        /// </summary>
        public void RequestPhoto(bool isShoot)
        {
            using (new TrackerLock(this, UserContextChangeReason.RequestPhoto))
            {
                PlayTown.PhotoState = isShoot ? TownPhotoState.Shoot : TownPhotoState.NotShoot;
            }
        }

        /// <summary>
        /// Grants bonus gold when the player returns. It needs a recorded logout and a last login
        /// at or after the chapter start. The bonus may not exceed the total kept and pending
        /// output of all buildings right now, and that output itself is not consumed.
        /// </summary>
        public void DoubleChance(BigInteger bonusProceeds)
        {
            if (User.LastLogoutTime == DateTime.MinValue)
                ThrowResultException(ResultCode.InvalidRequest);

            // 해당 마을에 첫 로그인이여야만 한다.
            if (User.LastLoginTime < User.ChapterStartTime)
                ThrowResultException(ResultCode.InvalidRequest);

            var totalSalePrice = BigInteger.Zero;
            foreach (var siteIndex in PlayBuildings.Keys)
            {
                totalSalePrice += GetPlayBuildingSalePrice(siteIndex, DateTime.UtcNow);
            }

            if (totalSalePrice < bonusProceeds)
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.DoubleChance))
            {
                IncGold(bonusProceeds);
            }
        }

        /// <summary>
        /// Town flags are bits in PlayTown.TownFlag, and setting a flag that is already set is
        /// rejected.
        /// </summary>
        public void AddTownFlag(TownFlag flag)
        {
            if ((PlayTown.TownFlag & (int)flag) != 0)
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.AddTownFlag))
            {
                PlayTown.TownFlag |= (int)flag;
            }
        }

        /// <summary>
        /// Applies a gold amount to gold-goal missions: the town quest mission when it is running
        /// with a gold goal, and each unfinished time quest mission with a gold goal. GreaterThan
        /// only raises, Add accumulates and Set overwrites. A town mission that completes moves its
        /// quest to Rewarding, and the time quest does the same once every assigned mission is
        /// complete. UpdateTimeQuest then checks the timer.
        /// </summary>
        private void UpdateQuestGoldTypeValue(BigInteger goldDelta, ValueOpType opType)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                bool isChanged = false;

                if (TownQuest.State == QuestState.Doing && TownQuestMission.GoalGold > 0)
                {
                    switch (opType)
                    {
                        case ValueOpType.GreaterThan:
                            if (TownQuestMission.DeltaGold < goldDelta)
                            {
                                TownQuestMission.DeltaGold = goldDelta;
                                isChanged = true;
                            }
                            break;
                        case ValueOpType.Add:
                            TownQuestMission.DeltaGold += goldDelta;
                            isChanged = true;
                            break;
                        case ValueOpType.Set:
                            TownQuestMission.DeltaGold = goldDelta;
                            isChanged = true;
                            break;
                    }

                    if (isChanged && TownQuestMission.IsComplete)
                        CompleteTownQuest();
                }

                if (TimeQuest.State == QuestState.Doing)
                {
                    // Counts the assigned missions and the completed ones; with no assigned
                    // mission, both counts are zero and the quest is treated as complete.
                    var complete = 0;
                    var maxValue = 0;

                    foreach (var mission in TimeQuestMissions())
                    {
                        if (mission.DataId != 0)
                        {
                            maxValue++;

                            if (mission.IsComplete)
                            {
                                ++complete;
                                continue;
                            }

                            if (mission.GoalGold > 0)
                            {
                                switch (opType)
                                {
                                    case ValueOpType.GreaterThan:
                                        if (mission.DeltaGold < goldDelta)
                                        {
                                            mission.DeltaGold = goldDelta;
                                            isChanged = true;
                                        }
                                        break;
                                    case ValueOpType.Add:
                                        mission.DeltaGold += goldDelta;
                                        isChanged = true;
                                        break;
                                    case ValueOpType.Set:
                                        mission.DeltaGold = goldDelta;
                                        isChanged = true;
                                        break;
                                }

                                if (isChanged && mission.IsComplete)
                                    ++complete;
                            }
                        }
                    }

                    if (complete == maxValue)
                        CompleteTimeQuest();
                }

                UpdateTimeQuest();
            }
        }

        /// <summary>
        /// Routes an event to the town quest mission and to each time quest mission; gold mission
        /// types go through the gold path instead. refIssueValue lets a mission bound to one issue
        /// value ignore events about others. A completed town mission moves its quest to Rewarding,
        /// all assigned time missions complete do the same for the time quest, and the timer is
        /// checked last.
        /// </summary>
        private void UpdateQuestValue(MissionType type, int value, ValueOpType opType, int refIssueValue = 0)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (type == MissionType.FixedGold ||
                    type == MissionType.PercentGold)
                {
                    UpdateQuestGoldTypeValue(value, opType);
                    return;
                }

                // 마을 퀘스트
                if (TownQuest.State == QuestState.Doing)
                {
                    // The current mission row is found by the town quest id and the mission's
                    // index.
                    var missionData = QuestData.Table.GetMissionData(TownQuest.DataId, TownQuestMission.Index);
                    if (UpdateMissionValue(missionData, TownQuestMission, type, value, opType, refIssueValue))
                    {
                        if (TownQuestMission.IsComplete)
                            CompleteTownQuest();
                    }
                }

                // 시간형 퀘스트
                if (TimeQuest.State == QuestState.Doing)
                {
                    var complete = 0;
                    var maxValue = 0;

                    var timeQuestData = QuestData.Table.TryGet(TimeQuest.DataId);
                    foreach (var mission in TimeQuestMissions())
                    {
                        if (mission.DataId != 0)
                        {
                            maxValue++;

                            if (mission.IsComplete)
                            {
                                ++complete;
                                continue;
                            }

                            // Each time mission's row is taken from the quest's mission list using
                            // the mission's index as position.
                            var missionData = timeQuestData.MissionList[mission.Index];
                            if (UpdateMissionValue(missionData, mission, type, value, opType, refIssueValue) && mission.IsComplete)
                                ++complete;
                        }
                    }

                    if (complete == maxValue)
                        CompleteTimeQuest();
                }

                UpdateTimeQuest();
            }
        }

        /// <summary>
        /// Applies an event to one mission if its type matches and returns whether the delta
        /// changed. SomeLevel ignores the value, counts buildings at or above GoalValue2 and only
        /// raises. SpecificAdviserTalking adds one when the value equals GoalValue2. Other types
        /// use the operator.
        /// </summary>
        private bool UpdateMissionValue(MissionData missionData, TrackableUcQuestMission mission, MissionType type, int value, ValueOpType opType, int refIssueValue)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                bool isChanged = false;
                if (missionData.Type == type)
                {
                    // 건물레벨이 GoalValue2 이상인 건물을 GoalValue1 만큼 짓기.
                    if (type == MissionType.SomeLevel)
                    {
                        // With GoalValue2 at 5 and levels 3, 5 and 8, the count is 2.
                        int someLevelCount = 0;
                        foreach (var playBuilding in PlayBuildings.Values)
                        {
                            if (playBuilding.Level >= missionData.GoalValue2)
                                someLevelCount++;
                        }

                        if (mission.DeltaValue < someLevelCount)
                        {
                            mission.DeltaValue = someLevelCount;
                            isChanged = true;
                        }
                    }
                    // 특정 어드바이저의 대화 시 보상 선택
                    else if (type == MissionType.SpecificAdviserTalking)
                    {
                        if (missionData.GoalValue2 == value)
                        {
                            mission.DeltaValue += 1;
                            isChanged = true;
                        }
                    }
                    else
                    {
                        //mission에서 사용하는 범용변수의 용도가 달라질 경우.
                        if (mission.IssueValue != 0 && mission.IssueValue != refIssueValue)
                            return false;

                        // Before this point, a mission with a non-zero IssueValue rejects events
                        // whose refIssueValue differs, while a zero IssueValue accepts every
                        // event.
                        switch (opType)
                        {
                            case ValueOpType.GreaterThan:
                                if (mission.DeltaValue < value)
                                {
                                    mission.DeltaValue = value;
                                    isChanged = true;
                                }
                                break;
                            case ValueOpType.Add:
                                mission.DeltaValue += value;
                                isChanged = true;
                                break;
                            case ValueOpType.Set:
                                mission.DeltaValue = value;
                                isChanged = true;
                                break;
                        }
                    }
                }

                return isChanged;
            }
        }

        /// <summary>
        /// Called when a quest is accepted, so that missions measured by current state start from
        /// it: total level, highest level, SomeLevel counts, highest building grade, special site
        /// matches, seated advisers and an active totem buff. Missions that already meet their goal
        /// complete at once. It reads the mission rows of the town mission and all three time
        /// missions, so each row must resolve.
        /// </summary>
        private void UpdateAlreadyCompleteQuest()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                // 건물 레벨 총합이 목표인 퀘스트 체크.
                var townQuestData = QuestData.Table.GetMissionData(TownQuest.DataId, TownQuestMission.Index);
                var timeQuestData0 = QuestData.Table.GetMissionData(TimeQuest.DataId, TimeQuestMission0.Index);
                var timeQuestData1 = QuestData.Table.GetMissionData(TimeQuest.DataId, TimeQuestMission1.Index);
                var timeQuestData2 = QuestData.Table.GetMissionData(TimeQuest.DataId, TimeQuestMission2.Index);

                if (townQuestData.Type == MissionType.TotalLevel ||
                    timeQuestData0.Type == MissionType.TotalLevel ||
                    timeQuestData1.Type == MissionType.TotalLevel ||
                    timeQuestData2.Type == MissionType.TotalLevel)
                {
                    // Overwrites the delta of every mission of this type with the current sum.
                    var totalLevel = PlayBuildings.Values.Sum(v => v.Level);
                    if (townQuestData.Type == MissionType.TotalLevel)
                        TownQuestMission.DeltaValue = totalLevel;

                    if (timeQuestData0.Type == MissionType.TotalLevel)
                        TimeQuestMission0.DeltaValue = totalLevel;

                    if (timeQuestData1.Type == MissionType.TotalLevel)
                        TimeQuestMission1.DeltaValue = totalLevel;

                    if (timeQuestData2.Type == MissionType.TotalLevel)
                        TimeQuestMission2.DeltaValue = totalLevel;
                }

                // 건물 레벨이 목표건 퀘스트 체크.
                if (townQuestData.Type == MissionType.HighestLevel ||
                    timeQuestData0.Type == MissionType.HighestLevel ||
                    timeQuestData1.Type == MissionType.HighestLevel ||
                    timeQuestData2.Type == MissionType.HighestLevel ||
                    townQuestData.Type == MissionType.SomeLevel ||
                    timeQuestData0.Type == MissionType.SomeLevel ||
                    timeQuestData1.Type == MissionType.SomeLevel ||
                    timeQuestData2.Type == MissionType.SomeLevel)
                {
                    // Pooled list of the current building levels, released after use; the helper
                    // leaves missions of other types at their current delta.
                    var buildingLevelList = ListPool<int>.Get();
                    foreach (var playBuilding in PlayBuildings.Values)
                    {
                        buildingLevelList.Add(playBuilding.Level);
                    }

                    TownQuestMission.DeltaValue = GetBuildingLevelMissionDelta(TownQuestMission, townQuestData, buildingLevelList);
                    TimeQuestMission0.DeltaValue = GetBuildingLevelMissionDelta(TimeQuestMission0, timeQuestData0, buildingLevelList);
                    TimeQuestMission1.DeltaValue = GetBuildingLevelMissionDelta(TimeQuestMission1, timeQuestData1, buildingLevelList);
                    TimeQuestMission2.DeltaValue = GetBuildingLevelMissionDelta(TimeQuestMission2, timeQuestData2, buildingLevelList);

                    ListPool<int>.Release(buildingLevelList);
                }

                if (townQuestData.Type == MissionType.HighestBuildingEv ||
                    timeQuestData0.Type == MissionType.HighestBuildingEv ||
                    timeQuestData1.Type == MissionType.HighestBuildingEv ||
                    timeQuestData2.Type == MissionType.HighestBuildingEv)
                {
                    // Highest grade across all owned building stats.
                    var highestEvGrade = BuildingStats.Values.Max(s => s.EvGrade);
                    TownQuestMission.DeltaValue = GetHighestBuildingEvMissionDelta(TownQuestMission, townQuestData, highestEvGrade);
                    TimeQuestMission0.DeltaValue = GetHighestBuildingEvMissionDelta(TimeQuestMission0, timeQuestData0, highestEvGrade);
                    TimeQuestMission1.DeltaValue = GetHighestBuildingEvMissionDelta(TimeQuestMission1, timeQuestData1, highestEvGrade);
                    TimeQuestMission2.DeltaValue = GetHighestBuildingEvMissionDelta(TimeQuestMission2, timeQuestData2, highestEvGrade);
                }

                if (townQuestData.Type == MissionType.AllSpecialSiteMatchBuilding ||
                    timeQuestData0.Type == MissionType.AllSpecialSiteMatchBuilding ||
                    timeQuestData1.Type == MissionType.AllSpecialSiteMatchBuilding ||
                    timeQuestData2.Type == MissionType.AllSpecialSiteMatchBuilding)
                {
                    CheckAllSpecialSiteMatchBuildingForQuestMission();
                }

                if (townQuestData.Type == MissionType.AssignAdviser ||
                    timeQuestData0.Type == MissionType.AssignAdviser ||
                    timeQuestData1.Type == MissionType.AssignAdviser ||
                    timeQuestData2.Type == MissionType.AssignAdviser)
                {
                    UpdateQuestValue(MissionType.AssignAdviser, AssignedAdvisers.Count, ValueOpType.Set);
                }

                if (townQuestData.Type == MissionType.Totem ||
                    timeQuestData0.Type == MissionType.Totem ||
                    timeQuestData1.Type == MissionType.Totem ||
                    timeQuestData2.Type == MissionType.Totem)
                {
                    // When the buff id that the provider gives for the town's ground is active,
                    // the Totem mission gets one count.
                    var townData = TownData.Table.TryGet(PlayTown.DataId);
                    var buffId = _townSiteDataIdProvider.GetTotemBuffDataId(townData.GroundDataId);
                    if (Buffs.Values.Any(v => v.DataId == buffId))
                        UpdateQuestValue(MissionType.Totem, 1, ValueOpType.Add);
                }

                // 이미 완료되어 있었다면 즉시 퀘스트 완료를 처리.
                if (TownQuest.State == QuestState.Doing && TownQuestMission.IsComplete)
                    CompleteTownQuest();

                if (TimeQuest.State == QuestState.Doing && IsTimeQuestAllComplete)
                    CompleteTimeQuest();
            }
        }

        /// <summary>
        /// HighestLevel takes the top building level and SomeLevel counts buildings at or above
        /// GoalValue2; other types keep their delta.
        /// </summary>
        private int GetBuildingLevelMissionDelta(TrackableUcQuestMission mission, MissionData missionData, List<int> buildingLevelList)
        {
            if (missionData.Type == MissionType.HighestLevel)
                return buildingLevelList.Max();
            else if (missionData.Type == MissionType.SomeLevel)
                return buildingLevelList.Count(lv => lv >= missionData.GoalValue2);
            return mission.DeltaValue;
        }

        /// <summary>
        /// Returns the given grade for HighestBuildingEv missions and the mission's own delta
        /// otherwise.
        /// </summary>
        private int GetHighestBuildingEvMissionDelta(TrackableUcQuestMission mission, MissionData missionData, int highestBuildingEv)
        {
            if (missionData.Type == MissionType.HighestBuildingEv)
                return highestBuildingEv;
            return mission.DeltaValue;
        }

        /// <summary>
        /// Same pattern for HighestAdviserEv missions.
        /// </summary>
        private int GetHighestAdviserEvMissionDelta(TrackableUcQuestMission mission, MissionData missionData, int highestAdviserEv)
        {
            if (missionData.Type == MissionType.HighestAdviserEv)
                return highestAdviserEv;
            return mission.DeltaValue;
        }

        /// <summary>
        /// Counts a shop action toward Shop missions.
        /// </summary>
        public void UpdateShopQuest()
        {
            using (new TrackerLock(this, UserContextChangeReason.UpdateShopQuest))
            {
                UpdateQuestValue(MissionType.Shop, 1, ValueOpType.Add);
            }
        }

        /// <summary>
        /// Lifetime purchase count, 0 when the product was never bought.
        /// </summary>
        public int GetPurchasedShopProductCount(ShopProductData data)
        {
            UcPurchasedShopProductCount count;
            if (PurchasedShopProductCounts.TryGetValue(data.Id, out count))
            {
                return count.Count;
            }

            return 0;
        }

        public ResultCode IsPurchaseAvailable(ShopProductData data)
        {
            return IsPurchaseAvailable(data, DateTime.UtcNow);
        }

        /// <summary>
        /// Returns the first rule the purchase breaks, or None. The rules are, in order: lifetime
        /// limit, minimum chapter, hours since registration, sale window, daily or weekly limit, ad
        /// interval, and whether the town on sale is already owned. A zero or MinValue field
        /// switches its rule off.
        /// </summary>
        public ResultCode IsPurchaseAvailable(ShopProductData data, DateTime now)
        {
            if (data.PurchaseLimitCount > 0 && GetPurchasedShopProductCount(data) >= data.PurchaseLimitCount)
                return ResultCode.PurchaseCountExceeded;

            if (data.ChapterLimit > 0 && User.Chapter < data.ChapterLimit)
                return ResultCode.InvalidRequest;

            // 회원가입 이후로 limit시간이 존재하는 체크 로직.
            if (data.RegisterTimeLimit > 0 && now > User.RegisterTime + TimeSpan.FromHours(data.RegisterTimeLimit))
                return ResultCode.InvalidRequest;

            // 판매 시작일시 제한 체크로직.
            if (data.SellStartTime != DateTime.MinValue && now < data.SellStartTime)
                return ResultCode.InvalidRequest;

            // 판매 종료일시 제한 체크로직.
            if (data.SellEndTime != DateTime.MinValue && now > data.SellEndTime)
                return ResultCode.InvalidRequest;

            if (data.PurchaseDailyLimitCount > 0 || data.PurchaseWeeklyLimitCount > 0)
            {
                // The same count is compared with whichever periodic limit is set.
                int count = GetPeriodicShopPurchaseCount(data, now);
                if ((data.PurchaseDailyLimitCount > 0 && count >= data.PurchaseDailyLimitCount) ||
                    (data.PurchaseWeeklyLimitCount > 0 && count >= data.PurchaseWeeklyLimitCount))
                {
                    return ResultCode.PurchaseCountExceeded;
                }
            }

            // Blocked while now is before the time stored under the product id in TimeValues.
            if (data.AdsInterval > 0 && now < GetTimeValue(data.Id))
                return ResultCode.InvalidRequest;

            if (data.TownDataId > 0 && TownStats.ContainsKey(data.TownDataId))
                return ResultCode.InvalidRequest;

            return ResultCode.None;
        }

        // blueprint일 경우에는 gacha해서 뽑힌 리스트가 필요.
        private void HandlePurchase(ShopProductData data, List<BlueprintGachaResult> blueprintGachaResultList = null)
        {
            // gem을 추가/소비하는 로직.
            if (data.GemPrice > 0 && !DecGem(data.GemPrice))
                ThrowResultException(ResultCode.NotEnoughGem);

            // HandlePurchase charges before it grants: first the gem price, then the point price,
            // each failing the whole purchase when short. It then grants gems, points and tickets,
            // adds the town, applies blueprints, adviser levels, a buff and game time, marks the
            // offer slots, and updates the counters that IsPurchaseAvailable reads.
            if (data.PointPrice > 0 && !DecPoint(data.PointPrice))
                ThrowResultException(ResultCode.NotEnoughPoint);

            if (data.Gem > 0)
                IncGem(data.Gem);

            if (data.Point > 0)
                IncPoint(data.Point);

            if (data.BasicTicket > 0)
                IncBasicTicket(data.BasicTicket);

            if (data.SpecialTicket > 0)
                IncSpecialTicket(data.SpecialTicket);

            // 도시를 구매하는 로직.
            if (data.TownDataId > 0 && !AddTownStat(data.TownDataId))
                ThrowResultException(ResultCode.TownAlreadyOwned);

            // Grants blueprint pieces for one product entry and skips empty entries. A Blueprint
            // product must be one of the three offered slots. When the caller supplied a result
            // list, the grade and pieces before and after are added to it.
            Action<int, int> evBlueprint = (dataId, addCount) =>
            {
                if (dataId <= 0 || addCount <= 0)
                    return;

                // blueprint product에 들어온 건물이 아니면 예외 처.(이전에 뭐 구매해서 안먹히는 케이스 방지)
                if (data.Category == ShopCategoryType.Blueprint &&
                    User.ShopBlueprintProductId0 != data.Id &&
                    User.ShopBlueprintProductId1 != data.Id &&
                    User.ShopBlueprintProductId2 != data.Id)
                {
                    ThrowResultException(ResultCode.InvalidRequest);
                }

                var result = blueprintGachaResultList != null ?
                    new BlueprintGachaResult() : null;

                if (result != null)
                {
                    result.DataId = dataId;
                    UcBuildingStat buildingStat;
                    if (BuildingStats.TryGetValue(dataId, out buildingStat))
                    {
                        result.OldEvGrade = buildingStat.EvGrade;
                        result.OldEvPieceCount = buildingStat.EvPieceCount;
                    }
                }

                // The count is at least 1 here, since counts below 1 already returned above.
                var newAddCount = Math.Max(addCount, 1);
                UcBuildingStat newBuildingStat;
                // Null means the building is owned, so the pieces are added to it instead.
                newBuildingStat = AddBuildingStat(dataId, newAddCount);

                if (newBuildingStat == null)
                {
                    newBuildingStat = AddBuildingStatEvPiece(dataId, newAddCount);
                    if (newBuildingStat == null)
                        ThrowResultException(ResultCode.InternalError);
                }

                if (result != null)
                {
                    result.NewEvGrade = newBuildingStat.EvGrade;
                    result.NewEvPieceCount = newBuildingStat.EvPieceCount;
                    blueprintGachaResultList.Add(result);
                }
            };

            // The three blueprint entries of the product are applied in turn.
            evBlueprint(data.TownBuildingDataId0, data.TownBuildingCount0);
            evBlueprint(data.TownBuildingDataId1, data.TownBuildingCount1);
            evBlueprint(data.TownBuildingDataId2, data.TownBuildingCount2);

            // Adds adviser levels for one product entry; an Adviser product must be one of the
            // three offered slots.
            Action<int, int> adviserStat = (dataId, addCount) =>
            {
                if (dataId <= 0 || addCount <= 0)
                    return;

                // adviser product에 들어온 건물이 아니면 예외 처.(이전에 뭐 구매해서 안먹히는 케이스 방지)
                if (data.Category == ShopCategoryType.Adviser &&
                    User.ShopAdviserProductId0 != data.Id &&
                    User.ShopAdviserProductId1 != data.Id &&
                    User.ShopAdviserProductId2 != data.Id)
                {
                    ThrowResultException(ResultCode.InvalidRequest);
                }

                bool isNew;
                bool isGradeUp;
                AddAdviserStat(dataId, addCount, out isNew, out isGradeUp);
            };

            // The three adviser entries of the product are applied in turn.
            adviserStat(data.AdviserDataId0, data.AdviserCount0);
            adviserStat(data.AdviserDataId1, data.AdviserCount1);
            adviserStat(data.AdviserDataId2, data.AdviserCount2);

            // Every shop buff uses dependent id 0, so buying a buff while another shop buff is
            // active fails the purchase.
            if (data.BuffDataId > 0 && !AttachBuff(data.BuffDataId, 0, 0))
                ThrowResultException(ResultCode.InternalError);

            if (data.GameTime > 0)
                AddPlayBuildingTimeAll(data.GameTime);

            // A bought offer slot is negated to mark it sold, and when this purchase sells the
            // last positive slot the list is rerolled. With slots 11, -12 and 0, buying 11 leaves
            // -11, -12 and 0, so a new list is drawn.
            if (data.Category == ShopCategoryType.Adviser)
            {
                // 이전에도 하나도 없으면 갱신해준다.
                var before = User.ShopAdviserProductId0 <= 0 && User.ShopAdviserProductId1 <= 0 && User.ShopAdviserProductId2 <= 0;

                if (User.ShopAdviserProductId0 == data.Id)
                    User.ShopAdviserProductId0 *= -1;

                if (User.ShopAdviserProductId1 == data.Id)
                    User.ShopAdviserProductId1 *= -1;

                if (User.ShopAdviserProductId2 == data.Id)
                    User.ShopAdviserProductId2 *= -1;

                var after = User.ShopAdviserProductId0 <= 0 && User.ShopAdviserProductId1 <= 0 && User.ShopAdviserProductId2 <= 0;
                if (!before && after)
                    RefreshShopAdviserList();
            }

            if (data.Category == ShopCategoryType.Blueprint)
            {
                // 이전에도 하나도 없으면 갱신해준다.
                var before = User.ShopBlueprintProductId0 <= 0 && User.ShopBlueprintProductId1 <= 0 && User.ShopBlueprintProductId2 <= 0;

                if (User.ShopBlueprintProductId0 == data.Id)
                    User.ShopBlueprintProductId0 *= -1;

                if (User.ShopBlueprintProductId1 == data.Id)
                    User.ShopBlueprintProductId1 *= -1;

                if (User.ShopBlueprintProductId2 == data.Id)
                    User.ShopBlueprintProductId2 *= -1;

                var after = User.ShopBlueprintProductId0 <= 0 && User.ShopBlueprintProductId1 <= 0 && User.ShopBlueprintProductId2 <= 0;
                if (!before && after)
                    RefreshShopBlueprintList();
            }

            // Lifetime count, kept only for products with a lifetime limit.
            if (data.PurchaseLimitCount > 0)
            {
                if (PurchasedShopProductCounts.ContainsKey(data.Id))
                {
                    var dataCount = PurchasedShopProductCounts[data.Id].Count;
                    PurchasedShopProductCounts[data.Id] = new UcPurchasedShopProductCount { Count = dataCount + 1 };
                }
                else
                {
                    PurchasedShopProductCounts.Add(data.Id, new UcPurchasedShopProductCount { Count = 1 });
                }
            }

            if (data.PurchaseDailyLimitCount > 0 || data.PurchaseWeeklyLimitCount > 0)
            {
                IncPeriodicShopPurchaseCount(data);
            }

            // Stamps the purchase time under the product id for the ad interval rule.
            if (data.AdsInterval > 0)
                SetTimeValue(data.Id, DateTime.UtcNow);

            // Only Blueprint and Special products with an IapProductId count toward these totals.
            if (data.Category == ShopCategoryType.Blueprint && !string.IsNullOrEmpty(data.IapProductId))
            {
                User.TotalShopBlueprintBuy++;
            }

            if (data.Category == ShopCategoryType.Special && !string.IsNullOrEmpty(data.IapProductId))
            {
                User.TotalShopPromotionBuy++;
            }

            if (data.GameTime > 0)
                UpdateQuestValue(MissionType.GameTimeUse, 1, ValueOpType.Add);
        }

        /// <summary>
        /// Checks availability outside the lock, then applies the purchase under a lock tagged with
        /// the product id; a failure inside rolls back everything already applied.
        /// </summary>
        public void BuyShopProduct(ShopProductData data, List<BlueprintGachaResult> blueprintGachaResultList = null)
        {
            var result = IsPurchaseAvailable(data);
            if (result != ResultCode.None)
                ThrowResultException(result);

            using (new TrackerLock(this, UserContextChangeReason.BuyShopProduct, data.Id))
            {
                HandlePurchase(data, blueprintGachaResultList);
            }
        }

        /// <summary>
        /// Returns the next refresh boundary after lastRefreshTime by rounding the hour up to a
        /// multiple of ShopAdviserRefreshInterval. With an interval of 6, 13:20 gives 18:00 the
        /// same day, 22:10 gives 24, which becomes 00:00 of the next day, and exactly 12:00 gives
        /// 12:00 itself.
        /// </summary>
        public DateTime GetShopAdviserNextTime(DateTime lastRefreshTime)
        {
            var nextHour = MathfZ.CeilToInt((float)lastRefreshTime.TimeOfDay.TotalHours / GameConst.Data.ShopAdviserRefreshInterval) * GameConst.Data.ShopAdviserRefreshInterval;
            var nextTimeOfDay = new DateTime(lastRefreshTime.Year, lastRefreshTime.Month, lastRefreshTime.Day, nextHour < 24 ? nextHour : 0, 0, 0);
            if (nextHour == 24)
                nextTimeOfDay = nextTimeOfDay.AddDays(1);
            return nextTimeOfDay;
        }

        /// <summary>
        /// Same rule, using ShopBlueprintRefreshInterval.
        /// </summary>
        public DateTime GetShopBlueprintNextTime(DateTime lastRefreshTime)
        {
            var nextHour = MathfZ.CeilToInt((float)lastRefreshTime.TimeOfDay.TotalHours / GameConst.Data.ShopBlueprintRefreshInterval) * GameConst.Data.ShopBlueprintRefreshInterval;
            var nextTimeOfDay = new DateTime(lastRefreshTime.Year, lastRefreshTime.Month, lastRefreshTime.Day, nextHour < 24 ? nextHour : 0, 0, 0);
            if (nextHour == 24)
                nextTimeOfDay = nextTimeOfDay.AddDays(1);
            return nextTimeOfDay;
        }

        /// <summary>
        /// Rerolls the adviser offers and stamps now once the boundary after the last refresh has
        /// passed; otherwise no change is recorded and nothing is reported.
        /// </summary>
        public void UpdateShopAdviser()
        {
            using (new TrackerLock(this, UserContextChangeReason.UpdateShopAdviser))
            {
                if (GetShopAdviserNextTime(GetShopAdviserLastRefreshTime()) < DateTime.UtcNow)
                {
                    RefreshShopAdviserList();
                    SetShopAdviserLastRefreshTime(DateTime.UtcNow);
                }
            }
        }

        /// <summary>
        /// Paid reroll. The refresh time is not stamped, so the timed schedule stays unchanged.
        /// </summary>
        public void RefreshShopAdviser()
        {
            using (new TrackerLock(this, UserContextChangeReason.RefreshShopAdviser))
            {
                if (!DecGem(GameConst.Data.ShopAdviserRefreshGem))
                    ThrowResultException(ResultCode.NotEnoughGem);

                RefreshShopAdviserList();
            }
        }

        public void UpdateShopBlueprint()
        {
            using (new TrackerLock(this, UserContextChangeReason.UpdateShopBlueprint))
            {
                if (GetShopBlueprintNextTime(GetShopBlueprintLastRefreshTime()) < DateTime.UtcNow)
                {
                    RefreshShopBlueprintList();
                    SetShopBlueprintLastRefreshTime(DateTime.UtcNow);
                }
            }
        }

        public void RefreshShopBlueprint()
        {
            using (new TrackerLock(this, UserContextChangeReason.RefreshShopBlueprint))
            {
                if (!DecGem(GameConst.Data.ShopBlueprintRefreshGem))
                    ThrowResultException(ResultCode.NotEnoughGem);

                RefreshShopBlueprintList();
            }
        }

        /// <summary>
        /// Draws up to three random Adviser products; slots without a product are set to 0.
        /// </summary>
        private void RefreshShopAdviserList()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var productList = ShopProductData.Table.GetRandomDataByCategory(ShopCategoryType.Adviser, 3);

                User.ShopAdviserProductId0 = productList.Count > 0 ? productList[0].Id : 0;
                User.ShopAdviserProductId1 = productList.Count > 1 ? productList[1].Id : 0;
                User.ShopAdviserProductId2 = productList.Count > 2 ? productList[2].Id : 0;
            }
        }

        /// <summary>
        /// Picks blueprint offer ids for the current chapter. A null list fails the action, and a
        /// short list leaves the remaining slots at 0.
        /// </summary>
        private void RefreshShopBlueprintList()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var idList = ShopProductData.Table.PickShopBlueprintProductIdList(User.Chapter);
                if (idList == null)
                    ThrowResultException(ResultCode.InternalError);

                User.ShopBlueprintProductId0 = idList.Count > 0 ? idList[0] : 0;
                User.ShopBlueprintProductId1 = idList.Count > 1 ? idList[1] : 0;
                User.ShopBlueprintProductId2 = idList.Count > 2 ? idList[2] : 0;
            }
        }

        /// <summary>
        /// Grants FreeAdsGem and stamps the time that GetLastFreeAdsTime reads.
        /// </summary>
        public void GiveFreeAdsReward()
        {
            using (new TrackerLock(this, UserContextChangeReason.FreeAdsReward))
            {
                IncGem(GameConst.Data.FreeAdsGem);
                SetLastFreeAdsTime(System.DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Fixed order 0, 1, 2, shared by the completion counts and checks.
        /// </summary>
        private IEnumerable<TrackableUcQuestMission> TimeQuestMissions()
        {
            yield return TimeQuestMission0;
            yield return TimeQuestMission1;
            yield return TimeQuestMission2;
        }

        /// <summary>
        /// Null for any index other than 0 to 2.
        /// </summary>
        public TrackableUcQuestMission GetTimeQuestMission(int index)
        {
            switch (index)
            {
                case 0:
                    return TimeQuestMission0;
                case 1:
                    return TimeQuestMission1;
                case 2:
                    return TimeQuestMission2;
            }

            return null;
        }

        /// <summary>
        /// Unassigned missions, those with DataId 0, count as done, so a quest with no missions
        /// reads as complete.
        /// </summary>
        [IgnoreDataMember]
        public bool IsTimeQuestAllComplete
        {
            get { return TimeQuestMissions().All(m => m.DataId == 0 || m.IsComplete); }
        }

        /// <summary>
        /// Counts only the assigned missions that are complete.
        /// </summary>
        [IgnoreDataMember]
        public int CompleteMissionCount
        {
            get { return TimeQuestMissions().Count(m => m.DataId != 0 && m.IsComplete); }
        }

        /// <summary>
        /// Once a time quest's timer has passed, the timer is cleared and the quest moves on,
        /// finished or not; MinValue means no timer.
        /// </summary>
        public void UpdateTimeQuest()
        {
            using (new TrackerLock(this, UserContextChangeReason.UpdateTimeQuest))
            {
                if (TimeQuest.EndTime != DateTime.MinValue && TimeQuest.EndTime < System.DateTime.UtcNow)
                {
                    TimeQuest.EndTime = DateTime.MinValue;

                    MoveToNextTimeQuest();
                }
            }
        }

        /// <summary>
        /// Moves the time quest from None to Accepting and assigns its missions; any other state is
        /// rejected with ResultCode.None.
        /// </summary>
        public void AssignTimeQuest()
        {
            if (TimeQuest.State != QuestState.None)
                ThrowResultException(ResultCode.None);

            using (new TrackerLock(this, UserContextChangeReason.AssignTimeQuest))
            {
                TimeQuest.State = QuestState.Accepting;

                PickTimeQuestMission();
            }
        }

        /// <summary>
        /// Starts the time quest: the state becomes Doing with an end time Time hours from now, and
        /// then the state-based missions are caught up.
        /// </summary>
        public void AcceptTimeQuest()
        {
            if (TimeQuest.State != QuestState.Accepting)
                ThrowResultException(ResultCode.None);

            using (new TrackerLock(this, UserContextChangeReason.AcceptTimeQuest))
            {
                var questData = QuestData.Table.TryGet(TimeQuest.DataId);

                TimeQuest.State = QuestState.Doing;
                TimeQuest.EndTime = System.DateTime.UtcNow + TimeSpan.FromHours(questData.Time);

                UpdateAlreadyCompleteQuest();
            }
        }

        /// <summary>
        /// Moves from Doing to Rewarding; it is reached from mission updates and from
        /// CompleteTimeQuest(int).
        /// </summary>
        private void CompleteTimeQuest()
        {
            if (TimeQuest.State != QuestState.Doing)
                ThrowResultException(ResultCode.None);

            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                TimeQuest.State = QuestState.Rewarding;
            }
        }

        /// <summary>
        /// Pays the clear reward of a Rewarding time quest whose missions are all complete, then
        /// moves to the next quest.
        /// </summary>
        public void RewardTimeQuest()
        {
            if (TimeQuest.State != QuestState.Rewarding)
                ThrowResultException(ResultCode.None);

            using (new TrackerLock(this, UserContextChangeReason.RewardTimeQuest))
            {
                if (!IsTimeQuestAllComplete)
                    ThrowResultException(ResultCode.QuestNotCompleted);

                var questData = QuestData.Table.TryGet(TimeQuest.DataId);

                if (questData.ClearReward == null)
                    ThrowResultException(ResultCode.InternalError);

                ApplyReward(questData.ClearReward);

                MoveToNextTimeQuest();
            }
        }

        /// <summary>
        /// Uses the next time quest id if that row exists and the repeat start id otherwise; after
        /// 7 with no row 8, it takes RepeatStartTimeQuestDataId. The missions are cleared and the
        /// state is Assigning.
        /// </summary>
        private void MoveToNextTimeQuest()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                TimeQuest.State = QuestState.Assigning;

                if (QuestData.Table.TryGet(TimeQuest.DataId + 1) != null)
                    TimeQuest.DataId += 1;
                else
                    TimeQuest.DataId = GameConst.Data.RepeatStartTimeQuestDataId;

                ResetTimeQuest();
            }
        }

        /// <summary>
        /// Clears all three mission slots and leaves the quest in Assigning.
        /// </summary>
        private void ResetTimeQuest()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                TimeQuest.State = QuestState.Assigning;

                TimeQuestMission0.Clear(this);
                TimeQuestMission1.Clear(this);
                TimeQuestMission2.Clear(this);
            }
        }

        /// <summary>
        /// A random quest draws TimeQuestMissionCount distinct missions from its list, while a
        /// fixed quest takes its first missions in list order. Only slots 0 to 2 exist, so entries
        /// beyond the third are not assigned.
        /// </summary>
        private void PickTimeQuestMission()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var questData = QuestData.Table.TryGet(TimeQuest.DataId);

                if (questData.IsRandom)
                {
                    var pickedMissionList = new List<MissionData>();
                    Algorithm.PickDistinctRandomList(questData.MissionList, pickedMissionList, GameConst.TimeQuestMissionCount, new XorRand());

                    for (var i = 0; i < GameConst.TimeQuestMissionCount; ++i)
                    {
                        switch (i)
                        {
                            case 0:
                                TimeQuestMission0.Set(this, TimeQuest.DataId, pickedMissionList[i].Index);
                                break;
                            case 1:
                                TimeQuestMission1.Set(this, TimeQuest.DataId, pickedMissionList[i].Index);
                                break;
                            case 2:
                                TimeQuestMission2.Set(this, TimeQuest.DataId, pickedMissionList[i].Index);
                                break;
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < questData.MissionList.Count; ++i)
                    {
                        switch (i)
                        {
                            case 0:
                                TimeQuestMission0.Set(this, TimeQuest.DataId, questData.MissionList[i].Index);
                                break;
                            case 1:
                                TimeQuestMission1.Set(this, TimeQuest.DataId, questData.MissionList[i].Index);
                                break;
                            case 2:
                                TimeQuestMission2.Set(this, TimeQuest.DataId, questData.MissionList[i].Index);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completes one time mission for its CompletionGem price. An index out of range, an
        /// unassigned mission or an already complete one is rejected. When this completes the last
        /// mission, the quest moves to Rewarding.
        /// </summary>
        public void CompleteTimeQuest(int index)
        {
            using (new TrackerLock(this, UserContextChangeReason.CompleteTimeQuest))
            {
                if (index < 0 || index >= GameConst.TimeQuestMissionCount)
                    ThrowResultException(ResultCode.InvalidRequest);

                var mission = GetTimeQuestMission(index);
                if (mission.DataId == 0)
                    ThrowResultException(ResultCode.InvalidRequest);

                if (mission.IsComplete)
                    ThrowResultException(ResultCode.InvalidRequest);

                var missionData = QuestData.Table.GetMissionData(TimeQuest.DataId, mission.Index);
                if (missionData.CompletionGem > 0 && !DecGem(missionData.CompletionGem))
                    ThrowResultException(ResultCode.NotEnoughGem);

                mission.SetComplete(this);

                if (IsTimeQuestAllComplete)
                {
                    CompleteTimeQuest();
                }
            }
        }

        /// <summary>
        /// Extends the time quest's end time by IncreaseTime hours in exchange for IncreaseTimeGem
        /// gems.
        /// </summary>
        public void IncreaseTimeQuest()
        {
            using (new TrackerLock(this, UserContextChangeReason.IncreaseTimeQuest))
            {
                var questData = QuestData.Table.TryGet(TimeQuest.DataId);

                if (questData.IncreaseTimeGem > 0 && !DecGem(questData.IncreaseTimeGem))
                    ThrowResultException(ResultCode.NotEnoughGem);

                TimeQuest.EndTime += TimeSpan.FromHours(questData.IncreaseTime);
            }
        }

        /// <summary>
        /// Fixed TimeValues keys: 1 for the adviser shop refresh, 2 for the blueprint shop refresh,
        /// 3 for the mini-game start and 4 for the free ad. The setters below use the same keys.
        /// </summary>
        public DateTime GetShopAdviserLastRefreshTime()
        {
            return GetTimeValue(1);
        }

        public DateTime GetShopBlueprintLastRefreshTime()
        {
            return GetTimeValue(2);
        }

        public DateTime GetMiniGameStartTime()
        {
            return GetTimeValue(3);
        }

        public DateTime GetLastFreeAdsTime()
        {
            return GetTimeValue(4);
        }

        private void SetShopAdviserLastRefreshTime(DateTime t)
        {
            SetTimeValue(1, t);
        }

        private void SetShopBlueprintLastRefreshTime(DateTime t)
        {
            SetTimeValue(2, t);
        }

        private void SetMiniGameStartTime(DateTime t)
        {
            SetTimeValue(3, t);
        }

        private void SetLastFreeAdsTime(DateTime t)
        {
            SetTimeValue(4, t);
        }

        /// <summary>
        /// MinValue when no time is stored, which lets the elapsed-time checks in this class pass.
        /// </summary>
        public DateTime GetTimeValue(int key)
        {
            UcTimeValue timeValue;
            if (TimeValues.TryGetValue(key, out timeValue))
                return timeValue.TimeValue;
            return DateTime.MinValue;
        }

        /// <summary>
        /// Overwrites the value through the indexer; callers hold the lock.
        /// </summary>
        private void SetTimeValue(int key, DateTime timeValue)
        {
            TimeValues[key] = new UcTimeValue { TimeValue = timeValue };
        }

        /// <summary>
        /// Bit i of the 64-bit CompletedIndex marks mission index i as done; index 3 tests mask 8.
        /// </summary>
        private bool IsCompletedTownQuestMission(int missionIndex)
        {
            return (TownQuest.CompletedIndex & (1L << missionIndex)) != 0;
        }

        private void SetCompletedTownQuestMission(int missionIndex)
        {
            TownQuest.CompletedIndex |= (1L << missionIndex);
        }

        /// <summary>
        /// Counts the set bits by shifting right; 0b1011 gives 3.
        /// </summary>
        public int GetCompletedTownQuestMissionCount()
        {
            int count = 0;
            for (var x = TownQuest.CompletedIndex; x != 0; x >>= 1)
            {
                if ((x & 1) != 0)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Completed missions as a truncated percent; 2 of 3 gives 66. The quest must have at least
        /// one mission.
        /// </summary>
        public int GetTownQuestProgressByTown()
        {
            var questData = QuestData.Table.TryGet(TownQuest.DataId);
            return GetCompletedTownQuestMissionCount() * 100 / questData.MissionList.Count;
        }

        /// <summary>
        /// Exactly 100 only when every mission index is marked.
        /// </summary>
        private bool IsCompleteTownQuestByTown()
        {
            return GetTownQuestProgressByTown() == 100;
        }

        private void UpdateTownQuest()
        {
        }

        /// <summary>
        /// Moves the town quest from None to Accepting and picks a mission; any other state is
        /// rejected with ResultCode.None.
        /// </summary>
        public void AssignTownQuest()
        {
            if (TownQuest.State != QuestState.None)
                ThrowResultException(ResultCode.None);

            using (new TrackerLock(this, UserContextChangeReason.AssignTownQuest))
            {
                TownQuest.State = QuestState.Accepting;

                PickTownQuestMission();
            }
        }

        /// <summary>
        /// Moves from Accepting to Doing, then catches up the state-based missions, which may
        /// complete at once.
        /// </summary>
        public void AcceptTownQuest()
        {
            if (TownQuest.State != QuestState.Accepting)
                ThrowResultException(ResultCode.None);

            using (new TrackerLock(this, UserContextChangeReason.AcceptTownQuest))
            {
                TownQuest.State = QuestState.Doing;

                UpdateAlreadyCompleteQuest();
            }
        }

        /// <summary>
        /// Moves from Doing to Rewarding when the current mission completes.
        /// </summary>
        private void CompleteTownQuest()
        {
            if (TownQuest.State != QuestState.Doing)
                ThrowResultException(ResultCode.None);

            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                TownQuest.State = QuestState.Rewarding;
            }
        }

        /// <summary>
        /// Pays the current mission's reward and marks its bit. The quest ends when every mission
        /// is marked; otherwise it returns to Assigning for the next mission.
        /// </summary>
        public void RewardTownQuest()
        {
            if (TownQuest.State != QuestState.Rewarding)
                ThrowResultException(ResultCode.None);

            using (new TrackerLock(this, UserContextChangeReason.RewardTownQuest))
            {
                if (!TownQuestMission.IsComplete)
                    ThrowResultException(ResultCode.InvalidRequest);

                if (!IsCompletedTownQuestMission(TownQuestMission.Index))
                    SetCompletedTownQuestMission(TownQuestMission.Index);

                var missionData = QuestData.Table.GetMissionData(TownQuest.DataId, TownQuestMission.Index);
                if (missionData.Reward == null)
                    ThrowResultException(ResultCode.InternalError);

                ApplyReward(missionData.Reward);

                if (IsCompleteTownQuestByTown())
                {
                    TownQuest.State = QuestState.End;
                }
                else
                {
                    TownQuest.State = QuestState.Assigning;
                }
            }
        }

        /// <summary>
        /// Advances to the next town quest id when that row exists, otherwise keeps the current id,
        /// and clears the completion mask either way.
        /// </summary>
        private void MoveToNextTownQuest()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                TownQuest.State = QuestState.Assigning;

                if (QuestData.Table.TryGet(TownQuest.DataId + 1) != null)
                    TownQuest.DataId += 1;

                ResetTownQuest();
            }
        }

        private void ResetTownQuest()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                TownQuest.State = QuestState.Assigning;

                TownQuest.CompletedIndex = 0;
            }
        }

        /// <summary>
        /// Chooses the next town mission. A random quest takes a random uncompleted mission. A
        /// fixed quest takes the mission at the position equal to the number completed, so fixed
        /// missions are done in list order. When all are done, the mission is cleared.
        /// </summary>
        private void PickTownQuestMission()
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var questData = QuestData.Table.TryGet(TownQuest.DataId);
                var completeMissionCount = GetCompletedTownQuestMissionCount();
                if (completeMissionCount < questData.MissionList.Count)
                {
                    if (questData.IsRandom)
                    {
                        var candidateList = questData.MissionList.Where(m => !IsCompletedTownQuestMission(m.Index)).ToList();
                        if (candidateList.Count > 0)
                            TownQuestMission.Set(this, TownQuest.DataId, Algorithm.PickRandom(candidateList, null).Index);
                    }
                    else
                    {
                        var missionListIndex = completeMissionCount;

                        if (missionListIndex < questData.MissionList.Count)
                            TownQuestMission.Set(this, TownQuest.DataId, questData.MissionList[missionListIndex].Index);
                    }
                }
                else
                {
                    TownQuestMission.Clear(this);
                }
            }
        }

        /// <summary>
        /// Null when the town is not owned.
        /// </summary>
        public UcTownStat GetTownStat(int townDataId)
        {
            UcTownStat ucTownStat;
            if (TownStats.TryGetValue(townDataId, out ucTownStat))
            {
                return ucTownStat;
            }
            return null;
        }

        /// <summary>
        /// Adds an owned town with PlayCount 0, or returns false when the town is already owned.
        /// </summary>
        private bool AddTownStat(int townDataId)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (TownStats.ContainsKey(townDataId))
                    return false;

                TownStats.Add(townDataId, new UcTownStat { PlayCount = 0 });
                return true;
            }
        }

        /// <summary>
        /// Buys a town for its gem price; an owned town is rejected before payment.
        /// </summary>
        public void BuyTown(int townDataId)
        {
            using (new TrackerLock(this, UserContextChangeReason.BuyTown))
            {
                var data = TownData.Table.TryGet(townDataId);
                if (GetTownStat(townDataId) != null)
                    ThrowResultException(ResultCode.AlreadyContractedTown);

                if (data.Gem > 0 && !DecGem(data.Gem))
                    ThrowResultException(ResultCode.NotEnoughGem);

                if (!AddTownStat(townDataId))
                    ThrowResultException(ResultCode.InvalidRequest);
            }
        }

        /// <summary>
        /// Returns the route key holding the town, or -1 when the town is on no route.
        /// </summary>
        public int GetTownRouteIndex(int townDataId)
        {
            foreach (var route in TownRoutes)
            {
                if (route.Value.TownDataId == townDataId)
                    return route.Key;
            }
            return -1;
        }

        /// <summary>
        /// Places a town on a route slot; the keys are assumed to run from 0 to Count minus one.
        /// Route editing needs TownRouteChangeableChapter, each town may appear only once, and the
        /// current town's slot cannot be replaced.
        /// </summary>
        public void SetTownRoute(int index, int townDataId)
        {
            if (index < 0 || index >= TownRoutes.Count)
                ThrowResultException(ResultCode.InvalidRequest);

            if (User.Chapter < GameConst.Data.TownRouteChangeableChapter)
                ThrowResultException(ResultCode.InvalidRequest);

            if (TownRoutes.Values.Any(v => v.TownDataId == townDataId))
                ThrowResultException(ResultCode.InvalidRequest);

            if (index == GetTownRouteIndex(PlayTown.DataId))
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.SetTownRoute))
            {
                TownRoutes[index] = new UcTownRoute { TownDataId = townDataId };
            }
        }

        /// <summary>
        /// Swaps two distinct route slots once route editing is unlocked. The checks run inside the
        /// lock, so a rejection also rolls back any earlier change of the action.
        /// </summary>
        public void SwapTownRoute(int index0, int index1)
        {
            using (new TrackerLock(this, UserContextChangeReason.SwapTownRoute))
            {
                if (index0 == index1 || index0 < 0 || index0 >= TownRoutes.Count || index1 < 0 || index1 >= TownRoutes.Count)
                    ThrowResultException(ResultCode.InvalidRequest);

                if (User.Chapter < GameConst.Data.TownRouteChangeableChapter)
                    ThrowResultException(ResultCode.InvalidRequest);

                var temp = TownRoutes[index0];
                TownRoutes[index0] = TownRoutes[index1];
                TownRoutes[index1] = temp;
            }
        }
        #endregion

        #region implementation method
        /// <summary>
        /// Stamps the login and restarts the session clock that play time is measured from.
        /// </summary>
        public void SetLoginTime()
        {
            using (new TrackerLock(this, UserContextChangeReason.SetLoginTime))
            {
                User.LastLoginTime = DateTime.UtcNow;
                _chapterPlayTimeOfCurrentLogin = User.LastLoginTime;
            }
        }

        /// <summary>
        /// Stamps the logout, banks every building's output at this moment, and adds the session
        /// seconds, never negative, to ChapterPlayTimeCur.
        /// </summary>
        public void SetLogoutTime()
        {
            using (new TrackerLock(this, UserContextChangeReason.SetLogoutTime))
            {
                User.LastLogoutTime = DateTime.UtcNow;

                KeepAllPlayBuildings(DateTime.UtcNow);

                var timeSpan = User.LastLogoutTime - _chapterPlayTimeOfCurrentLogin;
                User.ChapterPlayTimeCur += Math.Max(0, (int)timeSpan.TotalSeconds);
                _chapterPlayTimeOfCurrentLogin = User.LastLogoutTime;
            }
        }

        /// <summary>
        /// Total seconds across chapters: finished chapters, the banked time of this chapter and
        /// the running session; 5000 + 300 + 120 gives 5420.
        /// </summary>
        public int CalcTotalPlayTime(DateTime now)
        {
            var elapsedSeconds = (int)(now - _chapterPlayTimeOfCurrentLogin).TotalSeconds;
            return User.ChapterPlayTimeAccum + User.ChapterPlayTimeCur + elapsedSeconds;
        }

        /// <summary>
        /// Seconds in this chapter, including the running session.
        /// </summary>
        public int CalcChapterPlayTime(DateTime now)
        {
            var elapsedSeconds = (int)(now - _chapterPlayTimeOfCurrentLogin).TotalSeconds;
            return User.ChapterPlayTimeCur + elapsedSeconds;
        }

        /// <summary>
        /// Adds gold and returns false for a negative amount. A balance over _maxGoldValue fails
        /// the whole action. A positive amount feeds gold-goal missions with Add and the Assets
        /// achievement with the new balance; 0 returns true without either.
        /// </summary>
        private bool IncGold(BigInteger amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (amount < 0)
                    return false;

                User.Gold += amount;

                if (User.Gold > _maxGoldValue)
                    ThrowResultException(ResultCode.InternalError);

                if (amount > 0)
                {
                    UpdateQuestGoldTypeValue(amount, ValueOpType.Add);
                    UpdateAchievement(AchievementType.Assets, User.Gold, ValueOpType.GreaterThan);
                }

                return true;
            }
        }

        /// <summary>
        /// Subtracts gold only when the balance covers it and refuses negative amounts; 0 succeeds
        /// and changes nothing.
        /// </summary>
        private bool DecGold(BigInteger amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (amount < 0 || User.Gold - amount < 0)
                    return false;

                User.Gold -= amount;
                return true;
            }
        }

        /// <summary>
        /// Adds gems and refuses negative amounts.
        /// </summary>
        private bool IncGem(long amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (amount < 0)
                    return false;

                User.Gem += amount;

                return true;
            }
        }

        /// <summary>
        /// Subtracts gems when the balance covers them and adds the amount to TotalGemUse.
        /// </summary>
        private bool DecGem(long amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (amount < 0 || User.Gem - amount < 0)
                    return false;

                User.Gem -= amount;
                User.TotalGemUse += amount;
                return true;
            }
        }

        /// <summary>
        /// The point and ticket helpers below follow the same rules: negative amounts are refused,
        /// and decreases happen only within the balance.
        /// </summary>
        private bool IncPoint(long amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (amount < 0)
                    return false;

                User.Point += amount;

                return true;
            }
        }

        private bool DecPoint(long amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (amount < 0 || User.Point - amount < 0)
                    return false;

                User.Point -= amount;
                return true;
            }
        }

        private bool IncBasicTicket(long amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (amount < 0)
                    return false;

                User.BasicTicket += amount;
                return true;
            }
        }

        private bool DecBasicTicket(long amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (amount < 0 || User.BasicTicket - amount < 0)
                    return false;

                User.BasicTicket -= amount;
                return true;
            }
        }

        private bool IncSpecialTicket(long amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (amount < 0)
                    return false;

                User.SpecialTicket += amount;
                return true;
            }
        }

        private bool DecSpecialTicket(long amount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                if (amount < 0 || User.SpecialTicket - amount < 0)
                    return false;

                User.SpecialTicket -= amount;
                return true;
            }
        }

        /// <summary>
        /// Records the running carnival. An unknown id is rejected, and a carnival already running
        /// is replaced.
        /// </summary>
        public void StartCarnival(int carnivalDataId)
        {
            var data = TownCarnivalData.Table.TryGet(carnivalDataId);
            if (data == null)
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.StartCarnival))
            {
                User.CarnivalDataId = carnivalDataId;
            }
        }

        /// <summary>
        /// Ends the stored carnival and pays its reward for the goal reached and the taps made. It
        /// then advances the carnival missions, using the goal as a one-based grade.
        /// </summary>
        public void StopCarnival(int goalIndex, int tappingCount)
        {
            var data = TownCarnivalData.Table.TryGet(User.CarnivalDataId);
            if (data == null)
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.StopCarnival))
            {
                User.CarnivalDataId = 0;
                ApplyCarnivalReward(data, goalIndex, tappingCount);

                UpdateQuestValue(MissionType.Carnival, 1, ValueOpType.Add);
                UpdateQuestValue(MissionType.CarnivalGrade, goalIndex + 1, ValueOpType.GreaterThan);
            }
        }

        /// <summary>
        /// Pays a carnival reward from the current town's carnival without touching the running
        /// carnival id.
        /// </summary>
        public void BonusRewardCarnival(int goalIndex, int tappingCount)
        {
            var townData = TownData.Table.TryGet(PlayTown.DataId);
            var data = TownCarnivalData.Table.TryGet(townData.CarnivalDataId);
            if (data == null)
                ThrowResultException(ResultCode.InvalidRequest);

            using (new TrackerLock(this, UserContextChangeReason.BonusRewardCarnival))
            {
                ApplyCarnivalReward(data, goalIndex, tappingCount);
            }
        }

        /// <summary>
        /// Gold per tap is TappingGoldPercent of the per-second output. A reached goal either
        /// multiplies that gold or grants its reward box, and an out-of-range goal gets neither.
        /// Taps count as at least 1. At 200 per second and 50 percent a tap is worth 100, a 300
        /// percent goal makes it 300, and 20 taps pay 6000.
        /// </summary>
        private void ApplyCarnivalReward(TownCarnivalData data, int goalIndex, int tappingCount)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                tappingCount = Math.Max(tappingCount, 1);

                var goldToTheTapping = ProceedsAllSumPerSecond * data.TappingGoldPercent / 100;

                if (goalIndex >= 0 && goalIndex < data.RewardList.Count)
                {
                    var rewardData = data.RewardList[goalIndex];
                    if (rewardData != null)
                    {
                        // 추가 보상 효과
                        if (rewardData.TappingGoldMultiplePercent > 0)
                        {
                            goldToTheTapping = goldToTheTapping * rewardData.TappingGoldMultiplePercent / 100;
                        }
                        else if (rewardData.Reward != null)
                        {
                            // 목표 달성 보상
                            ApplyReward(rewardData.Reward);
                        }
                    }
                }

                IncGold(goldToTheTapping * tappingCount);
            }
        }

        /// <summary>
        /// Clears the running carnival id; a change is recorded only if one was running.
        /// </summary>
        public void CancelCarnival()
        {
            using (new TrackerLock(this, UserContextChangeReason.CancelCarnival))
            {
                if (User.CarnivalDataId != 0)
                {
                    User.CarnivalDataId = 0;
                }
            }
        }

        /// <summary>
        /// Starts a mini-game. Within MiniGamePeriod minutes of the last start, it needs isUseGem
        /// and MiniGameGemCost gems, and otherwise fails with MiniGameNotYet. The start time is
        /// stamped now.
        /// </summary>
        public void StartMiniGame(int dataId, bool isUseGem)
        {
            using (new TrackerLock(this, UserContextChangeReason.StartMiniGame))
            {
                var data = MiniGameData.Table.TryGet(dataId);
                if (data == null)
                    ThrowResultException(ResultCode.InvalidRequest);

                var now = DateTime.UtcNow;
                if (now - GetMiniGameStartTime() < TimeSpan.FromMinutes(GameConst.Data.MiniGamePeriod))
                {
                    if (isUseGem)
                    {
                        if (!DecGem(GameConst.Data.MiniGameGemCost))
                            ThrowResultException(ResultCode.NotEnoughGem);
                    }
                    else
                    {
                        ThrowResultException(ResultCode.MiniGameNotYet);
                    }
                }

                SetMiniGameStartTime(now);
            }
        }

        /// <summary>
        /// Charges the continue price only when isUseGem is set; without it nothing changes.
        /// </summary>
        public void ContinueMiniGame(int dataId, bool isUseGem)
        {
            using (new TrackerLock(this, UserContextChangeReason.ContinueMiniGame))
            {
                var data = MiniGameData.Table.TryGet(dataId);
                if (data == null)
                    ThrowResultException(ResultCode.InvalidRequest);

                if (isUseGem)
                {
                    if (!DecGem(GameConst.Data.MiniGameContinueGemCost))
                        ThrowResultException(ResultCode.NotEnoughGem);
                }
            }
        }

        /// <summary>
        /// Credits the mini-game amounts plus the bonus for the score, records a new high score and
        /// returns the figures. A negative total fails with InvalidRequest, and a missing bonus row
        /// counts as zero. A score equal to the stored high score is not a new one.
        /// </summary>
        public MiniGameResult StopMiniGame(MiniGameData data, int gameId, int score, int gem, int basicTicket, int specialTicket)
        {
            // 정말로 보너스 정보가 없으면 0이 된다.
            var bonus = MiniGameData.Table.GetBonus(data.Id, score);
            if (bonus == null)
                bonus = new MiniGameBonus() { Score = 0, Gem = 0, BasicTicket = 0, SpecialTicket = 0 };

            using (new TrackerLock(this, UserContextChangeReason.StopMiniGame))
            {
                // Set the each rewards.
                if (!IncGem(gem + bonus.Gem))
                    ThrowResultException(ResultCode.InvalidRequest);

                if (!IncBasicTicket(basicTicket + bonus.BasicTicket))
                    ThrowResultException(ResultCode.InvalidRequest);

                if (!IncSpecialTicket(specialTicket + bonus.SpecialTicket))
                    ThrowResultException(ResultCode.InvalidRequest);

                var highScore = 0;
                bool isHighScore = false;
                UcMiniGameScore currentScore;
                if (MiniGameScores.TryGetValue(data.Id, out currentScore))
                {
                    isHighScore = currentScore.Score < score;
                    highScore = isHighScore ? score : currentScore.Score;
                }
                else
                {
                    isHighScore = true;
                    highScore = score;
                }

                // Day is the number of whole days since a fixed reference date.
                if (isHighScore)
                    MiniGameScores[data.Id] = new UcMiniGameScore { Score = score, Day = (DateTime.UtcNow - new DateTime(2017, 1, 1)).Days };

                // The mini-game data id is the issue value, so missions bound to one game count
                // only that game.
                UpdateQuestValue(MissionType.MiniGame, 1, ValueOpType.Add, data.Id);
                UpdateQuestValue(MissionType.MiniGameScore, score, ValueOpType.GreaterThan, data.Id);

                return new MiniGameResult
                {
                    DataId = data.Id,
                    Score = score,
                    HighScore = highScore,
                    IsHighScore = isHighScore,
                    Gem = gem,
                    BasicTicket = basicTicket,
                    SpecialTicket = specialTicket,
                    BonusGem = bonus.Gem,
                    BonusBasicTicket = bonus.BasicTicket,
                    BonusSpecialTicket = bonus.SpecialTicket,
                    Rank = 0,
                };
            }
        }

        /// <summary>
        /// MinValue makes the next StartMiniGame skip the cooldown.
        /// </summary>
        public void ClearMiniGameStartTime()
        {
            using (new TrackerLock(this, UserContextChangeReason.StartMiniGame))
            {
                SetMiniGameStartTime(DateTime.MinValue);
            }
        }

        /// <summary>
        /// Returns the value only while it is unexpired; expired entries stay stored but read as
        /// absent.
        /// </summary>
        public UcUserValue GetUserValue(int key)
        {
            UcUserValue userValue = null;
            if (UserValues.TryGetValue(key, out userValue))
            {
                if (userValue.ExpireDate > DateTime.UtcNow)
                    return userValue;
            }
            return null;
        }

        public UcUserValue GetUserValue(int key, DateTime now)
        {
            UcUserValue userValue = null;
            if (UserValues.TryGetValue(key, out userValue))
            {
                if (userValue.ExpireDate > now)
                    return userValue;
            }
            return null;
        }

        /// <summary>
        /// Overwrites the key with the value and expiry under a nested lock, so it must be called
        /// inside another action.
        /// </summary>
        public void SetUserValue(int key, int value, DateTime expireDate)
        {
            using (new TrackerLock(this, UserContextChangeReason.None))
            {
                var newUserValue = new UcUserValue { Value = value, ExpireDate = expireDate };
                UserValues[key] = newUserValue;
            }
        }

        #region periodic purchase limit
        /// <summary>
        /// Whole days since ShopPurchasePeriodicReference, truncated.
        /// </summary>
        public int CalcDailyPurchaseLimitDay(DateTime now)
        {
            return (int)(now - ShopPurchasePeriodicReference).TotalDays;
        }

        /// <summary>
        /// Day index of the week start; day 17 gives 14.
        /// </summary>
        public int CalcWeeklyPurchaseLimitDay(DateTime now)
        {
            return ((int)(now - ShopPurchasePeriodicReference).TotalDays / 7) * 7;
        }

        /// <summary>
        /// Start of a day index, used to derive expiry times.
        /// </summary>
        public DateTime CalcPeriodicPurchaseLimit(int day)
        {
            return ShopPurchasePeriodicReference + TimeSpan.FromDays(day);
        }

        /// <summary>
        /// Packs the count into the upper bits and the day into the low 16 bits; day 300 with count
        /// 2 gives 131372. Day indices above 65535 would not fit.
        /// </summary>
        public int EncodePeriodicPurchaseLimitValue(int day, int count)
        {
            return (count << 16) | (day & 0xFFFF);
        }

        public int DecodeCountOfPeriodicPurchaseLimit(int value)
        {
            return value >> 16;
        }

        public int DecodeDayOfPeriodicPurchaseLimit(int value)
        {
            return value & 0xFFFF;
        }

        /// <returns>
        /// 오늘 이미 구매한 횟수, 제한이 없으면 -1
        /// </returns>
        public int GetPeriodicShopPurchaseCount(ShopProductData data)
        {
            return GetPeriodicShopPurchaseCount(data, DateTime.UtcNow);
        }

        /// <summary>
        /// Returns the purchases in the current period for a product with a limit. No stored value,
        /// or an expired one, gives 0. Once the saved period has ended the result is 0, within it
        /// the saved count, and if now falls before the saved period, the limit itself, which
        /// blocks the purchase. A product without a periodic limit reads -1 when a value is stored.
        /// </summary>
        public int GetPeriodicShopPurchaseCount(ShopProductData data, DateTime now)
        {
            var userValue = GetUserValue(data.Id, now);
            if (userValue == null)
                return 0;

            if (data.PurchaseDailyLimitCount > 0)
            {
                var savedCount = DecodeCountOfPeriodicPurchaseLimit(userValue.Value);
                var savedDay = DecodeDayOfPeriodicPurchaseLimit(userValue.Value);

                if (now > ShopPurchasePeriodicReference + TimeSpan.FromDays(savedDay + 1))
                    return 0;

                if (now > ShopPurchasePeriodicReference + TimeSpan.FromDays(savedDay))
                    return savedCount;

                return data.PurchaseDailyLimitCount;
            }
            else if (data.PurchaseWeeklyLimitCount > 0)
            {
                var savedCount = DecodeCountOfPeriodicPurchaseLimit(userValue.Value);
                var savedDay = DecodeDayOfPeriodicPurchaseLimit(userValue.Value);

                if (now > ShopPurchasePeriodicReference + TimeSpan.FromDays(savedDay + 7))
                    return 0;

                if (now > ShopPurchasePeriodicReference + TimeSpan.FromDays(savedDay))
                    return savedCount;

                return data.PurchaseWeeklyLimitCount;
            }
            else
            {
                return -1;
            }
        }

        public void IncPeriodicShopPurchaseCount(ShopProductData data)
        {
            IncPeriodicShopPurchaseCount(data, DateTime.UtcNow);
        }

        /// <summary>
        /// Counts a purchase in the current day or week. A new period, or a missing value, starts
        /// the count at 1 with expiry at the period's end; the same period adds one. For a daily
        /// limit, count 1 on day 300 followed by another purchase stores count 2, expiring at the
        /// start of day 301.
        /// </summary>
        public void IncPeriodicShopPurchaseCount(ShopProductData data, DateTime now)
        {
            if (data.PurchaseDailyLimitCount > 0)
            {
                var currentDay = CalcDailyPurchaseLimitDay(now);

                var userValue = GetUserValue(data.Id, now);
                if (userValue == null || currentDay != DecodeDayOfPeriodicPurchaseLimit(userValue.Value))
                {
                    var value = EncodePeriodicPurchaseLimitValue(currentDay, 1);
                    var expireDate = CalcPeriodicPurchaseLimit(currentDay) + TimeSpan.FromDays(1);
                    SetUserValue(data.Id, value, expireDate);
                }
                else
                {
                    var currentCount = DecodeCountOfPeriodicPurchaseLimit(userValue.Value);
                    var incCount = currentCount + 1;
                    var value = EncodePeriodicPurchaseLimitValue(currentDay, incCount);
                    var expireDate = CalcPeriodicPurchaseLimit(currentDay) + TimeSpan.FromDays(1);
                    SetUserValue(data.Id, value, expireDate);
                }
            }
            else if (data.PurchaseWeeklyLimitCount > 0)
            {
                var currentDay = CalcWeeklyPurchaseLimitDay(now);

                var userValue = GetUserValue(data.Id, now);
                if (userValue == null || currentDay != DecodeDayOfPeriodicPurchaseLimit(userValue.Value))
                {
                    var value = EncodePeriodicPurchaseLimitValue(currentDay, 1);
                    var expireDate = CalcPeriodicPurchaseLimit(currentDay) + TimeSpan.FromDays(7);
                    SetUserValue(data.Id, value, expireDate);
                }
                else
                {
                    var currentCount = DecodeCountOfPeriodicPurchaseLimit(userValue.Value);
                    var incCount = currentCount + 1;
                    var value = EncodePeriodicPurchaseLimitValue(currentDay, incCount);
                    var expireDate = CalcPeriodicPurchaseLimit(currentDay) + TimeSpan.FromDays(7);
                    SetUserValue(data.Id, value, expireDate);
                }
            }
        }
        #endregion

        /// <summary>
        /// Setting a tracker hands each child its matching sub-tracker, and null detaches tracking
        /// from all of them. ThrowResultException and TrackerLock swap this on every flush.
        /// </summary>
        [IgnoreDataMember]
        public TrackableUserContextTracker Tracker
        {
            get { return _tracker; }
            set
            {
                _tracker = value;
                User.Tracker = value != null ? value.UserTracker : null;
                PlayTown.Tracker = value != null ? value.PlayTownTracker : null;
                PlaySites.Tracker = value != null ? value.PlaySitesTracker : null;
                PlayBuildings.Tracker = value != null ? value.PlayBuildingsTracker : null;
                TownRoutes.Tracker = value != null ? value.TownRoutesTracker : null;
                TownStats.Tracker = value != null ? value.TownStatsTracker : null;
                BuildingStats.Tracker = value != null ? value.BuildingStatsTracker : null;
                AdviserStats.Tracker = value != null ? value.AdviserStatsTracker : null;
                AssignedAdvisers.Tracker = value != null ? value.AssignedAdvisersTracker : null;
                Buffs.Tracker = value != null ? value.BuffsTracker : null;
                TownQuest.Tracker = value != null ? value.TownQuestTracker : null;
                TownQuestMission.Tracker = value != null ? value.TownQuestMissionTracker : null;
                TimeQuest.Tracker = value != null ? value.TimeQuestTracker : null;
                TimeQuestMission0.Tracker = value != null ? value.TimeQuestMission0Tracker : null;
                TimeQuestMission1.Tracker = value != null ? value.TimeQuestMission1Tracker : null;
                TimeQuestMission2.Tracker = value != null ? value.TimeQuestMission2Tracker : null;
                Achievements.Tracker = value != null ? value.AchievementsTracker : null;
                PurchasedShopProductCounts.Tracker = value != null ? value.PurchasedShopProductCountsTracker : null;
                TownAlbums.Tracker = value != null ? value.TownAlbumsTracker : null;
                MiniGameScores.Tracker = value != null ? value.MiniGameScoresTracker : null;
                UserValues.Tracker = value != null ? value.UserValuesTracker : null;
                Gifts.Tracker = value != null ? value.GiftsTracker : null;
                TimeValues.Tracker = value != null ? value.TimeValuesTracker : null;
            }
        }

        /// <summary>
        /// Copies each child through its own Clone into a new context. The copy gets a fresh
        /// calculator, version 1, a new session clock, and no tracker or site provider. Its fields
        /// are set directly, bypassing the tracker wiring in the setters.
        /// </summary>
        public TrackableUserContext Clone()
        {
            return new TrackableUserContext()
            {
                _User = _User != null ? _User.Clone() : null,
                _PlayTown = _PlayTown != null ? _PlayTown.Clone() : null,
                _PlaySites = _PlaySites != null ? _PlaySites.Clone() : null,
                _PlayBuildings = _PlayBuildings != null ? _PlayBuildings.Clone() : null,
                _TownRoutes = _TownRoutes != null ? _TownRoutes.Clone() : null,
                _TownStats = _TownStats != null ? _TownStats.Clone() : null,
                _BuildingStats = _BuildingStats != null ? _BuildingStats.Clone() : null,
                _AdviserStats = _AdviserStats != null ? _AdviserStats.Clone() : null,
                _AssignedAdvisers = _AssignedAdvisers != null ? _AssignedAdvisers.Clone() : null,
                _Buffs = _Buffs != null ? _Buffs.Clone() : null,
                _TownQuest = _TownQuest != null ? _TownQuest.Clone() : null,
                _TownQuestMission = _TownQuestMission != null ? _TownQuestMission.Clone() : null,
                _TimeQuest = _TimeQuest != null ? _TimeQuest.Clone() : null,
                _TimeQuestMission0 = _TimeQuestMission0 != null ? _TimeQuestMission0.Clone() : null,
                _TimeQuestMission1 = _TimeQuestMission1 != null ? _TimeQuestMission1.Clone() : null,
                _TimeQuestMission2 = _TimeQuestMission2 != null ? _TimeQuestMission2.Clone() : null,
                _Achievements = _Achievements != null ? _Achievements.Clone() : null,
                _PurchasedShopProductCounts = _PurchasedShopProductCounts != null ? _PurchasedShopProductCounts.Clone() : null,
                _TownAlbums = _TownAlbums != null ? _TownAlbums.Clone() : null,
                _MiniGameScores = _MiniGameScores != null ? _MiniGameScores.Clone() : null,
                _UserValues = _UserValues != null ? _UserValues.Clone() : null,
                _Gifts = _Gifts != null ? _Gifts.Clone() : null,
                _TimeValues = _TimeValues != null ? _TimeValues.Clone() : null,
            };
        }

        /// <summary>
        /// True only when a tracker is set and has recorded changes.
        /// </summary>
        public bool Changed
        {
            get { return Tracker != null && Tracker.HasChange; }
        }

        /// <summary>
        /// Interface views of Tracker; assigning a tracker of another type fails the cast.
        /// </summary>
        ITracker ITrackable.Tracker
        {
            get { return this.Tracker; }
            set { this.Tracker = (TrackableUserContextTracker)value; }
        }

        ITracker<IUserContext> ITrackable<IUserContext>.Tracker
        {
            get { return this.Tracker; }
            set { this.Tracker = (TrackableUserContextTracker)value; }
        }

        IContainerTracker<IUserContext> ITrackableContainer<IUserContext>.Tracker
        {
            get { return this.Tracker; }
            set { this.Tracker = (TrackableUserContextTracker)value; }
        }

        /// <summary>
        /// Interface form of Clone.
        /// </summary>
        ITrackable ITrackable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Returns the child with the given property name. Unknown names give null, and a
        /// non-string name fails the cast.
        /// </summary>
        public ITrackable GetChildTrackable(object name)
        {
            switch ((string)name)
            {
                case "User": return User;
                case "PlayTown": return PlayTown;
                case "PlaySites": return PlaySites;
                case "PlayBuildings": return PlayBuildings;
                case "TownRoutes": return TownRoutes;
                case "TownStats": return TownStats;
                case "BuildingStats": return BuildingStats;
                case "AdviserStats": return AdviserStats;
                case "AssignedAdvisers": return AssignedAdvisers;
                case "Buffs": return Buffs;
                case "TownQuest": return TownQuest;
                case "TownQuestMission": return TownQuestMission;
                case "TimeQuest": return TimeQuest;
                case "TimeQuestMission0": return TimeQuestMission0;
                case "TimeQuestMission1": return TimeQuestMission1;
                case "TimeQuestMission2": return TimeQuestMission2;
                case "Achievements": return Achievements;
                case "PurchasedShopProductCounts": return PurchasedShopProductCounts;
                case "TownAlbums": return TownAlbums;
                case "MiniGameScores": return MiniGameScores;
                case "UserValues": return UserValues;
                case "Gifts": return Gifts;
                case "TimeValues": return TimeValues;
            }
            return null;
        }

        /// <summary>
        /// Lazily yields name and child pairs in ProtoMember order, skipping null children and,
        /// when changedOnly is set, children without changes.
        /// </summary>
        public IEnumerable<KeyValuePair<object, ITrackable>> GetChildTrackables(bool changedOnly = false)
        {
            {
                var v = User;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("User", v);
            }
            {
                var v = PlayTown;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("PlayTown", v);
            }
            {
                var v = PlaySites;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("PlaySites", v);
            }
            {
                var v = PlayBuildings;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("PlayBuildings", v);
            }
            {
                var v = TownRoutes;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("TownRoutes", v);
            }
            {
                var v = TownStats;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("TownStats", v);
            }
            {
                var v = BuildingStats;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("BuildingStats", v);
            }
            {
                var v = AdviserStats;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("AdviserStats", v);
            }
            {
                var v = AssignedAdvisers;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("AssignedAdvisers", v);
            }
            {
                var v = Buffs;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("Buffs", v);
            }
            {
                var v = TownQuest;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("TownQuest", v);
            }
            {
                var v = TownQuestMission;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("TownQuestMission", v);
            }
            {
                var v = TimeQuest;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("TimeQuest", v);
            }
            {
                var v = TimeQuestMission0;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("TimeQuestMission0", v);
            }
            {
                var v = TimeQuestMission1;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("TimeQuestMission1", v);
            }
            {
                var v = TimeQuestMission2;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("TimeQuestMission2", v);
            }
            {
                var v = Achievements;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("Achievements", v);
            }
            {
                var v = PurchasedShopProductCounts;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("PurchasedShopProductCounts", v);
            }
            {
                var v = TownAlbums;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("TownAlbums", v);
            }
            {
                var v = MiniGameScores;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("MiniGameScores", v);
            }
            {
                var v = UserValues;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("UserValues", v);
            }
            {
                var v = Gifts;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("Gifts", v);
            }
            {
                var v = TimeValues;
                if (v != null && (!changedOnly || v.Changed))
                    yield return new KeyValuePair<object, ITrackable>("TimeValues", v);
            }
        }
        #endregion
        #region generated

        /// <summary>
        /// Fixed UTC origin for the daily and weekly purchase day indices.
        /// </summary>
        public static readonly DateTime ShopPurchasePeriodicReference = new DateTime(2017, 11, 19, 15, 0, 0, DateTimeKind.Utc);

        private int _version = 1;
        /// <summary>
        /// Start of the current play session. It is not a ProtoMember, so it is not serialized.
        /// SetLoginTime, SetLogoutTime and relocation move it.
        /// </summary>
        private DateTime _chapterPlayTimeOfCurrentLogin = DateTime.UtcNow;
        /// <summary>
        /// Gold ceiling, checked after every IncGold.
        /// </summary>
        private BigInteger _maxGoldValue = BigInteger.Parse("1000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");


        /// <summary>
        /// Current tracker; set it only through Tracker so that the children stay wired.
        /// </summary>
        [IgnoreDataMember]
        private TrackableUserContextTracker _tracker;
        /// <summary>
        /// Each child starts as an empty instance, so a new context is complete before Initialize
        /// or deserialization replaces parts of it.
        /// </summary>
        private TrackableUcUser _User = new TrackableUcUser();
        private TrackableUcPlayTown _PlayTown = new TrackableUcPlayTown();
        private TrackableDictionary<int, UcPlaySite> _PlaySites = new TrackableDictionary<int, UcPlaySite>();
        private TrackableDictionary<int, UcPlayBuilding> _PlayBuildings = new TrackableDictionary<int, UcPlayBuilding>();
        private TrackableDictionary<int, UcTownRoute> _TownRoutes = new TrackableDictionary<int, UcTownRoute>();
        private TrackableDictionary<int, UcTownStat> _TownStats = new TrackableDictionary<int, UcTownStat>();
        private TrackableDictionary<int, UcBuildingStat> _BuildingStats = new TrackableDictionary<int, UcBuildingStat>();
        private TrackableDictionary<int, UcAdviserStat> _AdviserStats = new TrackableDictionary<int, UcAdviserStat>();
        private TrackableDictionary<int, UcAssignedAdviser> _AssignedAdvisers = new TrackableDictionary<int, UcAssignedAdviser>();
        private TrackableDictionary<long, UcBuff> _Buffs = new TrackableDictionary<long, UcBuff>();
        private TrackableUcTownQuest _TownQuest = new TrackableUcTownQuest();
        private TrackableUcQuestMission _TownQuestMission = new TrackableUcQuestMission();
        private TrackableUcTimeQuest _TimeQuest = new TrackableUcTimeQuest();
        private TrackableUcQuestMission _TimeQuestMission0 = new TrackableUcQuestMission();
        private TrackableUcQuestMission _TimeQuestMission1 = new TrackableUcQuestMission();
        private TrackableUcQuestMission _TimeQuestMission2 = new TrackableUcQuestMission();
        private TrackableDictionary<int, UcAchievement> _Achievements = new TrackableDictionary<int, UcAchievement>();
        private TrackableDictionary<int, UcPurchasedShopProductCount> _PurchasedShopProductCounts = new TrackableDictionary<int, UcPurchasedShopProductCount>();
        private TrackableDictionary<int, UcTownAlbum> _TownAlbums = new TrackableDictionary<int, UcTownAlbum>();
        private TrackableDictionary<int, UcMiniGameScore> _MiniGameScores = new TrackableDictionary<int, UcMiniGameScore>();
        private TrackableDictionary<int, UcUserValue> _UserValues = new TrackableDictionary<int, UcUserValue>();
        private TrackableDictionary<long, UcGift> _Gifts = new TrackableDictionary<long, UcGift>();
        private TrackableDictionary<int, UcTimeValue> _TimeValues = new TrackableDictionary<int, UcTimeValue>();

        /// <summary>
        /// Serialized as field 1; the field numbers fix the wire layout. The setter unhooks the old
        /// child from tracking and hooks the new one to the matching sub-tracker, so replacing a
        /// child keeps tracking in step. The other properties follow the same pattern.
        /// </summary>
        [ProtoMember(1)]
        public TrackableUcUser User
        {
            get { return _User; }
            set
            {
                if (_User != null)
                    _User.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.UserTracker : null;

                _User = value;
            }
        }

        /// <summary>
        /// The interface setter assigns the field directly, without the tracker wiring of the
        /// public setter; the same holds for the other IUserContext members.
        /// </summary>
        TrackableUcUser IUserContext.User
        {
            get { return _User; }
            set { _User = value; }
        }

        [ProtoMember(2)]
        public TrackableUcPlayTown PlayTown
        {
            get { return _PlayTown; }
            set
            {
                if (_PlayTown != null)
                    _PlayTown.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.PlayTownTracker : null;

                _PlayTown = value;
            }
        }

        TrackableUcPlayTown IUserContext.PlayTown
        {
            get { return _PlayTown; }
            set { _PlayTown = value; }
        }

        [ProtoMember(3)]
        public TrackableDictionary<int, UcPlaySite> PlaySites
        {
            get { return _PlaySites; }
            set
            {
                if (_PlaySites != null)
                    _PlaySites.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.PlaySitesTracker : null;

                _PlaySites = value;
            }
        }

        TrackableDictionary<int, UcPlaySite> IUserContext.PlaySites
        {
            get { return _PlaySites; }
            set { _PlaySites = value; }
        }

        [ProtoMember(4)]
        public TrackableDictionary<int, UcPlayBuilding> PlayBuildings
        {
            get { return _PlayBuildings; }
            set
            {
                if (_PlayBuildings != null)
                    _PlayBuildings.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.PlayBuildingsTracker : null;

                _PlayBuildings = value;
            }
        }

        TrackableDictionary<int, UcPlayBuilding> IUserContext.PlayBuildings
        {
            get { return _PlayBuildings; }
            set { _PlayBuildings = value; }
        }

        [ProtoMember(5)]
        public TrackableDictionary<int, UcTownRoute> TownRoutes
        {
            get { return _TownRoutes; }
            set
            {
                if (_TownRoutes != null)
                    _TownRoutes.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.TownRoutesTracker : null;

                _TownRoutes = value;
            }
        }

        TrackableDictionary<int, UcTownRoute> IUserContext.TownRoutes
        {
            get { return _TownRoutes; }
            set { _TownRoutes = value; }
        }

        [ProtoMember(6)]
        public TrackableDictionary<int, UcTownStat> TownStats
        {
            get { return _TownStats; }
            set
            {
                if (_TownStats != null)
                    _TownStats.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.TownStatsTracker : null;

                _TownStats = value;
            }
        }

        TrackableDictionary<int, UcTownStat> IUserContext.TownStats
        {
            get { return _TownStats; }
            set { _TownStats = value; }
        }

        [ProtoMember(7)]
        public TrackableDictionary<int, UcBuildingStat> BuildingStats
        {
            get { return _BuildingStats; }
            set
            {
                if (_BuildingStats != null)
                    _BuildingStats.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.BuildingStatsTracker : null;

                _BuildingStats = value;
            }
        }

        TrackableDictionary<int, UcBuildingStat> IUserContext.BuildingStats
        {
            get { return _BuildingStats; }
            set { _BuildingStats = value; }
        }

        [ProtoMember(8)]
        public TrackableDictionary<int, UcAdviserStat> AdviserStats
        {
            get { return _AdviserStats; }
            set
            {
                if (_AdviserStats != null)
                    _AdviserStats.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.AdviserStatsTracker : null;

                _AdviserStats = value;
            }
        }

        TrackableDictionary<int, UcAdviserStat> IUserContext.AdviserStats
        {
            get { return _AdviserStats; }
            set { _AdviserStats = value; }
        }

        [ProtoMember(9)]
        public TrackableDictionary<int, UcAssignedAdviser> AssignedAdvisers
        {
            get { return _AssignedAdvisers; }
            set
            {
                if (_AssignedAdvisers != null)
                    _AssignedAdvisers.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.AssignedAdvisersTracker : null;

                _AssignedAdvisers = value;
            }
        }

        TrackableDictionary<int, UcAssignedAdviser> IUserContext.AssignedAdvisers
        {
            get { return _AssignedAdvisers; }
            set { _AssignedAdvisers = value; }
        }

        [ProtoMember(10)]
        public TrackableDictionary<long, UcBuff> Buffs
        {
            get { return _Buffs; }
            set
            {
                if (_Buffs != null)
                    _Buffs.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.BuffsTracker : null;

                _Buffs = value;
            }
        }

        TrackableDictionary<long, UcBuff> IUserContext.Buffs
        {
            get { return _Buffs; }
            set { _Buffs = value; }
        }

        [ProtoMember(11)]
        public TrackableUcTownQuest TownQuest
        {
            get { return _TownQuest; }
            set
            {
                if (_TownQuest != null)
                    _TownQuest.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.TownQuestTracker : null;

                _TownQuest = value;
            }
        }

        TrackableUcTownQuest IUserContext.TownQuest
        {
            get { return _TownQuest; }
            set { _TownQuest = value; }
        }

        [ProtoMember(12)]
        public TrackableUcQuestMission TownQuestMission
        {
            get { return _TownQuestMission; }
            set
            {
                if (_TownQuestMission != null)
                    _TownQuestMission.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.TownQuestMissionTracker : null;

                _TownQuestMission = value;
            }
        }

        TrackableUcQuestMission IUserContext.TownQuestMission
        {
            get { return _TownQuestMission; }
            set { _TownQuestMission = value; }
        }

        [ProtoMember(13)]
        public TrackableUcTimeQuest TimeQuest
        {
            get { return _TimeQuest; }
            set
            {
                if (_TimeQuest != null)
                    _TimeQuest.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.TimeQuestTracker : null;

                _TimeQuest = value;
            }
        }

        TrackableUcTimeQuest IUserContext.TimeQuest
        {
            get { return _TimeQuest; }
            set { _TimeQuest = value; }
        }

        [ProtoMember(14)]
        public TrackableUcQuestMission TimeQuestMission0
        {
            get { return _TimeQuestMission0; }
            set
            {
                if (_TimeQuestMission0 != null)
                    _TimeQuestMission0.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.TimeQuestMission0Tracker : null;

                _TimeQuestMission0 = value;
            }
        }

        TrackableUcQuestMission IUserContext.TimeQuestMission0
        {
            get { return _TimeQuestMission0; }
            set { _TimeQuestMission0 = value; }
        }

        [ProtoMember(15)]
        public TrackableUcQuestMission TimeQuestMission1
        {
            get { return _TimeQuestMission1; }
            set
            {
                if (_TimeQuestMission1 != null)
                    _TimeQuestMission1.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.TimeQuestMission1Tracker : null;

                _TimeQuestMission1 = value;
            }
        }

        TrackableUcQuestMission IUserContext.TimeQuestMission1
        {
            get { return _TimeQuestMission1; }
            set { _TimeQuestMission1 = value; }
        }

        [ProtoMember(16)]
        public TrackableUcQuestMission TimeQuestMission2
        {
            get { return _TimeQuestMission2; }
            set
            {
                if (_TimeQuestMission2 != null)
                    _TimeQuestMission2.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.TimeQuestMission2Tracker : null;

                _TimeQuestMission2 = value;
            }
        }

        TrackableUcQuestMission IUserContext.TimeQuestMission2
        {
            get { return _TimeQuestMission2; }
            set { _TimeQuestMission2 = value; }
        }

        [ProtoMember(17)]
        public TrackableDictionary<int, UcAchievement> Achievements
        {
            get { return _Achievements; }
            set
            {
                if (_Achievements != null)
                    _Achievements.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.AchievementsTracker : null;

                _Achievements = value;
            }
        }

        TrackableDictionary<int, UcAchievement> IUserContext.Achievements
        {
            get { return _Achievements; }
            set { _Achievements = value; }
        }

        [ProtoMember(18)]
        public TrackableDictionary<int, UcPurchasedShopProductCount> PurchasedShopProductCounts
        {
            get { return _PurchasedShopProductCounts; }
            set
            {
                if (_PurchasedShopProductCounts != null)
                    _PurchasedShopProductCounts.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.PurchasedShopProductCountsTracker : null;

                _PurchasedShopProductCounts = value;
            }
        }

        TrackableDictionary<int, UcPurchasedShopProductCount> IUserContext.PurchasedShopProductCounts
        {
            get { return _PurchasedShopProductCounts; }
            set { _PurchasedShopProductCounts = value; }
        }

        [ProtoMember(19)]
        public TrackableDictionary<int, UcTownAlbum> TownAlbums
        {
            get { return _TownAlbums; }
            set
            {
                if (_TownAlbums != null)
                    _TownAlbums.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.TownAlbumsTracker : null;

                _TownAlbums = value;
            }
        }

        TrackableDictionary<int, UcTownAlbum> IUserContext.TownAlbums
        {
            get { return _TownAlbums; }
            set { _TownAlbums = value; }
        }

        [ProtoMember(20)]
        public TrackableDictionary<int, UcMiniGameScore> MiniGameScores
        {
            get { return _MiniGameScores; }
            set
            {
                if (_MiniGameScores != null)
                    _MiniGameScores.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.MiniGameScoresTracker : null;

                _MiniGameScores = value;
            }
        }

        TrackableDictionary<int, UcMiniGameScore> IUserContext.MiniGameScores
        {
            get { return _MiniGameScores; }
            set { _MiniGameScores = value; }
        }

        [ProtoMember(21)]
        public TrackableDictionary<int, UcUserValue> UserValues
        {
            get { return _UserValues; }
            set
            {
                if (_UserValues != null)
                    _UserValues.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.UserValuesTracker : null;

                _UserValues = value;
            }
        }

        TrackableDictionary<int, UcUserValue> IUserContext.UserValues
        {
            get { return _UserValues; }
            set { _UserValues = value; }
        }

        [ProtoMember(22)]
        public TrackableDictionary<long, UcGift> Gifts
        {
            get { return _Gifts; }
            set
            {
                if (_Gifts != null)
                    _Gifts.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.GiftsTracker : null;

                _Gifts = value;
            }
        }

        TrackableDictionary<long, UcGift> IUserContext.Gifts
        {
            get { return _Gifts; }
            set { _Gifts = value; }
        }

        [ProtoMember(23)]
        public TrackableDictionary<int, UcTimeValue> TimeValues
        {
            get { return _TimeValues; }
            set
            {
                if (_TimeValues != null)
                    _TimeValues.Tracker = null;

                if (value != null)
                    value.Tracker = Tracker != null ? Tracker.TimeValuesTracker : null;

                _TimeValues = value;
            }
        }

        TrackableDictionary<int, UcTimeValue> IUserContext.TimeValues
        {
            get { return _TimeValues; }
            set { _TimeValues = value; }
        }
        #endregion

        /// <summary>
        /// Scope for one action's changes. The first lock opened is top-level: it requires a clean
        /// Tracker and a real reason, and it creates the group tracker. Nested locks move what
        /// Tracker has recorded so far into the group. Disposal moves the rest in, and the
        /// top-level lock then reports the group once through NotifyContextChanged. A lock with
        /// reason None throws unless an outer lock is open.
        /// </summary>
        internal class TrackerLock : IDisposable
        {
            private TrackableUserContext _userContext;
            private UserContextChangeReason _reason;
            private int _tag;
            /// <summary>
            /// True only for the lock that created the group tracker, which is the only lock that
            /// reports.
            /// </summary>
            private bool _isTopLevel;

            public TrackerLock(TrackableUserContext userContext, UserContextChangeReason reason = UserContextChangeReason.None, int tag = 0)
            {
                _userContext = userContext;
                _reason = reason;
                _tag = tag;

                if (_userContext._groupTracker == null)
                {
                    _isTopLevel = true;

                    // A change recorded outside any lock throws here, so every mutation must
                    // happen inside one.
                    if (_userContext.Tracker.HasChange)
                        throw new InvalidOperationException("UserContext changed without groupTracker");

                    _userContext._groupTracker = new TrackableUserContextTracker();

                    // Only the outermost reason is ever reported, so it may not be None.
                    if (reason == UserContextChangeReason.None)
                        throw new InvalidOperationException("ChangeReason.None should be used with sublevel tracker");
                }
                else
                {
                    _isTopLevel = false;

                    // Changes made between locks are folded into the group now, and Tracker starts
                    // fresh.
                    if (_userContext.Tracker.HasChange)
                    {
                        _userContext.Tracker.ApplyTo(_userContext._groupTracker);
                        _userContext.Tracker = new TrackableUserContextTracker();
                    }
                }
            }

            public void Dispose()
            {
                // Flushes what this scope recorded into the group.
                if (_userContext.Tracker.HasChange)
                {
                    _userContext.Tracker.ApplyTo(_userContext._groupTracker);
                    _userContext.Tracker = new TrackableUserContextTracker();
                }

                // The group is detached before notifying, so a lock opened by a listener starts a
                // new action.
                if (_isTopLevel && _userContext._groupTracker != null)
                {
                    var groupTracker = _userContext._groupTracker;
                    _userContext._groupTracker = null;

                    // An action that changed nothing raises no event and leaves the version
                    // unchanged.
                    if (groupTracker.HasChange)
                        _userContext.NotifyContextChanged(groupTracker, _reason, _tag);
                }
            }
        }
    }
}
