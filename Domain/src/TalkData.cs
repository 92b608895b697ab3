/*
 * Defines talk lines, the rewards tied to them, and talk rows with a building group, a chapter
 * window and choice and reward lists. TalkDataTable sorts rows after load by the leading digits of
 * their Id into quiz lines by group, info lines by group and vehicle lines. The Pick methods then
 * choose one row at random, falling back to the None group when a group has no entries.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using PelvarelLib.GameData;

using ProtoBuf;

namespace Domain
{
    [ProtoContract]
    public class TalkItem
    {
        [ProtoMember(1)]
        public string Message { get; set; }
        [ProtoMember(2)]
        public string Animation { get; set; }
        [ProtoMember(3)]
        public List<string> SoundList { get; set; }
    }

    /// <summary>
    /// GetCorrectPickRewardPb and GetIncorrectPickRewardPb read the Pb values of these entries.
    /// </summary>
    [ProtoContract]
    public class TalkReward
    {
        [ProtoMember(1)]
        public int     Pb         { get; set; }
        [ProtoMember(2)]
        public RewardBox Reward     { get; set; }
        [ProtoMember(3)]
        public TalkItem   TalkItem   { get; set; }
    }

    [ProtoContract]
    public class TalkData : IGameTableData<int>
    {
        public static TalkDataTable Table;
        
        #region Properties

        /// <summary>구분</summary>
        [ProtoMember(1)]    public int    Id               { get; set; }

        /// <summary>이름</summary>
        [ProtoMember(2)]    public string Name             { get; set; }

        /// <summary>건물 그룹</summary>
        [ProtoMember(3)]    public TownBuildingGroupType GroupType        { get; set; }

        /// <summary>유효기간(챕터)시작</summary>
        [ProtoMember(4)]    public int    AvailableChapterMin    { get; set; }

        /// <summary>유효기간(챕터)종료</summary>
        [ProtoMember(5)]    public int    AvailableChapterMax    { get; set; }
        
        /// <summary>대사</summary>
        [ProtoMember(6)]    public TalkItem TalkItem       { get; set; }

        /// <summary>선택보기</summary>
        [ProtoMember(7)]    public List<string> ChoiceList     { get; set; }

        /// <summary>정답 보상 목록</summary>
        [ProtoMember(8)]    public List<TalkReward> CorrectRewardList { get; set; }

        /// <summary>오답 보상 목록</summary>
        [ProtoMember(9)]    public List<TalkReward> IncorrectRewardList { get; set; }

        #endregion

        public void Loaded()
        {
        }

        /// <summary>
        /// Filled on the first call and then returned as is, so later changes to CorrectRewardList
        /// are not reflected.
        /// </summary>
        ReadOnlyCollection<int> _correctPickRewardPb;
        public ReadOnlyCollection<int> GetCorrectPickRewardPb()
        {
            if (_correctPickRewardPb != null)
            {
                return _correctPickRewardPb;
            }

            // ToList copies the values and AsReadOnly keeps callers from changing the cached list.
            var pbList = CorrectRewardList.Select(v => v.Pb).ToList().AsReadOnly(); 
            _correctPickRewardPb = pbList;

            return pbList;
        }

        ReadOnlyCollection<int> _incorrectPickRewardPb;
        /// <summary>
        /// Same caching as the correct-answer list, read from IncorrectRewardList.
        /// </summary>
        public ReadOnlyCollection<int> GetIncorrectPickRewardPb()
        {
            if (_incorrectPickRewardPb != null)
            {
                return _incorrectPickRewardPb;
            }

            var pbList = IncorrectRewardList.Select(v => v.Pb).ToList().AsReadOnly();
            _incorrectPickRewardPb = pbList;

            return pbList;
        }
    }
    public class TalkDataTable : GameDataTable<int, TalkData>
    {
        /// <summary>
        /// 건물 그룹타입 별 퀴즈 데이터 목록입니다.
        /// </summary>
        public Dictionary<TownBuildingGroupType, List<TalkData>> QuizDataByGroupTypeList { get; protected set; }

        /// <summary>
        /// 건물 그룹타입 별 정보 대사 데이터 목록입니다.
        /// </summary>
        public Dictionary<TownBuildingGroupType, List<TalkData>> SayDataByGroupTypeList { get; protected set; }

        /// <summary>
        /// 탈것 전용 정보 대사 데이터 목록입니다.
        /// </summary>
        public List<TalkData> SayDataByVehicleList { get; protected set; }

        /// <summary> 모든 데이터가 로딩된 이후에 호출됩니다. </summary>
        protected override void Loaded()
        {
            // All three collections are made new on each load, so a reload replaces the old
            // grouping.
            this.QuizDataByGroupTypeList = new Dictionary<TownBuildingGroupType, List<TalkData>>();
            this.SayDataByGroupTypeList = new Dictionary<TownBuildingGroupType, List<TalkData>>();
            this.SayDataByVehicleList = new List<TalkData>();

            foreach (var data in this.Values)
            {
                // Integer division drops the last five digits; for example Id 200200037 gives 2002
                // and goes to the info lines. Ids with other prefixes go into no list.
                var tableType = data.Id / 100000;
                switch (tableType)
                {
                    case 2001: // 퀴즈 대사
                        {
                            if (this.QuizDataByGroupTypeList.ContainsKey(data.GroupType) == false)
                            {
                                this.QuizDataByGroupTypeList.Add(data.GroupType, new List<TalkData>());
                            }
                            this.QuizDataByGroupTypeList[data.GroupType].Add(data);
                        }
                        break;
                    case 2002: // 정보 대사: 건물/시설/NPC
                        {
                            if (this.SayDataByGroupTypeList.ContainsKey(data.GroupType) == false)
                            {
                                this.SayDataByGroupTypeList.Add(data.GroupType, new List<TalkData>());
                            }
                            this.SayDataByGroupTypeList[data.GroupType].Add(data);
                        }
                        break;
                    case 2003: // 정보 대사: 탈것
                        {
                            this.SayDataByVehicleList.Add(data);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A group with no quiz rows falls back to None, which must then exist as a key. The
        /// chapter window is applied only to the None group; other groups pick from all their rows
        /// whatever the chapter.
        /// </summary>
        public TalkData PickQuizTalkData(TownBuildingGroupType groupType, int chapter)
        {
            if (this.QuizDataByGroupTypeList.ContainsKey(groupType) == false)
            {
                groupType = TownBuildingGroupType.None;
            }

            if (groupType == TownBuildingGroupType.None)
            {
                // Min and Max both 0 means any chapter is allowed; otherwise, for chapter 4, a row
                // with Min 3 and Max 5 is kept and one with Min 6 and Max 9 is dropped.
                var noneQuizTalkDataList = this.QuizDataByGroupTypeList[groupType].Where(d => (d.AvailableChapterMin == 0 && d.AvailableChapterMax == 0) || (d.AvailableChapterMin <= chapter && d.AvailableChapterMax >= chapter)).ToList();
                return noneQuizTalkDataList.PickRandom();
            }
            else
            {
                return this.QuizDataByGroupTypeList[groupType].PickRandom();
            }
        }

        /// <summary>
        /// A missing group, or a branch chosen by XorRand.StaticRange, switches to the None group,
        /// so None must hold info rows.
        /// </summary>
        public TalkData PickSayDataForPeople(TownBuildingGroupType groupType)
        {
            if (this.SayDataByGroupTypeList.ContainsKey(groupType) == false)
            {
                groupType = TownBuildingGroupType.None;
            }
            else if (XorRand.StaticRange(0, 2) % 2 == 0)
            {
                // 정해진 그룹타입이 있지만 50% 확률로 None 타입을 선택하도록 처리
                groupType = TownBuildingGroupType.None;
            }

            return this.SayDataByGroupTypeList[groupType].PickRandom();
        }

        public TalkData PickSayDataForVehicle()
        {
            return this.SayDataByVehicleList.PickRandom();
        }
    }
}
