/*
 * Relocation tuning: fixed gold per early chapter, a compounding ratio for later chapters, and a
 * per-chapter point percent.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Numerics;

namespace Domain
{
    [ProtoContract]
    public class TownRelocationData
    {
        [ProtoMember(1)]
        public List<BigInteger> FixedGoldConditionByChapter { get; set; }
        [ProtoMember(2)]
        public float GoldRatioOfPreviousChapter { get; set; }
        [ProtoMember(3)]
        public int PointPercentByChapter { get; set; }
    }
}
