/*
 * Buff definitions loaded from protobuf, with conditions whose Value string is read either as an
 * int id or as a TownBuildingGroupType name. BuffData.Loaded checks the duration and type rules,
 * then fills the per-grade Values list from DefaultValue, PlusValue and LastValue; GetValue reads
 * that list by grade. Fields without ProtoMember hold the grade, image path and text, which are
 * set at runtime through setters.
 */
using System.Collections.Generic;
using ProtoBuf;
using PelvarelLib.GameData;

namespace Domain
{
    [ProtoContract]
    public struct BuffCondition
    {
        [ProtoMember(1)]
        public BuffConditionType Type { get; set; }

        [ProtoMember(2)]
        public string Value { get; set; } // It can be an Id value or BuildingGroupType value.

        public int DataIdValue
        {
            // int.Parse throws FormatException when Value holds a non-numeric string, such as a
            // group name.
            get { return int.Parse(Value); }
        }

        public TownBuildingGroupType BuildingGroupType
        {
            // Enum.Parse accepts a member name or a numeric string and throws ArgumentException
            // otherwise.
            get { return (TownBuildingGroupType)(System.Enum.Parse(typeof(TownBuildingGroupType), Value)); }
        }
    }

    [ProtoContract]
    public class BuffData : IGameTableData<int>
    {
        public static BuffDataTable Table;

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public BuffType Type;

        [ProtoMember(4)]
        public bool IsPersistent { get; set; }

        [ProtoMember(5)]
        public int Duration { get; set; }

        [ProtoMember(6)]
        public List<BuffCondition> Conditions { get; set; }

        [ProtoMember(7)]
        public int DefaultValue { get; set; }

        [ProtoMember(8)]
        public int PlusValue { get; set; }

        [ProtoMember(9)]
        public int LastValue { get; set; }

        [ProtoMember(10)]
        public int ValueCount { get; set; }

        [ProtoMember(11)]
        public List<int> Values { get; set; }

        /// <summary>
        /// These fields have no ProtoMember, so they are not serialized and stay at their defaults
        /// after loading until their setters run.
        /// </summary>
        int _grade;

        string _buildingGroupImagePath;
        string _adviserAbilityValueText;

        public int GetGrade()
        {
            return _grade;
        }

        public void  SetGrade(int grade)
        {
            _grade = grade;
        }

        public string GetBuildingGroupImagePath()
        {
            return _buildingGroupImagePath;
        }

        public string  GetAdviserAbilityValueText()
        {
            return _adviserAbilityValueText;
        }

        public void SetBuildingGroupImagePath(string buildingGroupImagePath)
        {
            _buildingGroupImagePath = buildingGroupImagePath;
        }

        public void SetAdviserAbilityValueText(string adviserAbilityValueText)
        {
            _adviserAbilityValueText = adviserAbilityValueText;
        }
        /// <summary>
        /// 데이터 로딩이 완료된 후 모든 테이블에 대한 참조가 완료된 이후 호출된다.
        /// </summary>
        public void Loaded()
        {
            // Persistent buffs need a zero Duration, and non-persistent ones may not use
            // ProductTimeReduce. Either violation throws during loading.
            if (IsPersistent)
            {
                if (Duration != 0)
                    throw new System.InvalidOperationException(
                        string.Format("Dependent or persistent buff must have 0-duration [{0}:{1}]", Id, Name));
            }
            else
            {
                if (Type == BuffType.ProductTimeReduce)
                    throw new System.InvalidOperationException(
                        string.Format("The time buff can not use the 'ProductTimeReduce' type [{0}:{1}]", Id, Name));
            }

            // 안넣어졌다면 추가해준다.
            if (Values == null)
                Values = new List<int>();

            // Entries that are 0 or past the end of the list get DefaultValue + PlusValue * i, and
            // nonzero entries are kept. Example: Default 10, Plus 5, ValueCount 3 and Values [0,
            // 20] becomes [10, 20, 20]. Entries past ValueCount are left as they are.
            for (int i = 0; i < ValueCount; ++i)
            {
                int val = DefaultValue + PlusValue * i;
                if (i >= Values.Count)
                    Values.Add(val);
                else if (Values[i] == 0)
                    Values[i] = val;
            }

            // 값이 넣어져 있다면 마지막 값을 채워준다.
            if (LastValue != 0)
            {
                // A nonzero LastValue replaces the entry at ValueCount - 1, so it needs a
                // ValueCount of at least 1.
                Values[ValueCount - 1] = LastValue;
            }
        }

        public int GetValue(int grade)
        {
            // grade is a zero-based index into Values, and grades past the end read as 0.
            if (Values.Count <= grade)
            {
                return 0;
            }
            return Values[grade];
        }

        /// <summary>
        /// 버프타입 아이콘 패스 
        /// </summary>
        public string GetIconPathByBuffType()
        {
            // Both proceeds types share one icon, and types not listed get an empty path.
            switch (Type)
            {
                case BuffType.ProceedsBonus:
                    return "Texture/Ui/IconProceeds";
                case BuffType.ProceedsBonusBySite:
                    return "Texture/Ui/IconProceeds";
                case BuffType.ProductTimeReduce:
                    return "Texture/Ui/IconProductTime";
                case BuffType.UpgradeCostDiscount:
                    return "Texture/Ui/IconMoney";
                default:
                    return string.Empty;
            }            
        }

        public TownBuildingGroupType GetTownBuildingGroupTypeByCondition()
        {
            // Returns the group parsed from the first BuildingGroupType condition, or None when
            // there is no such condition.
            foreach (BuffCondition cond in Conditions)
            {
                if (cond.Type == BuffConditionType.BuildingGroupType)
                {
                    return cond.BuildingGroupType;
                }
            }
            return TownBuildingGroupType.None;
        }
    }

    public class BuffDataTable : GameDataTable<int, BuffData>
    {
        /// <summary>
        /// 테이블 로딩이 완료된 이후 호출된다.
        /// </summary>
        protected override void Loaded()
        {
        }
    }
}
