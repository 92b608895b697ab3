/*
 * Trackable record of a scheduled fun event with a type, tag, start and end time and a raw Param
 * string. It is serialized with protobuf-net by the member numbers shown. Id is marked as the SQL
 * primary key and identity column.
 */
using System;
using TrackableData;

namespace Domain
{
    [ProtoBuf.ProtoContract]
    public interface IFunEvent : ITrackablePoco<IFunEvent>
    {
        [ProtoBuf.ProtoMember(1)]
        [TrackableProperty("sql.primary-key", "sql.identity")]
        int Id { get; set; }

        [ProtoBuf.ProtoMember(2)]
        string Type { get; set; }

        [ProtoBuf.ProtoMember(3)]
        string Tag { get; set; }

        [ProtoBuf.ProtoMember(4)]
        DateTime StartTime { get; set; }

        [ProtoBuf.ProtoMember(5)]
        DateTime EndTime { get; set; }

        [ProtoBuf.ProtoMember(6)]
        string Param { get; set; }
    }
}
