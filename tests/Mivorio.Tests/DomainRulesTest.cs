/*
 * Checks the TrackableUserContext rules against the shipped game data. Each fact builds a fresh
 * user with GameData.NewUser and sometimes prepares it with GameData.Age, the ByGm helpers or
 * SkipTutorial. It then calls the rules under test and asserts on the user's fields. Refused
 * requests go through Fails, which checks that a rejected rule leaves the serialized user
 * unchanged and raises no ContextChanged. The Collection attribute puts this class in the shared
 * GameData collection, and xUnit never runs tests of one collection in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Domain;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mivorio.Tests
{
    /// <summary>
    /// The rules of TrackableUserContext the jobs rest on, run on the shipped game data the way the
    /// server runs them: a user started with Initialize, then one rule a request.
    /// </summary>
    [Collection("GameData")]
    public class DomainRulesTest
    {
        /// <summary>
        /// Data ids the facts refer to by name. They must match rows in the shipped tables, so if
        /// the data changes, these values change with it.
        /// </summary>
        private const int Basecamp = 139900001;
        private const int Tomato = 130101001;
        private const int Strawberry = 130101002;
        private const int Raccoon = 140201001;
        private const int Daisy = 140201002;
        private const int TownA = 100000001;
        private const int TownB = 100000002;
        private const int Totem = 210000001;
        private const int Carnival = 160000001;

        /// <summary>
        /// Runs a rule that must fail: returns its code after checking that the user is as it was
        /// and that no change went out.
        /// </summary>
        private static ResultCode Fails(TrackableUserContext user, Action rule)
        {
            // Json.NET serializes the public state before the call. The deep comparison afterwards
            // catches any field the rule wrote before it threw, not just the ones a test happens
            // to check.
            var before = JObject.FromObject(user);
            var raised = false;
            // The handler only records that the event fired. It is attached just before the rule
            // runs and detached right after, so only events from this call count.
            Action<int, TrackableUserContextTracker, UserContextChangeReason, int> changed = (version, tracker, reason, tag) => raised = true;
            user.ContextChanged += changed;
            // Assert.Throws accepts only exactly ResultException. Any other exception type, or no
            // exception, fails the test here.
            var e = Assert.Throws<ResultException>(rule);
            user.ContextChanged -= changed;
            Assert.False(raised);
            Assert.True(JToken.DeepEquals(before, JObject.FromObject(user)), "the user was not rolled back");
            // Callers compare this code with the one they expect. The town quest fact expects
            // ResultCode.None, so a ResultException may carry no specific code.
            return e.ResultCode;
        }

        /// <summary>
        /// Looks up a shop product row by id so it can be passed to BuyShopProduct or read for its
        /// Category.
        /// </summary>
        private static ShopProductData Product(int id)
        {
            return ShopProductData.Table.TryGet(id);
        }

        private static int[] Routes(TrackableUserContext user)
        {
            // Sorts by the route key before projecting, so the array lists town ids in route order
            // whatever the dictionary's enumeration order is.
            return user.TownRoutes.OrderBy(p => p.Key).Select(p => p.Value.TownDataId).ToArray();
        }

        [Fact]
        public void InitializeStartsInTheFirstTownWithItsBasecampAdviserQuestsAndShop()
        {
            var user = GameData.NewUser();

            Assert.Equal(GameConst.Data.SeedGem, user.User.Gem);
            Assert.Equal(TownA, user.PlayTown.DataId);
            // A new route holds the two towns in order, and play starts in the first.
            Assert.Equal(new[] { TownA, TownB }, Routes(user));
            // Four sites exist, indexes 0 to 3, and only site 0 starts open.
            Assert.Equal(4, user.PlaySites.Count);
            Assert.True(user.IsUnlockedSite(0));
            Assert.False(user.IsUnlockedSite(1));
            // This is the BuffId the site 2 building takes on in the AddPlayBuilding fact.
            Assert.Equal(190300001, user.PlaySites[2].BuffId);
            Assert.Equal(Basecamp, Assert.Single(user.PlayBuildings.Values).DataId);
            // The keys are sorted before comparing, so the order of the stats dictionary does not
            // matter. The user starts owning three farm stats plus the basecamp.
            Assert.Equal(new[] { Tomato, Strawberry, 130101003, Basecamp }, user.BuildingStats.Keys.OrderBy(k => k));
            Assert.Equal(new[] { Raccoon }, user.AdviserStats.Keys);
            Assert.Equal(GameConst.Data.StartTownQuestDataId, user.TownQuest.DataId);
            Assert.Equal(GameConst.Data.StartTimeQuestDataId, user.TimeQuest.DataId);
            // The three blueprint slots are compared as a sorted set, so whichever slot each
            // product lands in, the test still passes.
            var lineUp = new[] { user.User.ShopBlueprintProductId0, user.User.ShopBlueprintProductId1, user.User.ShopBlueprintProductId2 };
            Assert.Equal(new[] { 250200001, 250200002, 250200003 }, lineUp.OrderBy(id => id));
            Assert.Equal(ShopCategoryType.Adviser, Product(user.User.ShopAdviserProductId0).Category);
        }

        [Fact]
        public void UnlockSiteChargesTheChapterCostOfTheSite()
        {
            var user = GameData.NewUser();

            // The user starts with no gold, as the harvest fact shows, so this unlock must cost
            // nothing.
            user.UnlockSite(1, 120100002);
            Assert.True(user.IsUnlockedSite(1));
            Assert.Equal(ResultCode.NotEnoughGold, Fails(user, () => user.UnlockSite(2, 120100003)));
            user.IncGoldByGm(600000);
            user.UnlockSite(2, 120100003);
            // Gold went from 600000 to 100000, so unlocking site 2 charged 500000.
            Assert.Equal(100000, user.User.Gold);
            // Unlocking a site that is already open is refused.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.UnlockSite(2, 120100003)));
            // Index 4 is past the last of the four sites.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.UnlockSite(4, 120100004)));
        }

        [Fact]
        public void AddPlayBuildingBuildsOnAnOpenEmptySiteAndTakesTheSitesBonus()
        {
            var user = GameData.NewUser();
            // Building on a site that is still locked is refused.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.AddPlayBuilding(1, Strawberry)));
            user.UnlockSite(1, 120100002);
            user.AddPlayBuilding(1, Strawberry);
            Assert.Equal(1, user.PlayBuildings[1].Level);
            // A site that already holds a building refuses a second one.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.AddPlayBuilding(1, Tomato)));

            user.IncGoldByGm(1500000);
            user.UnlockSite(2, 120100003);
            user.UnlockSite(3, 120100004);
            user.AddPlayBuilding(2, Tomato);
            // Building on site 2 adds that site's buff under the key that was passed when the site
            // was unlocked.
            Assert.Equal(190300001, user.Buffs[120100003].DataId);
            // With the site buff active, a level-1 tomato farm yields 144. The same farm with the
            // adviser buff instead yields 127.
            Assert.Equal(144, user.Calculator.GetTownBuildingProceeds(TownBuildingData.Table.TryGet(Tomato), 1, 0));
            // Site 3 is open and empty, yet a second tomato farm is refused.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.AddPlayBuilding(3, Tomato)));
        }

        [Fact]
        public void HarvestPaysTheWholeCyclesAndKeepsTheRestOfTheTime()
        {
            var user = GameData.NewUser();
            var started = user.PlayBuildings[0].WorkStartTime;

            // Twelve cycles paying 50 each fit into 62 seconds, which makes one cycle 5 seconds.
            // No CheckMaxProceeds runs first, and the expected pay counts all 12 cycles.
            Assert.Equal(12 * 50, user.HarvestPlayBuilding(0, started.AddSeconds(62)));
            Assert.Equal(600, user.User.Gold);
            Assert.Equal(600, user.User.ChapterTotalProceeds);
            // The start time moves forward only by the 60 paid seconds, so the 2 leftover seconds
            // count towards the next cycle.
            Assert.Equal(started.AddSeconds(60), user.PlayBuildings[0].WorkStartTime);
            Assert.Equal(1, user.PlayBuildings[0].HarvestCount);
            // Site 1 holds no building, so there is nothing to harvest.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.HarvestPlayBuilding(1, DateTime.UtcNow)));
        }

        [Fact]
        public void CheckMaxProceedsFillsABuildingAfterTheCycleCount()
        {
            var user = GameData.NewUser();
            // Right after creation too little time has passed, so the check leaves the building
            // unfilled.
            user.CheckMaxProceeds(0);
            Assert.False(user.PlayBuildings[0].IsFull);

            GameData.Age(user, TimeSpan.FromMinutes(1));
            user.CheckMaxProceeds(0);
            Assert.True(user.PlayBuildings[0].IsFull);
            // After a minute the building is full and keeps 10 cycles' worth, 500, even though 12
            // cycles of time have passed.
            Assert.Equal(10 * 50, user.PlayBuildings[0].KeepAmount);
            // Harvesting a full building pays the kept amount and clears IsFull.
            Assert.Equal(500, user.HarvestPlayBuilding(0, DateTime.UtcNow));
            Assert.False(user.PlayBuildings[0].IsFull);

            // A penalty check before the cycle count keeps half of what was made, and reports it.
            var reasons = new List<UserContextChangeReason>();
            user.ContextChanged += (version, tracker, reason, tag) => reasons.Add(reason);
            GameData.Age(user, TimeSpan.FromSeconds(30));
            user.CheckMaxProceeds(0, true);
            Assert.Equal(UserContextChangeReason.CheckMaxProceeds, reasons.Single());
            // Thirty seconds at 5 seconds a cycle makes 6 cycles, or 300. The penalty halves that
            // to 150.
            Assert.Equal(6 * 50 / 2, user.PlayBuildings[0].KeepAmount);
        }

        [Fact]
        public void UpgradeByOneLevelPaysThatLevelsCost()
        {
            var user = GameData.NewUser();
            user.SkipTutorial();
            // With the tutorial skipped, the upgrade is charged, and a user with no gold is
            // refused.
            Assert.Equal(ResultCode.NotEnoughGold, Fails(user, () => user.UpgradePlayBuilding(0, BuildingUpgradeUnitType.One)));

            user.IncGoldByGm(150);
            user.UpgradePlayBuilding(0, BuildingUpgradeUnitType.One);
            Assert.Equal(2, user.PlayBuildings[0].Level);
            // 150 minus 50 left means level 2 cost 100.
            Assert.Equal(50, user.User.Gold);
            // Site 1 has no building to upgrade.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.UpgradePlayBuilding(1, BuildingUpgradeUnitType.One)));
            // Each level past the second costs 115% of the one before: level 4 costs 100 * 1.15^2.
            Assert.Equal(132, user.Calculator.GetTownBuildingUpgradeCost(user.PlayBuildings[0].Data, 4));
        }

        [Fact]
        public void UpgradeByBigLevelGoesToTheNextMultipleUpToTheMaximum()
        {
            var user = GameData.NewUser();
            user.SkipTutorial();
            // A very large gold balance keeps the cost out of the way, so only the level steps are
            // tested.
            user.IncGoldByGm(BigInteger.Pow(10, 12));

            user.UpgradePlayBuilding(0, BuildingUpgradeUnitType.BigLevel);
            // One BigLevel step from level 1 lands on level 25. At that level the building holds
            // 15 cycles before it is full, compared with 10 at level 1.
            Assert.Equal(25, user.PlayBuildings[0].Level);
            Assert.Equal(15, user.GetMaxProceedsCycle());
            // Three more BigLevel steps reach the maximum level, and a further step is refused.
            for (var i = 0; i < 3; i++)
                user.UpgradePlayBuilding(0, BuildingUpgradeUnitType.BigLevel);
            Assert.Equal(GameConst.Data.MaxUpgradeLevel, user.PlayBuildings[0].Level);
            Assert.Equal(ResultCode.BuildingIsMaxLevelAlready, Fails(user, () => user.UpgradePlayBuilding(0, BuildingUpgradeUnitType.BigLevel)));
        }

        [Fact]
        public void TheTutorialsUpgradeStepRaisesTheTomatoFarmFreeOfCharge()
        {
            var user = GameData.NewUser();
            user.UnlockSite(1, 120100002);
            user.AddPlayBuilding(1, Tomato);
            // Advances the tutorial step by step until it reaches its upgrade step.
            while (user.User.TutorialStep != TutorialStep.Upgrade)
                user.NextStepTutorial();

            user.UpgradePlayBuilding(1, BuildingUpgradeUnitType.BigLevel);
            Assert.Equal(25, user.PlayBuildings[1].Level);
            // The user has no gold at all, so reaching level 25 proves this step charged nothing.
            Assert.Equal(0, user.User.Gold);
        }

        [Fact]
        public void RemovePlayBuildingRefundsPartOfTheUpgradeGoldAndFreesTheSite()
        {
            var user = GameData.NewUser();
            user.SkipTutorial();
            // Enough for site 2's 500000 unlock, leaving 300 for the build and the upgrade.
            user.IncGoldByGm(500300);
            user.UnlockSite(2, 120100003);
            user.AddPlayBuilding(2, Tomato);
            user.UpgradePlayBuilding(2, BuildingUpgradeUnitType.One);

            user.RemovePlayBuilding(2);
            // The remaining gold includes the partial refund of the upgrade cost.
            Assert.Equal(90, user.User.Gold);
            Assert.False(user.PlayBuildings.ContainsKey(2));
            // Removing the building also drops the buff it took from its site.
            Assert.False(user.Buffs.ContainsKey(120100003));
            // The freed site accepts a new building straight away.
            user.AddPlayBuilding(2, Strawberry);
            // Site 1 is still locked and empty, so there is nothing to remove.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.RemovePlayBuilding(1)));
        }

        [Fact]
        public void AssignAdviserTakesTheFirstFreeSlotAndItsBuffsLastUntilRetired()
        {
            var user = GameData.NewUser();
            user.UnlockSite(1, 120100002);
            user.AddPlayBuilding(1, Tomato);

            // Slot -1 asks for the first free slot, which is slot 0 here.
            user.AssignAdviser(-1, Raccoon);
            Assert.Equal(Raccoon, user.GetAdviser(0));
            // An adviser's buff is stored under its data id times ten, as a long key.
            Assert.Equal(190100001, user.Buffs[Raccoon * 10L].DataId);
            Assert.Equal(127, user.Calculator.GetTownBuildingProceeds(TownBuildingData.Table.TryGet(Tomato), 1, 0));
            user.RetireAdviser(0);
            // Retiring the only adviser empties both the slots and the buffs.
            Assert.Empty(user.AssignedAdvisers);
            Assert.Empty(user.Buffs);
            // A slot index equal to AssignAdviserCount is one past the last slot and is refused.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.AssignAdviser(GameConst.AssignAdviserCount, Raccoon)));
            // Retire does not accept -1, unlike assign.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.RetireAdviser(-1)));
        }

        [Fact]
        public void BuyAdviserGachaSpendsAPointOnAnAdviserNotOwnedYetWhoCanTakeOverASlot()
        {
            var user = GameData.NewUser();
            // A new user has no points, and the gacha costs one.
            Assert.Equal(ResultCode.NotEnoughPoint, Fails(user, () => user.BuyAdviserGacha()));

            user.IncPointByGm(1);
            // The draw gives Daisy, the only adviser the user does not own yet, and spends the
            // point.
            Assert.Equal(Tuple.Create(Daisy, true, false), user.BuyAdviserGacha());
            Assert.Equal(0, user.User.Point);
            Assert.Equal(1, user.AdviserStats[Daisy].Level);
            user.AssignAdviser(0, Raccoon);
            // Assigning Daisy to the occupied slot 0 replaces Raccoon, who is then no longer
            // assigned.
            user.AssignAdviser(0, Daisy);
            Assert.Equal(Daisy, user.GetAdviser(0));
            Assert.False(user.IsAssignedAdviser(Raccoon));
        }

        [Fact]
        public void BasicBlueprintGachaSpendsATicketBeforeGems()
        {
            var user = GameData.NewUser();
            user.IncBasicTicketByGm(1);

            // The first draw spends the ticket and leaves the gems at 50. The second finds no
            // ticket and costs 10 gems, leaving 40.
            foreach (var gem in new[] { 50, 40 })
            {
                var result = Assert.Single(user.BuyBlueprintGacha(BlueprintGachaType.Basic));
                Assert.Equal(gem, user.User.Gem);
                Assert.Contains(result.DataId, new[] { Tomato, Strawberry, 130101003 });
                var stat = user.BuildingStats[result.DataId];
                // The result's new grade and piece count must equal what was stored in the stats.
                Assert.Equal(Tuple.Create(stat.EvGrade, stat.EvPieceCount), Tuple.Create(result.NewEvGrade, result.NewEvPieceCount));
            }
            Assert.Equal(0, user.User.BasicTicket);
        }

        [Fact]
        public void SpecialBlueprintGachaNeedsASpecialTicketOrItsGems()
        {
            var user = GameData.NewUser();
            // With no special ticket and too few gems, the special draw is refused.
            Assert.Equal(ResultCode.NotEnoughGem, Fails(user, () => user.BuyBlueprintGacha(BlueprintGachaType.Special)));

            user.IncSpecialTicketByGm(1);
            var result = Assert.Single(user.BuyBlueprintGacha(BlueprintGachaType.Special));
            // A special draw always advances the drawn building, by grade or by pieces.
            Assert.True(result.NewEvGrade > result.OldEvGrade || result.NewEvPieceCount > result.OldEvPieceCount);
            Assert.Equal(0, user.User.SpecialTicket);
            Assert.Equal(1, user.User.TotalSpecialTicketUse);
            // The Shop type cannot be drawn directly. It only comes through BuyShopProduct.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.BuyBlueprintGacha(BlueprintGachaType.Shop)));
        }

        [Fact]
        public void BuyShopProductPaysTheProductsPriceForItsContents()
        {
            var user = GameData.NewUser();

            user.BuyShopProduct(Product(250500001));
            // This product takes 20 of the 50 gems and gives one basic ticket.
            Assert.Equal(Tuple.Create(30L, 1L), Tuple.Create(user.User.Gem, user.User.BasicTicket));
            user.BuyShopProduct(Product(250500003));
            Assert.Equal(1, user.User.SpecialTicket);
            user.IncPointByGm(2);
            user.BuyShopProduct(Product(250300001));
            // The adviser product spends both points and raises Raccoon to level 2.
            Assert.Equal(Tuple.Create(0L, 2), Tuple.Create(user.User.Point, user.AdviserStats[Raccoon].Level));
            user.BuyShopProduct(Product(250100001));
            user.BuyShopProduct(Product(250400001));
            Assert.Equal(Tuple.Create(430L, 6L, 3L), Tuple.Create(user.User.Gem, user.User.BasicTicket, user.User.SpecialTicket));
        }

        [Fact]
        public void BlueprintFromTheShopLineUpEvolvesTheBuildingAndRaisesItsIncome()
        {
            var user = GameData.NewUser();
            user.SkipTutorial();
            user.UnlockSite(1, 120100002);
            user.AddPlayBuilding(1, Tomato);
            user.IncGoldByGm(300);
            user.UpgradePlayBuilding(1, BuildingUpgradeUnitType.One);
            var started = user.PlayBuildings[1].WorkStartTime;
            // A level-2 tomato farm pays 180 over 10 seconds before the blueprint.
            Assert.Equal(180, user.HarvestPlayBuilding(1, started.AddSeconds(10)));

            var results = new List<BlueprintGachaResult>();
            // When a results list is passed, the blueprint draws from the product are appended to
            // it.
            user.BuyShopProduct(Product(250200001), results);
            Assert.Equal(20, user.User.Gem);
            // Tomato goes from grade 0 to grade 1 with one piece.
            Assert.Equal(Tuple.Create(Tomato, 0, 1, 1), Tuple.Create(results[0].DataId, results[0].OldEvGrade, results[0].NewEvGrade, results[0].NewEvPieceCount));
            // After the purchase, the bought product's id stays in its line-up slot negated.
            Assert.Contains(-250200001, new[] { user.User.ShopBlueprintProductId0, user.User.ShopBlueprintProductId1, user.User.ShopBlueprintProductId2 });
            started = user.PlayBuildings[1].WorkStartTime;
            // After the evolution, 9 seconds already pay 186.
            Assert.Equal(186, user.HarvestPlayBuilding(1, started.AddSeconds(9)));
        }

        [Fact]
        public void PurchaseLimitsStopTheNextBuy()
        {
            var user = GameData.NewUser();
            user.IncGemByGm(1000);
            user.IncPointByGm(5);

            user.BuyShopProduct(Product(250100001));
            // This product allows one purchase.
            Assert.Equal(ResultCode.PurchaseCountExceeded, Fails(user, () => user.BuyShopProduct(Product(250100001))));
            // This product allows three purchases, so the fourth is refused.
            for (var i = 0; i < 3; i++)
                user.BuyShopProduct(Product(250500002));
            Assert.Equal(ResultCode.PurchaseCountExceeded, Fails(user, () => user.BuyShopProduct(Product(250500002))));
            // These two products are refused in chapter 0. After moving to chapter 1, the first of
            // them sells.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.BuyShopProduct(Product(250500004))));
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.BuyShopProduct(Product(250200004))));

            user.RelocateTownByGm(1);
            user.BuyShopProduct(Product(250500004));
            // This product's buff is stored under key 0.
            Assert.Equal(190400001, user.Buffs[0].DataId);
            Assert.Equal(ResultCode.PurchaseCountExceeded, Fails(user, () => user.BuyShopProduct(Product(250500004))));
        }

        [Fact]
        public void ShopLineUpsRefreshForGemsOrOnceTheirRefreshHourHasPassed()
        {
            var user = GameData.NewUser();
            // Each refresh costs gems, and the two together take 20 of the starting 50.
            user.RefreshShopBlueprint();
            user.RefreshShopAdviser();
            Assert.Equal(30, user.User.Gem);
            user.DecGemByGm(25);
            // With 5 gems left, the adviser refresh is refused.
            Assert.Equal(ResultCode.NotEnoughGem, Fails(user, () => user.RefreshShopAdviser()));

            var refreshed = user.GetShopAdviserLastRefreshTime();
            user.UpdateShopAdviser();
            // Before the interval has passed, the update leaves the refresh time as it is.
            Assert.Equal(refreshed, user.GetShopAdviserLastRefreshTime());
            // Once a full refresh interval has passed, both updates refresh and move their times
            // forward.
            GameData.Age(user, TimeSpan.FromHours(GameConst.Data.ShopAdviserRefreshInterval));
            user.UpdateShopAdviser();
            user.UpdateShopBlueprint();
            Assert.True(user.GetShopAdviserLastRefreshTime() > refreshed);
            Assert.True(user.GetShopBlueprintLastRefreshTime() > refreshed);
        }

        [Fact]
        public void GiveFreeAdsRewardAddsTheFreeGemsAndNotesTheTime()
        {
            var user = GameData.NewUser();
            user.GiveFreeAdsReward();
            Assert.Equal(GameConst.Data.SeedGem + GameConst.Data.FreeAdsGem, user.User.Gem);
            // The time check allows a minute of slack, so a slow test run cannot fail it.
            Assert.True(DateTime.UtcNow - user.GetLastFreeAdsTime() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void TownQuestMissionIsRefusedUnassignedAndDoneByPlaying()
        {
            var user = GameData.NewUser();
            // Accepting a town quest that is not assigned is refused with ResultCode.None.
            Assert.Equal(ResultCode.None, Fails(user, () => user.AcceptTownQuest()));

            user.AssignTownQuest();
            user.AcceptTownQuest();
            user.UnlockSite(1, 120100002);
            user.AddPlayBuilding(1, Tomato);
            // Building the tomato farm completes the mission, so the quest moves to Rewarding with
            // no further call.
            Assert.Equal(QuestState.Rewarding, user.TownQuest.State);
        }

        [Fact]
        public void TheNextTimeQuestIsAssignedItsFixedMissions()
        {
            var user = GameData.NewUser();
            // The extra gems pay for completing every mission.
            user.IncGemByGm(100);
            user.AssignTimeQuest();
            user.AcceptTimeQuest();
            for (var i = 0; i < GameConst.TimeQuestMissionCount; i++)
                user.CompleteTimeQuest(i);
            user.RewardTimeQuest();

            // After the reward, the next quest id is waiting in Assigning.
            Assert.Equal(Tuple.Create(180200002, QuestState.Assigning), Tuple.Create(user.TimeQuest.DataId, user.TimeQuest.State));
            user.AssignTimeQuest();
            // Assigning the new quest resets the completed count to zero.
            Assert.Equal(0, user.CompleteMissionCount);
        }

        [Fact]
        public void CompleteTimeQuestChargesTheGemsOfTheMissionInThatSlot()
        {
            TrackableUserContext user;
            int slot;
            // Keeps creating users until some slot holds a mission whose Index differs from the
            // slot number. That way the charge can only match if it follows the mission, not the
            // slot.
            do
            {
                user = GameData.NewUser();
                user.AssignTimeQuest();
                slot = Enumerable.Range(0, GameConst.TimeQuestMissionCount).FirstOrDefault(i => user.GetTimeQuestMission(i).Index != i, -1);
            }
            while (slot < 0);
            user.AcceptTimeQuest();
            var gem = user.User.Gem;

            user.CompleteTimeQuest(slot);
            var mission = QuestData.Table.GetMissionData(user.TimeQuest.DataId, user.GetTimeQuestMission(slot).Index);
            Assert.Equal(gem - mission.CompletionGem, user.User.Gem);
            // A slot that is already completed is refused, and so is the index one past the last
            // slot.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.CompleteTimeQuest(slot)));
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.CompleteTimeQuest(GameConst.TimeQuestMissionCount)));
            user.DecGemByGm(user.User.Gem);
            // The other slot is still open, so with no gems left it fails for want of gems rather
            // than as invalid.
            Assert.Equal(ResultCode.NotEnoughGem, Fails(user, () => user.CompleteTimeQuest((slot + 1) % GameConst.TimeQuestMissionCount)));
        }

        [Fact]
        public void RelocateTownGoesToTheNextTownOfTheRouteAndKeepsThePhoto()
        {
            var user = GameData.NewUser();
            user.IncGoldByGm(5000);
            // Asking for a photo before relocating is what makes the relocation store an album
            // entry with the message.
            user.RequestPhoto(true);

            user.RelocateTown(DateTime.UtcNow, "Bye, tomatoes");
            Assert.Equal(Tuple.Create(1, TownB), Tuple.Create(user.User.Chapter, user.PlayTown.DataId));
            // Relocating clears the gold and awards the left town's Point.
            Assert.Equal(0, user.User.Gold);
            Assert.Equal(TownData.Table.TryGet(TownA).Point, user.User.Point);
            Assert.Equal(1, user.TownStats[TownA].PlayCount);
            Assert.Equal("Bye, tomatoes", user.TownAlbums[0].Message);
            // The new town starts again with only the basecamp and that town's quest.
            Assert.Equal(Basecamp, Assert.Single(user.PlayBuildings.Values).DataId);
            Assert.Equal(180100002, user.TownQuest.DataId);

            user.RelocateTown(DateTime.UtcNow, string.Empty);
            // The route wraps around, so chapter 2 returns to the first town.
            Assert.Equal(Tuple.Create(2, TownA), Tuple.Create(user.User.Chapter, user.PlayTown.DataId));
            Assert.Equal(new[] { TownA, TownB }, Routes(user));
            // The second relocation had no photo request and adds no album entry.
            Assert.Single(user.TownAlbums);
        }

        [Fact]
        public void TownRouteCanBeRearrangedFromTheChangeableChapterOn()
        {
            var user = GameData.NewUser();
            // Swapping is refused before the changeable chapter.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.SwapTownRoute(0, 1)));

            user.RelocateTownByGm(GameConst.Data.TownRouteChangeableChapter);
            // Setting slot 1 to the town already at slot 0 is refused, even at that chapter.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.SetTownRoute(1, TownA)));
            user.SwapTownRoute(0, 1);
            Assert.Equal(new[] { TownB, TownA }, Routes(user));
            user.RelocateTown(DateTime.UtcNow, string.Empty);
            // The next relocation follows the swapped order.
            Assert.Equal(TownB, user.PlayTown.DataId);
        }

        [Fact]
        public void CarnivalPaysGoldForEveryTapWithTheGoalsReward()
        {
            var user = GameData.NewUser();
            // Stopping with no carnival running, or starting from a totem id, is refused.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.StopCarnival(0, 10)));
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.StartCarnival(Totem)));

            user.StartCarnival(Carnival);
            Assert.Equal(Carnival, user.User.CarnivalDataId);
            user.StopCarnival(1, 100);
            Assert.Equal(0, user.User.CarnivalDataId);
            // Stopping with these arguments pays 700 gold and clears CarnivalDataId.
            Assert.Equal(700, user.User.Gold);
            user.BonusRewardCarnival(0, 60);
            // The goal bonus adds 300 gold and one gem.
            Assert.Equal(Tuple.Create(1000, 51L), Tuple.Create((int)user.User.Gold, user.User.Gem));
        }

        [Fact]
        public void MiniGameStartsOncePerPeriodOrForGemsAndItsScorePaysTheBonus()
        {
            var user = GameData.NewUser();
            // Mini game 3 cannot be started.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.StartMiniGame(3, false)));
            user.StartMiniGame(1, false);
            // A second free start within the same period is refused.
            Assert.Equal(ResultCode.MiniGameNotYet, Fails(user, () => user.StartMiniGame(2, false)));
            // A paid start costs 5 gems, taking 50 down to 45.
            user.StartMiniGame(1, true);
            Assert.Equal(45, user.User.Gem);
            user.DecGemByGm(45);
            Assert.Equal(ResultCode.NotEnoughGem, Fails(user, () => user.StartMiniGame(1, true)));

            var result = user.StopMiniGame(MiniGameData.Table.TryGet(1), 7, 6000, 2, 0, 0);
            Assert.Equal(Tuple.Create(3, 1, true), Tuple.Create(result.BonusGem, result.BonusBasicTicket, result.IsHighScore));
            // After the gems were emptied, the stop leaves 5 gems and one basic ticket.
            Assert.Equal(Tuple.Create(5L, 1L), Tuple.Create(user.User.Gem, user.User.BasicTicket));
            Assert.Equal(6000, user.MiniGameScores[1].Score);
        }

        [Fact]
        public void TotemBuffRaisesTheProceedsUntilCheckTimeBuffFindsItOver()
        {
            var user = GameData.NewUser();
            // The basecamp's 50 per 5-second cycle makes the starting 10 per second.
            Assert.Equal(10, user.ProceedsAllSumPerSecond);

            user.AddTotemTimeBuff(Totem);
            Assert.Equal(190200001, user.Buffs[Totem].DataId);
            Assert.Equal(15, user.ProceedsAllSumPerSecond);
            // A check while the buff is still running keeps it. Once 31 minutes have passed, the
            // buff is removed and the rate drops back.
            user.CheckTimeBuff();
            Assert.True(user.Buffs.ContainsKey(Totem));
            GameData.Age(user, TimeSpan.FromMinutes(31));
            user.CheckTimeBuff();
            Assert.Empty(user.Buffs);
            Assert.Equal(10, user.ProceedsAllSumPerSecond);
        }

        [Fact]
        public void DoubleChanceIsRefusedBeforeTheFirstLogout()
        {
            var user = GameData.NewUser();
            // A new user has never logged out, so the double chance is refused.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.DoubleChance(0)));
        }

        [Fact]
        public void GiveQuizRewardPaysTheRewardDrawnFromTheAnswersList()
        {
            var user = GameData.NewUser();
            var quiz = TalkData.Table.TryGet(200100001);

            // A wrong answer returns index 0 and pays the first incorrect reward.
            Assert.Equal(0, user.GiveQuizReward(Raccoon, quiz.Id, false));
            Assert.Equal(quiz.IncorrectRewardList[0].Reward.Gold, user.User.Gold);
            // The returned index picks which correct reward was paid, and its gold and gems are
            // added.
            var reward = quiz.CorrectRewardList[user.GiveQuizReward(Raccoon, quiz.Id, true)].Reward;
            Assert.Equal(quiz.IncorrectRewardList[0].Reward.Gold + reward.Gold, user.User.Gold);
            Assert.Equal(GameConst.Data.SeedGem + reward.Gem, user.User.Gem);
            // Each answer counts towards the town's quiz count, right or wrong.
            Assert.Equal(2, user.PlayTown.QuizCount);
        }

        [Fact]
        public void SkipTutorialIsRefusedOnceTheTutorialIsOver()
        {
            var user = GameData.NewUser();
            user.SkipTutorial();
            // Once the tutorial has been skipped, a second skip is refused.
            Assert.Equal(ResultCode.InvalidRequest, Fails(user, () => user.SkipTutorial()));
        }
    }
}
