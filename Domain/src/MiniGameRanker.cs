/*
 * Protobuf records for mini game leaderboards: a single ranker entry that compares by value, and a
 * ranking snapshot that refills itself from bytes through a supplied type model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Domain
{
	[ProtoContract]
	public class MiniGameRanker
	{
        [ProtoMember(1)]
        public int Uid { get; set;}
        [ProtoMember(2)]
		public long Score { get; set; }
        [ProtoMember(3)]
        public int Rank { get; set;}     
		[ProtoMember(4)]
		public string UserName { get; set; }

        /// <summary>
        /// Equal only when all four fields match; UserName uses string equality, so two null names
        /// count as equal.
        /// </summary>
        public override bool Equals(Object value)
        {
            if (value == null) return false;
            if (this == value) return true;

            MiniGameRanker target = value as MiniGameRanker;
            if (target == null) return false;

            return 
                this.Uid == target.Uid &&
                this.Score.Equals(target.Score) && 
                this.Rank.Equals(target.Rank) && 
                this.UserName == target.UserName;
        }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    [ProtoContract]
    public class MiniGameRankData
    {
		[ProtoMember(1)]
		public int DataId;

        [ProtoMember(2)]
        public int Version { get; set; }

        [ProtoMember(3)]
		public List<MiniGameRanker> RankerList { get; set; }

        /// <summary>
        /// Fills this snapshot from its protobuf bytes.
        /// </summary>
        public void Decode(byte[] data, TypeModel model)
        {
            // Cleared first because protobuf-net merges into an existing instance and appends
            // repeated fields onto a list already present, which would mix old rankers with the
            // new ones.
            RankerList = null;
            model.Deserialize(new MemoryStream(data), this, typeof(MiniGameRankData));
        }
    }
}
