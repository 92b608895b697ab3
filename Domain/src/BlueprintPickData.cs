/*
 * Protobuf-serialized pick entries for one blueprint grade, each holding a list of piece entries.
 * GetPiecePbList caches the Pb values of PieceDataList in the same order, so an index drawn from
 * them selects the matching piece entry.
 */
using System.Collections.Generic;
using ProtoBuf;
using System.Collections.ObjectModel;
using System.Linq;
using PelvarelLib.GameData;

namespace Domain
{
    [ProtoContract]
    public class BlueprintPickData
    {
        private ReadOnlyCollection<int> _piecePbList;

        [ProtoMember(1)]
        public int Pb { get; set; }
        /// <summary>
        /// 지도등급
        /// </summary>
        [ProtoMember(2)]
        public TownBuildingGradeType Grade { get; set; }

        /// <summary>
        /// 조각정보 성공이외는 실패
        /// </summary>
        [ProtoMember(3)]
        public List<BlueprintPickPieceData> PieceDataList { get; set; }

        public ReadOnlyCollection<int> GetPiecePbList()
        {
            // The list is cached after the first call, so later edits to PieceDataList are not
            // seen.
            if (_piecePbList != null)
                return _piecePbList;

            if (PieceDataList != null)
            {
                _piecePbList = PieceDataList.Select(v => v.Pb).ToList().AsReadOnly();
            }
            else
            {
                // A missing piece list becomes an empty collection, so callers can test Count
                // instead of checking for null.
                _piecePbList = new ReadOnlyCollection<int>(new List<int>());
            }

            return _piecePbList;
        }
    }

    [ProtoContract]
    public class BlueprintPickPieceData
    {
        [ProtoMember(1)]
        public int Pb { get; set; }
        /// <summary>
        /// 개수
        /// </summary>
        [ProtoMember(2)]
        public int Count { get; set; }
    }
}
