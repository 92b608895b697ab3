/*
 * Game event payloads implementing IGameEvent; they carry only data and no behavior.
 */
namespace Mivorio
{
    /// <summary>
    /// Carries no data; its type alone is the signal.
    /// </summary>
    public class GeGameSceneStart : IGameEvent
    {
    }
    
    public class GeTownSiteUnlocked : IGameEvent
    {
        public int SiteIndex { get; set; }
    }

    /// <summary>
    /// plyTown에 건물이 추가되면 보냅니다
    /// </summary>
    public class GeAddPlayBuilding : IGameEvent
    {
        public int Chapter { get; set; }
        public int SiteIndex { get; set; }
        public int BuildingDataId { get; set; }
        public bool IsInitialize { get; set; }
    }

    /// <summary>
    /// plyTown에 건물이 제거되면 보냅니다
    /// </summary>
    public class GeRemovePlayBuilding : IGameEvent
    {
        public int Chapter { get; set; }
        public int SiteIndex { get; set; }
    }

    /// <summary>
    /// 신분(평민, 발명가, 흥신)이 변할 때 보냅니다.
    /// </summary>
    public class GeAssignAdviserChanged : IGameEvent
    {
    }

    public class GeGoldChanged : IGameEvent
    {
        /// <summary>
        /// Gold deltas use BigInteger while gem and point deltas use long; Reason and DataId
        /// describe the source of each change.
        /// </summary>
        public System.Numerics.BigInteger Delta { get; set; }
        public Domain.UserContextChangeReason Reason { get; set; }
        public int DataId { get; set; }
    }

    public class GeGemChanged : IGameEvent
    {
        public long Delta { get; set; }
        public Domain.UserContextChangeReason Reason { get; set; }
        public int DataId { get; set; }
    }

    public class GePointChanged : IGameEvent
    {
        public long Delta { get; set; }
        public Domain.UserContextChangeReason Reason { get; set; }
        public int DataId { get; set; }
    }
}
