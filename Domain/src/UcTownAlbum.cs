/*
 * Protobuf record for one town album entry. It holds an id, a time, a message and building ids
 * packed into a single string, along with totals for proceeds, level, harvests, talks and quizzes.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using System;

namespace Domain
{
    [ProtoContract]
    public class UcTownAlbum
    {
        [ProtoMember(1)]
        public int Id { get; set; }
        [ProtoMember(2)]
        public DateTime Time { get; set; }
        [ProtoMember(3)]
        public string Message { get; set; }
        [ProtoMember(4)]
        public string BuildingIds { get; set; }
        /// <summary>
        /// BigInteger lets the proceeds total grow past the range of any fixed-width integer.
        /// </summary>
        [ProtoMember(5)]
        public System.Numerics.BigInteger TotalProceeds { get; set; }
        [ProtoMember(6)]
        public int TotalLevel { get; set; }
        [ProtoMember(7)]
        public int HarvestCount { get; set; }
        [ProtoMember(8)]
        public int TalkCount { get; set; }
        [ProtoMember(9)]
        public int QuizCount { get; set; }
    }
}
