using System;
using System.Numerics;
using TrackableData;

namespace Domain
{
    /// <summary>
    /// Trackable time-limited quest record: data id, QuestState and EndTime, as protobuf members 1
    /// to 3.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public interface IUcTimeQuest : ITrackablePoco<IUcTimeQuest>
    {
        [ProtoBuf.ProtoMember(1)]
        int DataId { get; set; }

        [ProtoBuf.ProtoMember(2)]
        QuestState State { get; set; }

        [ProtoBuf.ProtoMember(3)]
        DateTime EndTime { get; set; }
    }
}
