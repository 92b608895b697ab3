/*
 * Describes leaderboard rows and builds a lookup from leaderboard type to row, so a type can be
 * resolved to its SocialId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelvarelLib.GameData;
using ProtoBuf;

namespace Domain
{
    [ProtoContract]
    public class LeaderBoardData : IGameTableData<int>
    {
        public static LeaderBoardDataTable Table;

        [ProtoMember(1)]
        public int Id { get; set; }
        [ProtoMember(2)]
        public string Name { get; set; }
        [ProtoMember(3)]
        public LeaderBoardType Type { get; set; }
        [ProtoMember(4)]
        public string SocialId;

        public void Loaded()
        {   
        }
    }
    
    public class LeaderBoardDataTable : GameDataTable<int, LeaderBoardData>
    {      
        /// <summary>
        /// Starts empty, so GetSocialId returns null until Loaded has run.
        /// </summary>
        private Dictionary<LeaderBoardType, LeaderBoardData> _typeToData = new Dictionary<LeaderBoardType, LeaderBoardData>();

        protected override void Loaded()
        {
            // ToDictionary throws ArgumentException if two rows share the same Type.
            _typeToData = Values.ToDictionary(v => v.Type, v => v);
        }

        /// <summary>
        /// Returns null for a type with no row.
        /// </summary>
        public string GetSocialId(LeaderBoardType type)
        {
            if (_typeToData.TryGetValue(type, out var data))
            {
                return data.SocialId;
            }

            return null;
        }
    }
}
