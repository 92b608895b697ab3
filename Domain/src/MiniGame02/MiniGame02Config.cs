/*
 * Protobuf-loaded settings for the second mini-game, a block puzzle. It picks three blocks per
 * turn from the group for that turn, decides by percent whether an item spawns, and scores line
 * clears. Loaded must run before PickItemData, since it builds the item weight list. The static
 * Data holds the active instance and stays null until assigned.
 */
using PelvarelLib.GameData;
using ProtoBuf;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Domain.MiniGame02
{
    [ProtoContract]
    public class BlockData
    {
        /// <summary>
        /// Pb is this block's weight in Algorithm.PickRandomIndex.
        /// </summary>
        [ProtoMember(1)]
        public int Pb { get; set; }

        [ProtoMember(2)]
        public int ColSize { get; set; }

        [ProtoMember(3)]
        public int RowSize { get; set; }

        [ProtoMember(4)]
        public List<CellType> CellDatas { get; set; }
    }

    [ProtoContract]
    public class BlockGroupData
    {
        /// <summary>
        /// Groups are checked in list order; the first whose AppearUntilTurn is at least the
        /// current turn is used.
        /// </summary>
        [ProtoMember(1)]
        public int AppearUntilTurn { get; set; }

        [ProtoMember(2)]
        public List<BlockData> BlockDatas { get; set; }

        ReadOnlyCollection<int> _blockDataPbList;
        /// <summary>
        /// Builds the weight list on first call and caches it, so later changes to BlockDatas are
        /// not reflected. A null BlockDatas yields an empty list.
        /// </summary>
        public ReadOnlyCollection<int> GetBlockDataPbList()
        {
            if (_blockDataPbList != null) return _blockDataPbList;
            
            if (BlockDatas != null)
                _blockDataPbList = BlockDatas.Select(v => v.Pb).ToList().AsReadOnly();
            else
                _blockDataPbList = new ReadOnlyCollection<int>(new List<int>());

            return _blockDataPbList;
        }
    }

    [ProtoContract]
    public class ItemData
    {
        [ProtoMember(1)]
        public int Pb { get; set; }

        [ProtoMember(2)]
        public CellType Type { get; set; }
    }

    [ProtoContract]
    public class MiniGame02Config : IGameNonTableData
    {
        public static MiniGame02Config Data = null;

        /// <summary>
        /// Number of blocks offered each turn.
        /// </summary>
        public const int AppearBlockCount = 3;

        [ProtoMember(1)]
        public int RewardTurnInterval { get; set; }

        [ProtoMember(2)]
        public int RewardTurnBonusScore { get; set; }

        [ProtoMember(3)]
        public List<int> LineBonusScoreList { get; set; }

        [ProtoMember(4)]
        public int ContinueBombSize { get; set; }

        [ProtoMember(5)]
        public List<BlockGroupData> BlockDataGroups { get; set; }

        [ProtoMember(6)]
        public List<int> ItemSpawnPercentByTurnList { get; set; }

        [ProtoMember(7)]
        public List<ItemData> ItemDataList { get; set; }

        ReadOnlyCollection<int> _itemSpawnProbList;

        public void Loaded()
        {
            // Same order as ItemDataList, so a drawn index selects the matching entry in
            // PickItemData.
            _itemSpawnProbList = ItemDataList.Select(d => d.Pb).ToList().AsReadOnly();
        }

        public int GetLineBonusScore(int line)
        {
            var index = line - 1;
            if (index < 0 || index >= LineBonusScoreList.Count)
                return 0;

            return LineBonusScoreList[index];
        }

        public List<BlockData> PickBlockDataList(int turn)
        {
            BlockGroupData group = null;
            for (int i = 0; i < BlockDataGroups.Count; ++i)
            {
                if (turn <= BlockDataGroups[i].AppearUntilTurn)
                {
                    group = BlockDataGroups[i];
                    break;
                }
            }
            // A turn past every group's AppearUntilTurn uses the last group.
            if (group == null)
                group = BlockDataGroups.Last();

            var results = new List<BlockData>(AppearBlockCount);
            var blockSpawnProbList = group.GetBlockDataPbList();
            if (blockSpawnProbList != null && blockSpawnProbList.Count > 0)
            {
                var pickedIndexList = ListPool<int>.Get();
                // Up to nine weighted draws, skipping repeats, stop once three distinct indices
                // are found.
                for (int i = 0; i < 9; ++i)
                {
                    var pickedIndex = Algorithm.PickRandomIndex(blockSpawnProbList);
                    if (pickedIndexList.Exists(index => index == pickedIndex))
                        continue;

                    pickedIndexList.Add(pickedIndex);
                    if (pickedIndexList.Count >= AppearBlockCount)
                        break;
                }

                // Picks are used only if all three were found. Otherwise results stays empty. For
                // example, weights [80, 10, 10] may draw index 0 too often to reach three.
                if (pickedIndexList.Count >= AppearBlockCount)
                {
                    foreach (var pickedIndex in pickedIndexList)
                    {
                        results.Add(group.BlockDatas[pickedIndex]);
                    }
                }
                // Returns the pooled list, which is fetched and released within this block.
                ListPool<int>.Release(pickedIndexList);
            }

            // Results hold either 0 or 3 blocks here, so this branch runs on an empty list.
            if (results.Count < AppearBlockCount)
            {
                // Calls the distinct picker with the group's blocks, the empty results and a count
                // of three, using a new XorRand.
                Algorithm.PickDistinctRandomList(group.BlockDatas, results, AppearBlockCount, new XorRand());
            }

            return results;
        }

        public bool IsItemSpawn(int turnCount)
        {
            // Turns are 1-based; turn 0 or less never spawns an item.
            int index = turnCount - 1;
            if (index < 0)
                return false;
           
            var randRange = XorRand.StaticRange(0, 100);
            // Turns past the list reuse the last percent; with [0, 10, 20], turn 5 uses 20.
            if (index >= ItemSpawnPercentByTurnList.Count)
                return randRange < ItemSpawnPercentByTurnList.Last();
            
            // StaticRange(0, 100) is compared below the percent, so a percent of 0 never spawns.
            return randRange < ItemSpawnPercentByTurnList[index];
        }

        public ItemData PickItemData()
        {            
            // Weighted draw over the item weights built in Loaded.
            return ItemDataList[Algorithm.PickRandomIndex(_itemSpawnProbList)];
        }

    }
}
