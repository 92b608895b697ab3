/*
 * Protobuf-loaded settings for the first mini-game, with random picks for what spawns and when.
 * Loaded must run after deserialization. It builds the weight list that PickItemType draws from
 * and the category lookup, and it sorts the time-item schedule that CalcNextTiemItemSpawnTime
 * searches. Phases switch by elapsed time and set the spawn interval range. The static Data holds
 * the active instance and stays null until assigned.
 */
using PelvarelLib.GameData;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Domain.MiniGame01
{
    /// <summary>
    /// One spawnable item kind. SpawnProb is its weight, kept at the same index in
    /// ItemSpawnProbList.
    /// </summary>
    [ProtoContract]
    public class ItemData
    {
        [ProtoMember(1)]
        public ItemCategory Category { get; set; }

        [ProtoMember(2)]
        public int SpawnProb { get; set; }

        [ProtoMember(3)]
        public string AnimationName { get; set; }

        [ProtoMember(4)]
        public string SfxName { get; set; }

        [ProtoMember(5)]
        public ProductType ProductType { get; set; }

        [ProtoMember(6)]
        public int ProductValue { get; set; }
    }

    /// <summary>
    /// Spawn settings in force from Time onward; GetPhase picks the latest one whose Time has
    /// passed.
    /// </summary>
    [ProtoContract]
    public class Phase
    {
        [ProtoMember(1)]
        public float Time { get; set; }

        [ProtoMember(2)]
        public float MinSpawnInterval { get; set; }
        
        [ProtoMember(3)]
        public float MaxSpawnInterval { get; set; }

        [ProtoMember(4)]
        public float ItemLifetime { get; set; }
    }

    [ProtoContract]
    public class MiniGame01Config : IGameNonTableData
    {
        public static MiniGame01Config Data = null;

        [ProtoMember(1)]
        public int PlayTime { get; set; }

        [ProtoMember(2)]
        public int PlayContinueTime { get; set; }

        [ProtoMember(3)]
        public int GoalItemCount { get; set; }

        [ProtoMember(4)]
        public Dictionary<int, int> GoalStreakScore { get; set; }

        [ProtoMember(5)]
        public List<Phase> PhaseList { get; set; }

        [ProtoMember(6)]
        public List<ItemData> ItemDataList { get; set; }

        [ProtoMember(7)]
        public List<float> TimeItemSpawnTimeList { get; set; }

        [ProtoMember(8)]
        public float GoalItemSpawnProb { get; set; }

        [ProtoMember(9)]
        public string SfxWrongFruit { get; set; }

        public ReadOnlyCollection<int> ItemSpawnProbList { get; private set; }
        public Dictionary<ItemCategory, ItemData> ItemDataByCategory { get; private set; }

        public void Loaded()
        {
            // Keeps list order, so index i of the weights matches ItemDataList[i] in PickItemType.
            ItemSpawnProbList = ItemDataList.Select(d => d.SpawnProb).ToList().AsReadOnly();
            // ToDictionary throws if two entries share a Category.
            ItemDataByCategory = ItemDataList.ToDictionary(d => d.Category, d => d);
            // Sorted in place so that Find in CalcNextTiemItemSpawnTime hits the earliest time not
            // before the last spawn.
            TimeItemSpawnTimeList.Sort();
        }

        public ItemType PickItemType(ItemType goalItemType)
        {
            // Weighted draw over the weights; the same index then reads ItemDataList.
            var index = Algorithm.PickRandomIndex(ItemSpawnProbList);
            switch (ItemDataList[index].Category)
            {
                case ItemCategory.Time:
                    return ItemType.Time;
                case ItemCategory.Gem:
                    return ItemType.Gem;
                case ItemCategory.X1:
                    return ItemType.X1;
                case ItemCategory.X3:
                    return ItemType.X3;
                case ItemCategory.Bomb:
                    return ItemType.Bomb;
                case ItemCategory.Fruit:
                    // With chance GoalItemSpawnProb the goal fruit spawns. Otherwise a random
                    // fruit from FruitValues other than the goal spawns.
                    return XorRand.StaticDice((decimal)GoalItemSpawnProb) ? goalItemType : ItemTypeExt.FruitValues.Where(v => v != goalItemType).ToList().PickRandom();
                case ItemCategory.SpoiledFruit:
                    // Gives the goal's spoiled type; a goal that is not a fruit gives None.
                    return goalItemType.ToSpoiledType();
                default:
                    return ItemType.None;
            }
        }

        public Phase GetPhase(float elapsedTime)
        {
            // Relies on PhaseList being ordered by Time. With phases at 0, 30 and 60, elapsed 45
            // gives the 30 phase. It returns null if elapsed is before every phase.
            return PhaseList.FindLast(p => p.Time <= elapsedTime);
        }

        public int GetGoalStreakScore(int goalStreakCount)
        {
            int score;
            // A streak count missing from GoalStreakScore scores 0.
            if (GoalStreakScore.TryGetValue(goalStreakCount, out score))
                return score;

            return 0;
        }

        public float PickSpawnInterval(float elapsedTime)
        {
            var phase = GetPhase(elapsedTime);
            // Bounds are scaled by 10 and truncated to int, so intervals come in tenth-second
            // steps. For example, Min 1.0 and Max 2.5 call StaticRange(10, 25), and the result is
            // divided back by 10.
            return XorRand.StaticRange((int)(phase.MinSpawnInterval * 10), (int)(phase.MaxSpawnInterval * 10)) / 10f;
        }

        public float CalcNextTiemItemSpawnTime(float lastSpawnTime)
        {
            // Find returns the first time at or after lastSpawnTime. With [10, 40, 70] and last 41
            // it gives 70; with last 71 nothing matches and Find yields 0f.
            var nextSpawnTime = TimeItemSpawnTimeList.Find(t => t >= lastSpawnTime);
            if (nextSpawnTime != 0f)
                return nextSpawnTime;

            // A 0f result means no later time exists; float.MaxValue then keeps the next time item
            // from ever being due.
            return float.MaxValue;
        }
    }
}
