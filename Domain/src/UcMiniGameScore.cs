/*
 * Protobuf record that pairs a mini-game score with an integer Day.
 */
using System.Numerics;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Domain
{
    [ProtoContract]
    public class UcMiniGameScore
    {
        [ProtoMember(1)]
        public int Score { get; set; }
        [ProtoMember(2)]
       public int Day { get; set; }
    }
}
