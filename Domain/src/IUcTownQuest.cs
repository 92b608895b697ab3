using System.Numerics;
using TrackableData;

namespace Domain
{
    /// <summary>
    /// Trackable town quest record; CompletedIndex is a long while DataId is an int.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public interface IUcTownQuest : ITrackablePoco<IUcTownQuest>
    {
        [ProtoBuf.ProtoMember(1)]
        int DataId { get; set; }

        [ProtoBuf.ProtoMember(2)]
        QuestState State { get; set; }

        [ProtoBuf.ProtoMember(3)]
        long CompletedIndex { get; set; }
    }
}
