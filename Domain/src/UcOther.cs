/*
 * Groups small protobuf records: a value with an expiry date, a gift entry with text fields and a
 * registration time, and a wrapper for one timestamp.
 */
using System;
using System.Numerics;
using ProtoBuf;

namespace Domain
{
    [ProtoContract]
    public class UcUserValue
    {
        [ProtoMember(1)]
        public int Value { get; set; }
        [ProtoMember(2)]
        public DateTime ExpireDate { get; set; }
    }

    [ProtoContract]
    public class UcGift
    {
        /// <summary>
        /// Gifts count as expired 30 days after RegDate. This static field is shared by every gift
        /// and is not readonly, so changing it affects all of them.
        /// </summary>
        [ProtoIgnore]
        static public TimeSpan ExpirationPeriod = new TimeSpan(30, 0, 0, 0);
        [ProtoMember(1)]
        public int Value { get; set; }
        [ProtoMember(2)]
        public byte Type { get; set; }
        [ProtoMember(3)]
        public string Msg0 { get; set; }
        [ProtoMember(4)]
        public string Msg1 { get; set; }
        [ProtoMember(5)]
        public string Icon { get; set; }
        [ProtoMember(6)]
        public DateTime RegDate { get; set; }

        [ProtoIgnore]
        static public int GiftMaxCount = 100;
        /// <summary>
        /// RegDate is compared with the current UTC time, so it must hold UTC. A gift exactly 30
        /// days old is still valid, because the test is strictly greater.
        /// </summary>
        public bool IsExpired()
        {
            return DateTime.UtcNow - RegDate > ExpirationPeriod;
        }
    }

    [ProtoContract]
    public class UcTimeValue
    {
        [ProtoMember(1)]
        public DateTime TimeValue { get; set; }
    }
}
