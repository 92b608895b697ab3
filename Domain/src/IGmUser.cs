/*
 * GM-only adjustments to a user actor, declared in the two shapes Akka.Interfaced uses. IGmUser
 * returns a Task from each call so the caller can await it. IGmUser_NoReply lists the same calls
 * as void, for sends that expect nothing back. The amounts cover gold, gem, point, both ticket
 * kinds and total proceeds, plus time, quest, totem, tutorial and town actions.
 */
using Akka.Interfaced;
using System.Numerics;

namespace Domain
{
    /// <summary>
    /// Void mirror of IGmUser: the same calls, sent without waiting for any result.
    /// </summary>
    public interface IGmUser_NoReply
    {
        /// <summary>
        /// Gold and total proceeds take BigInteger, matching the BigInteger Gold on IUcUser; gem,
        /// point and ticket amounts take long like IUcUser's fields.
        /// </summary>
        void IncGoldByGm(BigInteger value);
        void DecGoldByGm(BigInteger value);
        void IncGemByGm(long value);
        void DecGemByGm(long value);
        void IncPointByGm(long value);
        void DecPointByGm(long value);
        void IncBasicTicketByGm(long value);
        void DecBasicTicketByGm(long value);
        void IncSpecialTicketByGm(long value);
        void DecSpecialTicketByGm(long value);
        void IncTotalProceedsByGm(BigInteger value);
        void DecTotalProceedsByGm(BigInteger value);
        void AddPlayBuildingTimeAllByGm(int minutes);
        void CompleteTownQuestMissionByGm(int missionIndex);
        void SetTimeQuestRemainTimeByGm(int seconds);
        void DetachTotemBuffByGm();
        void FinishTutorialByGm();
        void RelocateTownByGm(int count);
    }

    /// <summary>
    /// Awaitable form of the same calls; each returns a Task the caller can await.
    /// </summary>
    public interface IGmUser : IInterfacedActor
    {
        Task IncGoldByGm(BigInteger value);
        Task DecGoldByGm(BigInteger value);
        Task IncGemByGm(long value);
        Task DecGemByGm(long value);
        Task IncPointByGm(long value);
        Task DecPointByGm(long value);
        Task IncBasicTicketByGm(long value);
        Task DecBasicTicketByGm(long value);
        Task IncSpecialTicketByGm(long value);
        Task DecSpecialTicketByGm(long value);
        Task IncTotalProceedsByGm(BigInteger value);
        Task DecTotalProceedsByGm(BigInteger value);
        Task AddPlayBuildingTimeAllByGm(int minutes);
        Task CompleteTownQuestMissionByGm(int missionIndex);
        Task SetTimeQuestRemainTimeByGm(int seconds);
        Task DetachTotemBuffByGm();
        Task FinishTutorialByGm();
        Task RelocateTownByGm(int count);
    }
}
