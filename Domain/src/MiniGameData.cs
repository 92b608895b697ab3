/*
 * Describes mini-game rows with score-threshold bonuses. The table sorts each game's bonus list
 * once at load time. GetBonus can then find the best bonus a score has reached.
 */
using System.Collections.Generic;
using System.Linq;
using PelvarelLib.GameData;
using ProtoBuf;

namespace Domain
{
    [ProtoContract]
    public class MiniGameBonus
    {
        [ProtoMember(1)]
        public int Score { get; set; }
        [ProtoMember(2)]
        public int Gem { get; set; }
        [ProtoMember(3)]
        public int BasicTicket { get; set; }
        [ProtoMember(4)]
        public int SpecialTicket { get; set; }
    }

    [ProtoContract]
    public class MiniGameData : IGameTableData<int>
    {
        public static MiniGameDataTable Table;
        
        [ProtoMember(1)]
        public int Id { get; set; }
        [ProtoMember(2)]
        public string Name { get; set; }
        [ProtoMember(3)]
        public bool IsService { get; set; }
        [ProtoMember(4)]
        public string Title { get; set; }
        [ProtoMember(5)]
        public string Body { get; set; }
        [ProtoMember(6)]
        public int AvailableChapter { get; set; }
        [ProtoMember(7)]
        public int MinRankScore { get; set; }
        [ProtoMember(8)]
        public int MaxGem { get; set; }
        [ProtoMember(9)]
        public int MaxBasicTicket { get; set; }
        [ProtoMember(10)]
        public int MaxSpecialTicket { get; set; }
        [ProtoMember(11)]
        public List<MiniGameBonus> BonusList { get; set; }
        
        /// <summary>
        /// Asset paths are built from Id alone.
        /// </summary>
        public string Bgm => $"Sound/BgmMiniGame/{Id}";
        public string AdviserPath => $"Prefab/Ui/MiniGameAdviser/{Id}";

        public string ThumbnailPath => $"Texture/MiniGameThumbnail/{Id}";

        public void Loaded()
        {
        }
    }
    
    public class MiniGameDataTable : GameDataTable<int, MiniGameData>
    {
        /// <summary>
        /// Keyed by game Id. Games whose BonusList is null get no entry.
        /// </summary>
        private Dictionary<int, List<MiniGameBonus>> _sortedBonusListTable = new Dictionary<int, List<MiniGameBonus>>();

        protected override void Loaded()
        {
            foreach (var data in Values)
            {
                if (data.BonusList != null)
                {
                    // OrderBy is stable, so bonuses with equal Score keep their listed order.
                    _sortedBonusListTable.Add(data.Id, data.BonusList.OrderBy(r => r.Score).ToList());
                }
            }
        }

        /// <summary>
        /// Returns the bonus with the highest threshold at or below the score. With thresholds 100,
        /// 500 and 1000, a score of 700 gets the 500 bonus. Returns null when the score is below
        /// 100 or the game has no list. Among equal thresholds the later entry wins.
        /// </summary>
        public MiniGameBonus GetBonus(int id, int score)
        {
            if (_sortedBonusListTable.TryGetValue(id, out var list))
            {
                return list.FindLast(r => r.Score <= score);
            }

            return null;
        }
    }
}
