/*
 * Describes one shop product row, read from protobuf data and kept in the static Table, with its
 * prices, purchase limits, sale window, reward fields and store product ids. Loaded checks that
 * the row's reward fields fit its category and throws if they do not. GetRewardBundleCount counts
 * how many reward slots hold a positive value.
 */
using System;
using PelvarelLib.GameData;
using ProtoBuf;

namespace Domain
{
    /// <summary>
    /// The ProtoMember numbers are the protobuf wire tags, so changing or reusing one stops data
    /// written with the old numbering from reading back into the same properties.
    /// </summary>
    [ProtoContract]
    public class ShopProductData : IGameTableData<int>
    {
        /// <summary>GameData 데이터를 저장하는 테이블입니다.</summary>
        public static ShopProductDataTable Table;

        /// <summary>어드바이저의 최대 구매(선택) 개수입니다.</summary>
        public const int ShopAdviserCount = 3;

        /// <summary>블루 프린트의 최대 구매(선택) 개수입니다.</summary>
        public const int ShopBlueprintCount = 3;

        #region Properties
        
        /// <summary>구분</summary>
        [ProtoMember(01)] public int Id { get; set; }

        /// <summary>이름</summary>
        [ProtoMember(02)] public string Name { get; set; }

        /// <summary>카테고리</summary>
        [ProtoMember(03)] public ShopCategoryType Category { get; set; }

        /// <summary>광고시간</summary>
        [ProtoMember(04)] public int AdsInterval { get; set; }

        /// <summary>구매제한수량</summary>
        [ProtoMember(05)] public int PurchaseLimitCount { get; set; }

        /// <summary>구매제한수량(일단위)</summary>
        [ProtoMember(06)] public int PurchaseDailyLimitCount { get; set; }

        /// <summary>구매제한수량(주단위)</summary>
        [ProtoMember(07)] public int PurchaseWeeklyLimitCount { get; set; }

        /// <summary>노출제한챕터</summary>
        [ProtoMember(08)] public int ChapterLimit { get; set; }

        /// <summary>노출회원가입일(일단위)</summary>
        [ProtoMember(09)] public int RegisterTimeLimit { get; set; }

        /// <summary>판매시작시각</summary>
        [ProtoMember(10)] public DateTime SellStartTime { get; set; }

        /// <summary>판매종료시각</summary>
        [ProtoMember(11)] public DateTime SellEndTime { get; set; }

        /// <summary>젬 가격</summary>
        [ProtoMember(12)] public int GemPrice { get; set; }

        /// <summary>포인트 가격</summary>
        [ProtoMember(13)] public int PointPrice { get; set; }

        /// <summary>젬</summary>
        [ProtoMember(14)] public int Gem { get; set; }

        /// <summary>포인트</summary>
        [ProtoMember(15)] public int Point { get; set; }

        /// <summary>일반티켓</summary>
        [ProtoMember(16)] public int BasicTicket { get; set; }

        /// <summary>스페셜티켓</summary>
        [ProtoMember(17)] public int SpecialTicket { get; set; }

        /// <summary>TownData.json 의 Id 값입니다.</summary>
        [ProtoMember(18)] public int TownDataId { get; set; }

        /// <summary>TownBuildingData.json 의 Id 값입니다.</summary>
        [ProtoMember(19)] public int TownBuildingDataId0 { get; set; }

        /// <summary>TownBuildingData.json 의 개수입니다.</summary>
        [ProtoMember(20)] public int TownBuildingCount0 { get; set; }

        /// <summary>TownBuildingData.json 의 Id 값입니다.</summary>
        [ProtoMember(21)] public int TownBuildingDataId1 { get; set; }

        /// <summary>TownBuildingData.json 의 개수입니다.</summary>
        [ProtoMember(22)] public int TownBuildingCount1 { get; set; }

        /// <summary>TownBuildingData.json 의 Id 값입니다.</summary>
        [ProtoMember(23)] public int TownBuildingDataId2 { get; set; }

        /// <summary>TownBuildingData.json 의 개수입니다.</summary>
        [ProtoMember(24)] public int TownBuildingCount2 { get; set; }

        /// <summary>AdviserData.json 의 Id 값입니다.</summary>
        [ProtoMember(25)] public int AdviserDataId0 { get; set; }

        /// <summary>AdviserData.json 의 개수입니다.</summary>
        [ProtoMember(26)] public int AdviserCount0 { get; set; }

        /// <summary>AdviserData.json 의 Id 값입니다.</summary>
        [ProtoMember(27)] public int AdviserDataId1 { get; set; }

        /// <summary>AdviserData.json 의 개수입니다.</summary>
        [ProtoMember(28)] public int AdviserCount1 { get; set; }

        /// <summary>AdviserData.json 의 Id 값입니다.</summary>
        [ProtoMember(29)] public int AdviserDataId2 { get; set; }

        /// <summary>AdviserData.json 의 개수입니다.</summary>
        [ProtoMember(30)] public int AdviserCount2 { get; set; }

        /// <summary>BuffData.json 의 Id 값입니다.</summary>
        [ProtoMember(31)] public int BuffDataId { get; set; }

        /// <summary>부스트 게임시간(초)</summary>
        [ProtoMember(32)] public int GameTime { get; set; }

        /// <summary>상품 추천순서</summary>
        [ProtoMember(33)] public int RecommendOrder { get; set; }

        /// <summary>상품 배너 이미지를 상대경로로 표시합니다.</summary>
        [ProtoMember(34)] public string ImagePath { get; set; }

        /// <summary>설명</summary>
        [ProtoMember(35)] public string Desc { get; set; }

        /// <summary>IAP 상품 아이디</summary>
        [ProtoMember(36)] public string IapProductId { get; set; }

        /// <summary>구글 스토어 상품 아이디</summary>
        [ProtoMember(37)] public string IapProductIdGg { get; set; }

        /// <summary>갤럭시 스토어 상품 아이디</summary>
        [ProtoMember(38)] public string IapProductIdGc { get; set; }
        
        #endregion

        /// <summary>
        /// Throws InvalidOperationException carrying the product Id when a row of a checked
        /// category has no reward; categories not listed in the switch pass with no check. Each
        /// check tests with == 0, so a negative value counts as a reward here, while
        /// GetRewardBundleCount counts only values above zero.
        /// </summary>
        public void Loaded()
        {
            switch (Category)
            {
                // Only the reward ids and amounts are tested, not TownBuildingCount or
                // AdviserCount, so a row with TownBuildingDataId0 = 5 and TownBuildingCount0 = 0
                // passes.
                case ShopCategoryType.Special:
                    // 스페셜 상품 카테고리에서 보상물이 하나도 없을 경우 에러로 간주함.
                    if (Gem == 0 && BasicTicket == 0 && SpecialTicket == 0 && Point == 0
                        && TownDataId == 0 && TownBuildingDataId0 == 0 && TownBuildingDataId1 == 0 && TownBuildingDataId2 == 0 
                        && AdviserDataId0 == 0 && AdviserDataId1 == 0 && AdviserDataId2 == 0 
                        && BuffDataId == 0 && GameTime == 0)
                    {
                        // The message carries the row's Id so a bad row can be found in the table
                        // data.
                        throw new InvalidOperationException($"No compensation for the product. ({this.Id})");
                    }
                    break;
                // Fails if all three building ids are zero or all three counts are zero; ids and
                // counts are not matched by slot, so TownBuildingDataId0 = 10 with only
                // TownBuildingCount1 = 2 passes.
                case ShopCategoryType.Blueprint:
                    // 청사진 상품 카테고리에서 연결된 설계도와 개수가 하나도 없으면 에러로 간주함.
                    if ((TownBuildingDataId0 == 0 && TownBuildingDataId1 == 0 && TownBuildingDataId2 == 0) ||
                        (TownBuildingCount0 == 0 && TownBuildingCount1 == 0 && TownBuildingCount2 == 0))
                    {
                        throw new InvalidOperationException($"No compensation for the product. ({this.Id})");
                    }
                    break;
                // Same test as the blueprint case, applied to the three adviser id and count
                // pairs.
                case ShopCategoryType.Adviser:
                    // 어드바이저 상품 카테고리에서 연결된 어드바이저와 개수가 하나도 없으면 에러로 간주함.
                    if ((AdviserDataId0 == 0 && AdviserDataId1 == 0 && AdviserDataId2 == 0) ||
                        (AdviserCount0 == 0 && AdviserCount1 == 0 && AdviserCount2 == 0))
                    {
                        throw new InvalidOperationException($"No compensation for the product. ({this.Id})");
                    }
                    break;
                // Only Gem is tested here; GemPrice and PointPrice do not take part in any check.
                case ShopCategoryType.Gem:
                    // 젬 상품 카테고리에서 GEM이 0이면 에러로 간주함.
                    if (Gem == 0)
                    {
                        throw new InvalidOperationException($"No compensation for the product. ({this.Id})");
                    }
                    break;
                // Same condition as the Special case, so both categories accept any single nonzero
                // reward field.
                case ShopCategoryType.Normal:
                    // 일반 카테고리에서 보상물이 하나도 없을 경우 에러로 간주함.
                    if (Gem == 0 && BasicTicket == 0 && SpecialTicket == 0 && Point == 0
                        && TownDataId == 0 && TownBuildingDataId0 == 0 && TownBuildingDataId1 == 0 && TownBuildingDataId2 == 0 
                        && AdviserDataId0 == 0 && AdviserDataId1 == 0 && AdviserDataId2 == 0 
                        && BuffDataId == 0 && GameTime == 0)
                    {
                        throw new InvalidOperationException($"No compensation for the product. ({this.Id})");
                    }
                    break;
            }
        }

        /// <summary>
        /// Counts each reward slot once if it holds a positive value, giving 0 to 11; slot counts,
        /// BuffDataId and GameTime are not counted. Example: Gem 100, TownBuildingDataId0 5 and
        /// AdviserDataId1 3 give 3.
        /// </summary>
        public int GetRewardBundleCount()
        {
            var count = 0;
            if (Gem > 0)
                count++;

            if (Point > 0)
                count++;

            if (BasicTicket > 0)
                count++;

            if (SpecialTicket > 0)
                count++;

            // Id slots are counted by their id alone, so a building id whose count is 0 still adds
            // one.
            if (TownDataId > 0)
                count++;

            if (TownBuildingDataId0 > 0)
                count++;

            if (TownBuildingDataId1 > 0)
                count++;

            if (TownBuildingDataId2 > 0)
                count++;

            if (AdviserDataId0 > 0)
                count++;

            if (AdviserDataId1 > 0)
                count++;

            if (AdviserDataId2 > 0)
                count++;
            // A row whose only rewards are BuffDataId or GameTime passes Loaded but returns 0
            // here.
            return count;
        }
    }
}
