/*
 * Defines the protobuf-serialized records for an adviser gacha: its type, point value and list of
 * Pb/grade entries. GetGradePbList projects that list down to the Pb numbers alone and caches the
 * projection.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Domain
{
    [ProtoContract]
    public class AdviserGachaPb
    {
        [ProtoMember(1)]
        public int Pb { get; set; }
        [ProtoMember(2)]
        public TownPeopleGradeType Grade { get; set; }
    }

    [ProtoContract]
    public class AdviserGacha
    {
        /// <summary>
        /// Filled on the first GetGradePbList call and returned as-is afterwards.
        /// </summary>
        private ReadOnlyCollection<int> _gradePickPbList;

        [ProtoMember(1)]
        public AdviserGachaType Type { get; set; }
        [ProtoMember(2)]
        public long Point { get; set; }
        [ProtoMember(3)]
        public List<AdviserGachaPb> GradePbList { get; set; }

        /// <summary>
        /// Later edits or replacement of GradePbList are not reflected once the cache is filled. A
        /// null GradePbList on the first call makes Select throw ArgumentNullException.
        /// </summary>
        public ReadOnlyCollection<int> GetGradePbList()
        {
            if (_gradePickPbList != null)
            {
                return _gradePickPbList;
            }
            else
            {
                var result = GradePbList.Select(v => v.Pb).ToList().AsReadOnly();
                _gradePickPbList = result;
                return result;
            }
        }
    }
}
