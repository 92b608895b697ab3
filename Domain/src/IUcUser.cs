/*
 * Trackable user profile serialized by protobuf-net. It holds login times, GM level, name,
 * currencies, chapter progress, shop product slots, tutorial step and lifetime usage counters.
 * Member numbers 1 to 28 define the wire layout, so a new field needs a fresh number.
 * UnityIl2cppWorkaround builds a TrackablePocoTracker for this interface.
 */
using System;
using System.Numerics;
using TrackableData;

namespace Domain
{
    [ProtoBuf.ProtoContract]
    public interface IUcUser : ITrackablePoco<IUcUser>
    {
        [ProtoBuf.ProtoMember(1)]
        DateTime RegisterTime { get; set; }

        [ProtoBuf.ProtoMember(2)]
        DateTime LastLoginTime { get; set; }

        [ProtoBuf.ProtoMember(3)]
        DateTime LastLogoutTime { get; set; }

        /// <summary>
        /// Holds a GmLevel enum value, where GameMaster and GameManager are the same value.
        /// </summary>
        [ProtoBuf.ProtoMember(4)]
        GmLevel GmLevel { get; set; }

        [ProtoBuf.ProtoMember(5)]
        String UserName { get; set; }

        /// <summary>
        /// Gold is BigInteger while Gem, Point and both tickets are long; the GM adjustment calls
        /// on IGmUser use the same types.
        /// </summary>
        [ProtoBuf.ProtoMember(6)]
        BigInteger Gold { get; set; }

        [ProtoBuf.ProtoMember(7)]
        long Gem { get; set; }

        [ProtoBuf.ProtoMember(8)]
        long Point { get; set; }

        [ProtoBuf.ProtoMember(9)]
        long BasicTicket { get; set; }

        [ProtoBuf.ProtoMember(10)]
        long SpecialTicket { get; set; }

        [ProtoBuf.ProtoMember(11)]
        int Chapter { get; set; }

        [ProtoBuf.ProtoMember(12)]
        DateTime ChapterStartTime { get; set; }

        [ProtoBuf.ProtoMember(13)]
        int ChapterPlayTimeAccum { get; set; }

        [ProtoBuf.ProtoMember(14)]
        int ChapterPlayTimeCur { get; set; }

        [ProtoBuf.ProtoMember(15)]
        BigInteger ChapterTotalProceeds { get; set; }

        [ProtoBuf.ProtoMember(16)]
        Int32 CarnivalDataId { get; set; }

        [ProtoBuf.ProtoMember(17)]
        int AdviserGachaOpenCount { get; set; }

        /// <summary>
        /// Three adviser and three blueprint shop slots are stored as six numbered fields, not as
        /// lists.
        /// </summary>
        [ProtoBuf.ProtoMember(18)]
        int ShopAdviserProductId0 { get; set; }

        [ProtoBuf.ProtoMember(19)]
        int ShopAdviserProductId1 { get; set; }

        [ProtoBuf.ProtoMember(20)]
        int ShopAdviserProductId2 { get; set; }

        [ProtoBuf.ProtoMember(21)]
        int ShopBlueprintProductId0 { get; set; }

        [ProtoBuf.ProtoMember(22)]
        int ShopBlueprintProductId1 { get; set; }

        [ProtoBuf.ProtoMember(23)]
        int ShopBlueprintProductId2 { get; set; }

        [ProtoBuf.ProtoMember(24)]
        TutorialStep TutorialStep { get; set; }

        /// <summary>
        /// TotalGemUse is long, while the other lifetime counters below are Int32.
        /// </summary>
        [ProtoBuf.ProtoMember(25)]
        long TotalGemUse { get; set; }

        [ProtoBuf.ProtoMember(26)]
        Int32 TotalSpecialTicketUse { get; set; }

        [ProtoBuf.ProtoMember(27)]
        Int32 TotalShopPromotionBuy { get; set; }

        [ProtoBuf.ProtoMember(28)]
        Int32 TotalShopBlueprintBuy { get; set; }
    }
}
