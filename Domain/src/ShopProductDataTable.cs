/*
 * Holds all shop product rows keyed by Id and, in Loaded, groups them by category into
 * DataByCategory, which every lookup by category reads, so Loaded must run before those calls.
 * PickShopBlueprintProductIdList builds a blueprint picker and a building-id to product-id map on
 * its first call, under a lock. It then uses the shop gacha data to pick buildings and maps each
 * pick back to a product Id.
 */
using System.Collections.Generic;
using System.Linq;
using PelvarelLib.GameData;

namespace Domain
{
    /// <summary>
    /// GameData 데이터를 저장하는 테이블입니다.  
    /// Table 에서 데이터를 읽고 쓰는 방법은 <see cref="GameDataTable{TTemplateId,TTemplateData}"/> 클래스를 참고하십시오.
    /// </summary>
    public class ShopProductDataTable : GameDataTable<int, ShopProductData>
    {
        /// <summary>
        /// Besides picking, this instance is the lock object that guards the one-time setup in
        /// PickShopBlueprintProductIdList.
        /// </summary>
        private BlueprintPicker _picker = new BlueprintPicker();

        /// <summary>
        /// Maps a blueprint product's TownBuildingDataId0 to that product's Id; it stays null until
        /// the first pick call fills it.
        /// </summary>
        private volatile Dictionary<int, int> _invTownDataIdToShopProductId;

        /// <summary>
        /// 카테고리별 상점 상품 데이터 리스트입니다.
        /// </summary>
        public Dictionary<ShopCategoryType, List<ShopProductData>> DataByCategory { get; protected set; }

        /// <summary> 모든 데이터가 로딩된 이후에 호출됩니다. </summary>
        protected override void Loaded()
        {
            // A new dictionary is made on each load, so a reload drops the old groups; a category
            // with no rows gets no key.
            this.DataByCategory = new Dictionary<ShopCategoryType, List<ShopProductData>>();
            foreach (var data in this.Values)
            {
                if (this.DataByCategory.ContainsKey(data.Category) == false)
                {
                    this.DataByCategory.Add(data.Category, new List<ShopProductData>());
                }

                this.DataByCategory[data.Category].Add(data);
            }
        }

        /// <summary>
        /// 카테고리에 해당하는 테이블 데이터 리스트를 반환합니다.
        /// </summary>
        public List<ShopProductData> GetDataByCategory(ShopCategoryType type)
        {
            if (this.DataByCategory.ContainsKey(type))
            {
                return this.DataByCategory[type];
            }
            // Returns null, not an empty list, for a category with no rows.
            return null;
        }

        /// <summary>
        /// 카테고리에 해당하는 테이블 데이터 리스트를 지정된 개수만큼 반환합니다.
        /// </summary>
        public List<ShopProductData> GetRandomDataByCategory(ShopCategoryType type, int count)
        {
            if (this.DataByCategory.ContainsKey(type))
            {
                var result = new List<ShopProductData>();
                // Fills result with up to count distinct rows of that category, using a new
                // XorRand for each call.
                Algorithm.PickDistinctRandomList(this.DataByCategory[type], result, count, new XorRand());
                return result;
            }
            return null;
        }

        /// <summary>
        /// Scans every row in order and returns the first whose generic, Google or Galaxy store
        /// product id equals productId, or null if none does.
        /// </summary>
        public ShopProductData GetShopProductData(string productId)
        {
            foreach (var value in this.Values)
            {
                if (value.IapProductId == productId
                    || value.IapProductIdGg == productId
                    || value.IapProductIdGc == productId)
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>설계도 상품을 선택합니다.</summary>
        public List<int> PickShopBlueprintProductIdList(int chapter)
        {
            // First check without the lock; the field is assigned only after the picker is
            // initialized, so a non-null value means both are ready, and volatile lets this read
            // see that write.
            if (_invTownDataIdToShopProductId == null)
            {
                lock (_picker)
                {
                    // Checked again inside the lock so that when two threads reach here together,
                    // only one of them builds the picker and the map.
                    if (_invTownDataIdToShopProductId == null)
                    {
                        var dataList = GetDataByCategory(ShopCategoryType.Blueprint);
                        // Only slot 0 of each blueprint product is used, and products whose
                        // building id is not found in TownBuildingData.Table are left out of the
                        // picker.
                        var townbuildingDataList = dataList.Select(v => TownBuildingData.Table.TryGet(v.TownBuildingDataId0)).Where(data => data != null);

                        _picker.Initialize(townbuildingDataList);

                        // Each nonzero TownBuildingDataId0 must be unique among blueprint
                        // products, since ToDictionary throws when a key repeats.
                        _invTownDataIdToShopProductId = dataList.Where(v => v.TownBuildingDataId0 != 0)
                                                                .ToDictionary(v => v.TownBuildingDataId0,
                                                                              v => v.Id);
                    }
                }
            }

            var gachaData = BlueprintGachaData.Table.GetByType(BlueprintGachaType.Shop);
            var pickedList = _picker.Pick(gachaData, chapter, false);

            try
            {
                // Each picked entry's Item1 is looked up in the map; if any one is missing, the
                // whole call returns null rather than a partial list.
                return pickedList.Select(v => _invTownDataIdToShopProductId[v.Item1]).ToList();
            }
            catch (KeyNotFoundException) { return null; }
        }

    }
}
