using System.Numerics;

using PelvarelLib.GameData;

using ProtoBuf;

namespace Domain
{
    [ProtoContract]
    public class TownBuildingData : IGameTableData<int>
    {
        public static TownBuildingDataTable Table;

        #region Properties (Town)

        /// <summary>구분</summary>
        [ProtoMember(01)]    public int Id { get; set; }
        /// <summary>이름</summary>
        [ProtoMember(02)]    public string Name { get; set; }
        /// <summary>건물 진화 기준</summary>
        [ProtoMember(03)]    public TownBuildingGradeType GradeType { get; set; }
        /// <summary>건물 그룹</summary>
        [ProtoMember(04)]    public TownBuildingGroupType GroupType { get; set; }
        /// <summary>건물 출시 가능 스테이지</summary>
        [ProtoMember(05)]    public int AvailableChapter { get; set; }
        /// <summary>생산 시간(sec)</summary>
        [ProtoMember(06)]    public float ProductTime { get; set; }
        /// <summary>건물 생산 수익 금액(아이디 별 차등)</summary>
        [ProtoMember(07)]    public BigInteger Proceeds { get; set; }
        /// <summary>건물 생산 수익 금액(레벨 별 차등)</summary>
        [ProtoMember(08)]    public int ProceedsRefValueByLevel { get; set; }
        /// <summary>건물 일시 생산 수익 금액(레벨 별 차등)</summary>
        [ProtoMember(09)]    public int ProceedsOnceRefValueByBigLevel { get; set; }
        /// <summary>건물 지속 생산 수익 금액(레벨 별 차등)</summary>
        [ProtoMember(10)]    public int ProceedsContinuousRefValueByBigLevel { get; set; }
        /// <summary>건물 업그레이드 비용(아이디 별 차등)</summary>
        [ProtoMember(11)]    public BigInteger UpgradeCost { get; set; }
        /// <summary>건물 업그레이드 비용(레벨 별 차등)</summary>
        [ProtoMember(12)]    public int UpgradeCostRefValueByLevel { get; set; }

        #endregion

        public void Loaded()
        {

        }

        #region Utility Class Method

        public bool IsStartBuilding
        {
            get { return IsStartBuildingId(Id); }
        }

        /// <summary>
        /// 게임 시작시 기본으로 획득되는 건물인 지 체크합니다.
        /// </summary>
        public static bool IsStartBuildingId(int buildingDataId)
        {
            // E.g. 139900001 / 100000 = 1399 marks a start building.
            return buildingDataId / 100000 == 1399;
        }

        /// <summary>
        /// 게임 시작시 기본으로 획득되는 건물을 제외한 모든 건물의 경로는 아래 처럼 설정됩니다.  
        /// Texture/Building/(ID)_(Grade).png
        /// </summary>
        public string GetImagePath(int evGrade)
        {
            // Start buildings have one asset with no grade suffix, so evGrade is ignored for them;
            // e.g. Id 5 with grade 2 gives "5_2".
            var name = IsStartBuilding ? Id.ToString() : $"{Id}_{evGrade}";
            // There is no file extension; the path is meant for Unity resource loading.
            return $"Texture/Building/{name}";
        }

        /// <summary>
        /// 게임 시작시 기본으로 획득되는 건물을 제외한 모든 건물의 경로는 아래 처럼 설정됩니다.  
        /// Prefab/Building/(ID)_(Grade)
        /// </summary>
        public string GetPrefabPath(int evGrade)
        {
            var name = IsStartBuilding ? Id.ToString() : $"{Id}_{evGrade}";
            return $"Prefab/Building/{name}";
        }

        #endregion
    }
}
