/*
 * Trackable progress of one quest mission. It holds int issue, delta and goal counters beside
 * BigInteger delta and goal gold, matching the BigInteger Gold on IUcUser. It is serialized as
 * protobuf members 1 to 7.
 */
using System;
using System.Numerics;
using TrackableData;

namespace Domain
{
    [ProtoBuf.ProtoContract]
    public interface IUcQuestMission : ITrackablePoco<IUcQuestMission>
    {
        [ProtoBuf.ProtoMember(1)]
        int DataId { get; set; }

        [ProtoBuf.ProtoMember(2)]
        int Index { get; set; }

        [ProtoBuf.ProtoMember(3)]
        int IssueValue { get; set; }

        [ProtoBuf.ProtoMember(4)]
        int DeltaValue { get; set; }

        [ProtoBuf.ProtoMember(5)]
        int GoalValue { get; set; }

        [ProtoBuf.ProtoMember(6)]
        BigInteger DeltaGold { get; set; }

        [ProtoBuf.ProtoMember(7)]
        BigInteger GoalGold { get; set; }
    }
}
