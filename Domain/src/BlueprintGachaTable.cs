/*
 * Blueprint gacha definitions, one looked up per BlueprintGachaType, each carrying a list of grade
 * pick entries. BlueprintGachaData lazily exposes the Pb values of PickDataList in the same order,
 * so an index drawn from them maps straight back into PickDataList, and GetPickData finds an entry
 * by grade. The table's Loaded override builds an array indexed by enum value, which GetByType
 * reads directly.
 */
using System.Collections.Generic;
using ProtoBuf;
using System.Collections.ObjectModel;
using System.Linq;
using PelvarelLib.GameData;

namespace Domain
{
    [ProtoContract]
    public class BlueprintGachaData : IGameTableData<int>
    {
        public static BlueprintGachaDataTable Table;

        private ReadOnlyCollection<int> _gradePickPbList;

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public BlueprintGachaType Type { get; set; }

        [ProtoMember(4)]
        public long Gem { get; set; }

        [ProtoMember(5)]
        public int Count { get; set; }

        [ProtoMember(6)]
        public List<BlueprintPickData> PickDataList { get; set; }

        /// <summary>
        /// The projection is cached on the first call, so later changes to PickDataList are not
        /// reflected. Position i of the result is PickDataList[i].Pb.
        /// </summary>
        public ReadOnlyCollection<int> GetGradePickPbList()
        {
            if (_gradePickPbList != null)
                return _gradePickPbList;

            _gradePickPbList = PickDataList.Select(v => v.Pb).ToList().AsReadOnly();
            return _gradePickPbList;
        }

        public BlueprintPickData GetPickData(TownBuildingGradeType grade)
        {
            if (PickDataList == null)
                return null;

            // Gives the first entry whose Grade matches, or null when the list is missing or no
            // entry has that grade.
            return PickDataList.FirstOrDefault(v => v.Grade == grade);
        }

        /// <summary>
        /// 데이터 로딩이 완료된 후 모든 테이블에 대한 참조가 완료된 이후 호출된다.
        /// </summary>
        public void Loaded()
        {
        }
    }


    public class BlueprintGachaDataTable : GameDataTable<int, BlueprintGachaData>
    {
        private BlueprintGachaData[] _dataByType;

        /// <summary>
        /// 테이블 로딩이 완료된 이후 호출된다.
        /// </summary>
        protected override void Loaded()
        {
            // There is one slot per defined enum value, so every BlueprintGachaType value must lie
            // in 0..count-1 or the assignment below throws IndexOutOfRangeException.
            _dataByType = new BlueprintGachaData[System.Enum.GetValues(typeof(BlueprintGachaType)).Length];

            foreach (var blueprintGachaData in Values)
            {
                // If two rows share a Type, the one enumerated last occupies the slot.
                _dataByType[((int)blueprintGachaData.Type)] = blueprintGachaData;
            }
        }


        public BlueprintGachaData GetByType(BlueprintGachaType type)
        {
            // Out-of-range values and types with no row both give null.
            if ((int)type >=0 && (int)type < _dataByType.Length)
            {
                return _dataByType[(int)type];
            }

            return null;
        }
    }
}
