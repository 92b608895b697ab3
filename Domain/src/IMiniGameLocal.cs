/*
 * Actor interface for mini-game rank data, which travels as encoded byte arrays. RefreshData takes
 * a whole list, and NotifyDataChange takes a single entry.
 */
using Akka.Interfaced;
using System.Collections.Generic;

namespace Domain
{
    public interface IMiniGameLocal_NoReply
    {
        void RefreshData(List<byte[]> rankDataEncodedList);
        void NotifyDataChange(byte[] rankDataEncoded);
        void GetRankData(int dataId, int cachedVersion);
    }

    public interface IMiniGameLocal : IInterfacedActor
    {
        Task RefreshData(List<byte[]> rankDataEncodedList);
        Task NotifyDataChange(byte[] rankDataEncoded);
        /// <summary>
        /// The caller passes its cached version along with the data id and gets encoded bytes back.
        /// </summary>
        Task<byte[]> GetRankData(int dataId, int cachedVersion);
    }
}
