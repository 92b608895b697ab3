/*
 * Protobuf-serialized achievement rows plus a table that groups them by AchievementType once
 * loading finishes. The table's Loaded override files every row into a per-type list, and
 * GetAchievementDataList hands that list out by type. GetSocialId looks up a single row by id
 * through the base TryGet.
 */
using Domain;
using PelvarelLib.GameData;
using ProtoBuf;
using System.Collections.Generic;

namespace Domain
{
    [ProtoContract]
    public class AchievementData : IGameTableData<int>
    {
        public static AchievementDataTable Table;

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public string Desc { get; set; }

        [ProtoMember(4)]
        public AchievementType Type { get; set; }

        [ProtoMember(5)]
        public int GoalValue { get; set; }

        [ProtoMember(6)]
        public System.Numerics.BigInteger GoalGold { get; set; }

        [ProtoMember(7)]
        public int AvailableChapter { get; set; }

        [ProtoMember(8)]
        public int LimitTime { get; set; }

        [ProtoMember(9)]
        public int Gem { get; set; }

        [ProtoMember(10)]
        public string SocialId { get; set; }

        /// <summary>
        /// 데이터 로딩이 완료된 후 모든 테이블에 대한 참조가 완료된 이후 호출된다.
        /// </summary>
        public void Loaded()
        {
        }
    }

    public class AchievementDataTable : GameDataTable<int, AchievementData>
    {
        /// <summary>
        /// Filled once by Loaded. Each list keeps the order in which Values enumerates the rows,
        /// and a type with no rows has no key at all.
        /// </summary>
        private Dictionary<AchievementType, List<AchievementData>> _typeToDataLists = new Dictionary<AchievementType, List<AchievementData>>();

        /// <summary>
        /// 테이블 로딩이 완료된 이후 호출된다.
        /// </summary>
        protected override void Loaded()
        {
            foreach (var data in Values)
            {
                List<AchievementData> dataToList;
                // The first row of a type creates its list, so later rows of the same type append
                // to that same instance.
                if (!_typeToDataLists.TryGetValue(data.Type, out dataToList))
                {
                    dataToList = new List<AchievementData>();
                    _typeToDataLists[data.Type] = dataToList;
                }

                dataToList.Add(data);
            }
        }


        public List<AchievementData> GetAchievementDataList(AchievementType type)
        {
            List<AchievementData> dataToList;

            // Returns the stored list itself, not a copy, so a caller that adds or removes entries
            // changes what later callers see for this type. Null means no row has this type.
            if (_typeToDataLists.TryGetValue(type, out dataToList))
                return dataToList;

            return null;
        }

        public string GetSocialId(int id)
        {
            var data = TryGet(id);
            if (data != null)
            {
                return data.SocialId;
            }

            // A missing id yields string.Empty rather than null.
            return string.Empty;
        }
    }
}
