/*
 * Describes a reward bundle of currencies and tickets. Gold can be paid as a fixed amount or as a
 * multiple of the user's current per-second proceeds.
 */
using ProtoBuf;
using System.Numerics;

namespace Domain
{
    [ProtoContract]
    public class RewardBox
    {
        [ProtoMember(1)]
        public BigInteger Gold { get; set; }
        [ProtoMember(2)]
        public int GoldMulOfSumProceedsPerSec { get; set; }
        [ProtoMember(3)]
        public int Gem { get; set; }
        [ProtoMember(4)]
        public int Point { get; set; }
        [ProtoMember(5)]
        public int BasicTicket { get; set; }
        [ProtoMember(6)]
        public int SpecialTicket { get; set; }

        /// <summary>
        /// With a multiplier of 3 and proceeds of 50 per second, this returns 150. A zero
        /// multiplier returns 0 without reading userContext.
        /// </summary>
        public BigInteger GetValueGoldMulOfSumPerSec(TrackableUserContext userContext)
        {
            if (GoldMulOfSumProceedsPerSec == 0)
            {
                return 0;
            }
            
            return userContext.ProceedsAllSumPerSecond * GoldMulOfSumProceedsPerSec;
        }
    }
}
