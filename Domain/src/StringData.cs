/*
 * Base protobuf row for localized strings; the ProtoInclude tags 1 and 6 choose the subclass when
 * reading and must not clash with member tags 2 to 5.
 */
using PelvarelLib.GameData;
using ProtoBuf;

namespace Domain
{
    /// <summary>
    /// 다국어 문자열 데이터의 기본 클래스입니다.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(1, typeof(GameStringData))]
    [ProtoInclude(6, typeof(GameClientStringData))]
    public class StringData : IGameTableData<string>
    {
        #region Properties

        /// <summary>구분</summary>
        [ProtoMember(2)] public string Id { get; set; }

        /// <summary>이름</summary>
        [ProtoMember(3)] public string Name { get; set; }

        /// <summary>값</summary>
        [ProtoMember(4)] public string Value { get; set; }

        /// <summary>개발 참고용 설명</summary>
        [ProtoMember(5)] public string DevComment { get; set; }

        #endregion

        public string IdValue
        {
            get { return $"{Id}_{Value}"; }
        }

        /// <summary>
        /// Copies only Id from the argument into this instance and returns this; other properties
        /// stay as they were, and an argument that is not a StringData makes the cast throw.
        /// </summary>
        public object Copy(object destination)
        {
            Id = ((StringData)destination).Id;
            return this;
        }

        public virtual void Loaded()
        {
        }
    }
}
