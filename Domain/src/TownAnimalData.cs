/*
 * Protobuf row for a town animal with its animation path and move speed. IsValid tells whether a
 * data id falls in the town animal id range.
 */
using PelvarelLib.GameData;
using ProtoBuf;

namespace Domain
{
    [ProtoContract]
    public class TownAnimalData : IGameTableData<int>
    {
        public static TownAnimalDataTable Table;

        #region Properties

        /// <summary>구분</summary>
        [ProtoMember(01)] public int Id { get; set; }

        /// <summary>이름</summary>
        [ProtoMember(02)] public string Name { get; set; }

        /// <summary>애니매이션 경로</summary>
        [ProtoMember(03)] public string Path { get; set; }

        /// <summary>이동 속도</summary>
        [ProtoMember(04)] public int MoveSpeed { get; set; }
        #endregion

        public void Loaded()
        {
        }

        #region Utility Class Method

        /// <summary>
        /// 데이터 ID가 Town animal 타입인 지 체크합니다.
        /// </summary>
        public static bool IsValid(int id)
        {
            // Integer division keeps the leading digits: 170000123 / 10000000 is 17, so it is
            // true, while 18000000 gives 1, so it is false.
            return id / 10000000 == 17;
        }

        #endregion
    }
}
