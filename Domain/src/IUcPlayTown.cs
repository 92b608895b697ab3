using System.Numerics;
using TrackableData;

namespace Domain
{
    /// <summary>
    /// Trackable per-town play record serialized by protobuf-net. Member numbers 1 to 5 fix the
    /// wire layout, so renumbering breaks data encoded earlier.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public interface IUcPlayTown : ITrackablePoco<IUcPlayTown>
    {
        [ProtoBuf.ProtoMember(1)]
        int DataId { get; set; }

        [ProtoBuf.ProtoMember(2)]
        int TalkCount { get; set; }

        [ProtoBuf.ProtoMember(3)]
        int QuizCount { get; set; }

        [ProtoBuf.ProtoMember(4)]
        TownPhotoState PhotoState { get; set; }

        [ProtoBuf.ProtoMember(5)]
        int TownFlag { get; set; }
    }
}
