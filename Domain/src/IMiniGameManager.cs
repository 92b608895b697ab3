/*
 * Actor interface for mini-game scoring; only the awaited UpdateScore returns an int.
 */
using Akka.Interfaced;

namespace Domain
{
    public interface IMiniGameManager_NoReply
    {
        void RefreshAll();
        void UpdateScore(int uid, int dataId, int score);
    }

    public interface IMiniGameManager : IInterfacedActor
    {
        Task RefreshAll();
        Task<int> UpdateScore(int uid, int dataId, int score);
    }
}
