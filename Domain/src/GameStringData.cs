/*
 * Declares two protobuf row types that carry one text column per supported language. Both types
 * share the same tags, 11 through 22. Each row type gets a table keyed by string, whose Loaded
 * hook does no extra indexing. A static Table field on each row type holds its table.
 */
using PelvarelLib.GameData;
using ProtoBuf;

namespace Domain
{
    /// <summary>
    /// Row type for the text table reached through GameStringData.Table.
    /// </summary>
    [ProtoContract]
    public class GameStringData : StringData
    {
        public static GameStringDataTable Table;

        [ProtoMember(11)]
        public string English;
        [ProtoMember(12)]
        public string Korean;
        [ProtoMember(13)]
        public string Spanish;
        [ProtoMember(14)]
        public string French;
        [ProtoMember(15)]
        public string Italian;
        [ProtoMember(16)]
        public string Portuguese;
        [ProtoMember(17)]
        public string Turkish;
        [ProtoMember(18)]
        public string Indonesian;
        [ProtoMember(19)]
        public string Russian;
        [ProtoMember(20)]
        public string ChineseSimplified;
        [ProtoMember(21)]
        public string ChineseTraditional;
        [ProtoMember(22)]
        public string Japanese;
    }
    
    /// <summary>
    /// Loaded adds nothing beyond the base table's loading.
    /// </summary>
    public class GameStringDataTable : GameDataTable<string, GameStringData>
    {
        protected override void Loaded()
        {
        }
    }
    
    /// <summary>
    /// Same column layout as GameStringData, but kept as a separate type with its own static table.
    /// </summary>
    [ProtoContract]
    public class GameClientStringData : StringData
    {
        public static GameClientStringDataTable Table;

        [ProtoMember(11)]
        public string English;
        [ProtoMember(12)]
        public string Korean;
        [ProtoMember(13)]
        public string Spanish;
        [ProtoMember(14)]
        public string French;
        [ProtoMember(15)]
        public string Italian;
        [ProtoMember(16)]
        public string Portuguese;
        [ProtoMember(17)]
        public string Turkish;
        [ProtoMember(18)]
        public string Indonesian;
        [ProtoMember(19)]
        public string Russian;
        [ProtoMember(20)]
        public string ChineseSimplified;
        [ProtoMember(21)]
        public string ChineseTraditional;
        [ProtoMember(22)]
        public string Japanese;
    }

    public class GameClientStringDataTable : GameDataTable<string, GameClientStringData>
    {
        protected override void Loaded()
        {
        }
    }
}
