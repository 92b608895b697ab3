/*
 * Describes quests and their missions, and sorts them into two kinds. The kind comes from a
 * numeric range of the quest Id, not from a stored flag. Each QuestData.Loaded call checks that
 * its kind has the rewards it needs. The table then splits all rows into TownList and TimeList and
 * looks missions up by position.
 */
using System;
using System.Collections.Generic;
using PelvarelLib.GameData;
using ProtoBuf;

namespace Domain
{
    [ProtoContract]
    public class MissionData
    {
        [ProtoMember(1)]
        public int Index { get; set; }
        [ProtoMember(2)]
        public MissionType Type { get; set; }
        [ProtoMember(3)]
        public int IssueValue { get; set; }
        [ProtoMember(4)]
        public int GoalValue1 { get; set; }
        [ProtoMember(5)]
        public int GoalValue2 { get; set; }
        [ProtoMember(6)]
        public string GoalGold { get; set; }
        [ProtoMember(7)]
        public int CompletionGem { get; set; }
        [ProtoMember(8)]
        public RewardBox Reward { get; set; }
        
        [ProtoMember(9)]
        public string AcceptMessage { get; set; }
    }

    [ProtoContract]
    public class QuestData : IGameTableData<int>
    {
        public static QuestDataTable Table;

        [ProtoMember(1)]
        public int Id { get; set; }
        [ProtoMember(2)]
        public string Name { get; set; }
        [ProtoMember(3)]
        public int Time { get; set; }          
        [ProtoMember(4)]
        public int IncreaseTime { get; set; }  
        [ProtoMember(5)]
        public int IncreaseTimeGem { get; set; }  
        [ProtoMember(6)]
        public bool IsRandom { get; set; }     
        [ProtoMember(7)]
        public List<MissionData> MissionList { get; set; }
        [ProtoMember(8)]
        public RewardBox ClearReward { get; set; }
        
        /// <summary>
        /// Integer division keeps the Id's leading digits: 180100005 / 100000 is 1801, so that Id
        /// is a town quest. Any other prefix counts as a time quest.
        /// </summary>
        public bool IsTownQuest => (Id / 100000) == 1801;
        
        public void Loaded()
        {
            // validate
            if (IsTownQuest)
            {
                // A town quest needs a reward on every mission. Its ClearReward is not checked,
                // and a null MissionList throws NullReferenceException here.
                foreach (var data in MissionList)
                {
                    if (data.Reward == null)
                    {
                        throw new InvalidOperationException($"TownQuest reward missing! [{Id}]");
                    }
                }
            }
            else
            {
                // Time quests need only ClearReward; their mission rewards are not checked.
                if (ClearReward == null)
                {
                    throw new InvalidOperationException($"TimeQuest reward missing! [{Id}]");
                }
            }
        }
    }
    
    public class QuestDataTable : GameDataTable<int, QuestData>
    {
        public List<QuestData> TownList { get; protected set; }
        public List<QuestData> TimeList { get; protected set; }

        /// <summary>
        /// Both lists are rebuilt from scratch each time, in the order Values yields rows.
        /// </summary>
        protected override void Loaded()
        {
            TownList = new List<QuestData>();
            TimeList = new List<QuestData>();
            
            foreach (var data in Values)
            {
                if (data.IsTownQuest)
                {
                    TownList.Add(data);
                }
                else
                {
                    TimeList.Add(data);
                }
            }
        }

        /// <summary>
        /// Returns null when TryGet yields no quest or when missionIndex is outside MissionList.
        /// The index is the list position, not the Index field of MissionData.
        /// </summary>
        public MissionData GetMissionData(int questDataId, int missionIndex)
        {
            var questData = TryGet(questDataId);
            if (questData == null)
            {
                return null;
            }

            if (missionIndex < 0 || missionIndex >= questData.MissionList.Count)
            {
                return null;
            }

            return questData.MissionList[missionIndex];
        }
    }
}
