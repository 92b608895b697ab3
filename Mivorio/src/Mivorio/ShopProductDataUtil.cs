/*
 * Extension helpers that turn a shop table entry into what the shop UI shows and what IapManager
 * needs: the store id for the running platform, the price text and type, a status description, and
 * whether the entry is an in-app purchase. The price helpers prefer the live store product from
 * G.IapManager, so an IAP entry shows its store price only after the store is initialized and
 * lists it as purchasable. GetShopPeriodicProductRemainCount totals the remaining daily and weekly
 * purchases for a few recommended items.
 */
using System;
using System.Linq;
using Domain;
using UnityEngine.Purchasing;

namespace Mivorio
{
    public static class ShopProductDataUtil
    {
        /// <summary>
        /// Returns the Google Play id on Android and the App Store id on iOS, or an empty string
        /// for null data, a missing id or any other platform.
        /// </summary>
        public static string GetStoreSpecificId(this Domain.ShopProductData shopProductData)
        {
            if (null == shopProductData)
                return string.Empty;

            if (G.IsAndroid && !String.IsNullOrEmpty(shopProductData.IapProductIdGg))
                return shopProductData.IapProductIdGg;

            if (G.IsIOS && !String.IsNullOrEmpty(shopProductData.IapProductIdGc))
                return shopProductData.IapProductIdGc;

            return string.Empty;
        }

        public static string GetPriceText(this Domain.ShopProductData shopProductData)
        {
            // Checks in this order: store price, point price, gem price, then a free label for
            // items with a periodic limit; otherwise returns empty.
            Product product = G.IapManager.GetProduct(shopProductData);

            if (null != product)
                return product.metadata.localizedPriceString; // "0.99$";
            if (shopProductData.PointPrice > 0)
                return shopProductData.PointPrice.ToString("N0");
            if (shopProductData.GemPrice > 0)
                return shopProductData.GemPrice.ToString("N0");
            if (shopProductData.PurchaseDailyLimitCount > 0 || shopProductData.PurchaseWeeklyLimitCount > 0)
                return Domain.StringBagHelper.Translate("#sb(ShopProductDesc.free)");

            return string.Empty;
        }

        public static PriceType GetPriceType(this ShopProductData shopProductData)
        {
            // Same order as GetPriceText but with no free case, so an item without any price is
            // Unknown.
            Product product = G.IapManager.GetProduct(shopProductData);

            if (null != product)
                return PriceType.Cash;
            if (shopProductData.PointPrice > 0)
                return PriceType.Cost;
            if (shopProductData.GemPrice > 0)
                return PriceType.Gem;

            return PriceType.Unknown;
        }

        /// <summary>
        /// Returns the first matching status in a fixed order: explicit description, total limit
        /// reached, time limit from registration, fixed sell end time, daily limit, weekly limit,
        /// total limit remaining, unlimited. Several branches return the raw #sb key without
        /// translating it.
        /// </summary>
        public static string GetProductDescription(this Domain.ShopProductData data, TrackableUserContext userContext, DateTime now)
        {
            if (!String.IsNullOrEmpty(data.Desc))
                return data.Desc;

            // 기본 판매 종료 조건(모든 상품 공통)
            if (data.PurchaseLimitCount > 0)
            {
                int purchasedCount = userContext.GetPurchasedShopProductCount(data);
                if (purchasedCount >= data.PurchaseLimitCount)
                {
                    return "#sb(ShopProductDesc.Soldout)"; // 품절입니다.
                }
            }

            // 개별 판매 종료 조건: 고객지원센터 복구 상품은 기간이 지난 후 구매할 목적으로 지급되는 것이어서 우선적으로 체크한다
            if (data.RegisterTimeLimit > 0)
            {
                // The window counts from the user's registration; for example, a 72-hour limit for
                // a user who registered 24 hours ago leaves 48 hours.
                var sellEndTime = (userContext.User.RegisterTime + TimeSpan.FromHours(data.RegisterTimeLimit));
                var ast = sellEndTime - now;
                // Exactly zero time left still counts as on sale.
                if (ast >= TimeSpan.Zero)
                    return StringBagHelper.Translate("#sb(ShopProductDesc.Left)", StringHelper.ConvertTimeSpanToString(ast)); // %s1 남음
                return "#sb(ShopProductDesc.Soldout)"; // 품절입니다.
            }

            // 개별 판매 종료 조건
            if (data.SellEndTime != DateTime.MinValue)
            {
                // Reached only when SellEndTime is set; DateTime.MinValue means there is no fixed
                // end.
                var ast = data.SellEndTime - now;
                if (ast >= TimeSpan.Zero)
                    return StringBagHelper.Translate("#sb(ShopProductDesc.Left)", StringHelper.ConvertTimeSpanToString(ast)); // %s1 남음
                return "#sb(ShopProductDesc.Soldout)"; // 품절입니다.
            }

            // 일일 판매 종료 조건
            if (data.PurchaseDailyLimitCount > 0)
            {
                // An item with both daily and weekly limits is described by this daily branch
                // only.
                var purchsedCount = userContext.GetPeriodicShopPurchaseCount(data, now);
                if (purchsedCount < data.PurchaseDailyLimitCount)
                    return StringBagHelper.Translate("#sb(ShopProductDesc.Daily)", purchsedCount, data.PurchaseDailyLimitCount); // %s1/%s2 (일일)

                // 남은 시간 계산
                var day = userContext.CalcDailyPurchaseLimitDay(now);
                // The next sale time is one day after the start of the current daily period,
                // clamped to zero if it has already passed.
                var nextPurchaseTime = userContext.CalcPeriodicPurchaseLimit(day) + TimeSpan.FromDays(1);
                var ltsp = nextPurchaseTime - now;
                if (ltsp < TimeSpan.Zero)
                    ltsp = TimeSpan.Zero;

                return StringBagHelper.Translate("#sb(ShopProductDesc.After)",
                    StringHelper.ConvertTimeSpanToString(ltsp)); // %s1 후 판매 시작
            }

            // 주간 판매 종료 조건
            if (data.PurchaseWeeklyLimitCount > 0)
            {
                var purchsedCount = userContext.GetPeriodicShopPurchaseCount(data, now);
                if (purchsedCount < data.PurchaseWeeklyLimitCount)
                    return StringBagHelper.Translate("#sb(ShopProductDesc.Weekly)", purchsedCount, data.PurchaseWeeklyLimitCount); // %s1/%s2 (주간)

                // 남은 시간 계산
                var day = userContext.CalcWeeklyPurchaseLimitDay(now);
                // Same as the daily case with a seven-day period.
                var nextPurchaseTime = userContext.CalcPeriodicPurchaseLimit(day) + TimeSpan.FromDays(7);
                var ltsp = nextPurchaseTime - now;
                if (ltsp < TimeSpan.Zero)
                    ltsp = TimeSpan.Zero;

                return StringBagHelper.Translate("#sb(ShopProductDesc.After)",
                    StringHelper.ConvertTimeSpanToString(ltsp)); // %s1 후 판매 시작
            }

            if (data.PurchaseLimitCount > 0)
            {
                int purchasedCount = userContext.GetPurchasedShopProductCount(data);
                if (purchasedCount < data.PurchaseLimitCount)
                {
                    return StringBagHelper.Translate("#sb(ShopProductDesc.Limited)", data.PurchaseLimitCount); // %s회 한정 판매
                }
                else
                {
                    return "#sb(ShopProductDesc.Soldout)"; // 품절입니다.
                }
            }

            // Default when no limit or end time applies.
            return "#sb(ShopProductDesc.Unlimited)"; // 무제한 판매
        }
		
        /// <summary>
        /// Sums the purchases still allowed today or this week across the five Normal shop items
        /// with the highest RecommendOrder; a product with both limits adds both remainders.
        /// </summary>
        public static int GetShopPeriodicProductRemainCount()
        {
            var datas = ShopProductData.Table.GetDataByCategory(ShopCategoryType.Normal);
            // Takes the five Normal items with the highest RecommendOrder, or fewer if the
            // category has fewer.
            var topOrderShopProductDataIds = datas.OrderByDescending(d => d.RecommendOrder).Take(5).Select(d => d.Id).ToList();

            var now = G.MainContext.C2S(DateTime.UtcNow);

            int remainProductCount = 0;

            foreach (var id in topOrderShopProductDataIds)
            {
                var shopProductData = Domain.ShopProductData.Table.TryGet(id);

                // 일일 판매 종료 조건
                if (shopProductData.PurchaseDailyLimitCount > 0)
                {
                    // Both branches use the same periodic count, so an item with both limits adds
                    // both remainders from one count; for example, a daily limit of 3 and a weekly
                    // limit of 10 with 2 bought add 1 + 8 = 9.
                    var purchsedCount = G.UserContext.GetPeriodicShopPurchaseCount(shopProductData, now);
                    if (purchsedCount < shopProductData.PurchaseDailyLimitCount)
                    {
                        remainProductCount += shopProductData.PurchaseDailyLimitCount - purchsedCount;
                    }
                }

                // 주간 판매 종료 조건
                if (shopProductData.PurchaseWeeklyLimitCount > 0)
                {
                    var purchsedCount = G.UserContext.GetPeriodicShopPurchaseCount(shopProductData, now);
                    if (purchsedCount < shopProductData.PurchaseWeeklyLimitCount)
                    {
                        remainProductCount += shopProductData.PurchaseWeeklyLimitCount - purchsedCount;
                    }
                }
            }

            return remainProductCount;
        }

        public static bool IsIap(this Domain.ShopProductData shopProductgData)
        {
            // Requires both the general id and an id for the running platform, so an entry with no
            // id for this platform is not IAP here and Initialize does not register it.
            return null != shopProductgData && !String.IsNullOrEmpty(shopProductgData.IapProductId) && !String.IsNullOrEmpty(shopProductgData.GetStoreSpecificId());
        }
    }
}
