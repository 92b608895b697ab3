/*
 * Drives the client's gacha, shop, purchase, relocation, town-route and quest requests through a
 * ClientSession. Most tests send a G.User request, then check the UserContext fields and recorded
 * Ge events that MainContext applied. GM requests on G.MainContext.GmUser first put the user in
 * the needed state, such as exact amounts of gold, gems or points, or a completed mission. J15,
 * J17 and the announcement test go through IapManager, a shop dialog built in code and the
 * announcement manager instead, waiting with Player.RunUntil for a condition to hold.
 */
using System;
using System.Linq;
using Domain;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Mivorio.Tests
{
    // Jobs J13 to J24 (shop, purchases, relocation, towns, quests): each sends the request its screen
    // sends, the way the screen computes it, and reads what MainContext applied and raised.
    [Collection("Client")]
    public class ShopAndQuestJobsTest
    {
        /// <summary>
        /// Callers use the result unchecked, except J16, which allows a miss with ?. on the
        /// category.
        /// </summary>
        private static ShopProductData Product(int id)
        {
            return ShopProductData.Table.TryGet(id);
        }

        [Fact]
        public void J13BlueprintGachaSpendsATicketWhileThereIsOneThenGemsAndAddsThePieces()
        {
            using (var session = new ClientSession())
            {
                // Recording starts before the GM grant, so tickets holds the grant's change and
                // then the pull's, and Last() picks the pull.
                var tickets = session.Record<GeBasicTicketChanged>();
                var gems = session.Record<GeGemChanged>();
                // One ticket is given so the first pull spends it; the second pull, with no ticket
                // left, must pay in gems.
                session.Send(G.MainContext.GmUser.IncBasicTicketByGm(1));
                var gem = G.UserContext.User.Gem;

                var byTicket = session.Send(G.User.BuyBlueprintGacha(BlueprintGachaType.Basic));
                Assert.Null(byTicket.Exception);
                Assert.Equal(0, G.UserContext.User.BasicTicket);
                Assert.Equal(UserContextChangeReason.BuyBlueprintGachaByBasic, tickets.Last().Reason);
                // Each returned piece result carries its new count, which must equal the
                // BuildingStats entry for that DataId.
                Assert.All(byTicket.Result.Item2, r => Assert.Equal(r.NewEvPieceCount, G.UserContext.BuildingStats[r.DataId].EvPieceCount));

                var byGem = session.Send(G.User.BuyBlueprintGacha(BlueprintGachaType.Basic));
                Assert.Null(byGem.Exception);
                Assert.NotEmpty(byGem.Result.Item2);
                // The gem count was read before either pull and no gems were granted, so only the
                // gem pull's price from BlueprintGachaData is gone, and gems holds just that one
                // change.
                Assert.Equal(gem - BlueprintGachaData.Table.GetByType(BlueprintGachaType.Basic).Gem, G.UserContext.User.Gem);
                Assert.Equal(UserContextChangeReason.BuyBlueprintGachaByGem, gems.Single().Reason);
            }
        }

        [Fact]
        public void J14ShopSellsALineUpBlueprintForGemsAndAnAdviserForPointsAndMarksTheirSlotsBought()
        {
            using (var session = new ClientSession())
            {
                var advisers = session.Record<GeAdviserAddedOrModified>();
                // Slot 0 of each line-up gives one blueprint product and one adviser product, and
                // the GM grants exactly their prices.
                var blueprint = Product(G.UserContext.User.ShopBlueprintProductId0);
                var adviser = Product(G.UserContext.User.ShopAdviserProductId0);
                session.Send(G.MainContext.GmUser.IncGemByGm(blueprint.GemPrice));
                session.Send(G.MainContext.GmUser.IncPointByGm(adviser.PointPrice));
                var gem = G.UserContext.User.Gem;

                var buy = session.Send(G.User.BuyShopProduct(blueprint.Id));
                Assert.Null(buy.Exception);
                Assert.Equal(blueprint.TownBuildingDataId0, buy.Result.Item2.Single().DataId);
                Assert.Equal(gem - blueprint.GemPrice, G.UserContext.User.Gem);
                // A bought slot keeps its product id negated, so buying product 123 leaves -123 in
                // the slot.
                Assert.Equal(-blueprint.Id, G.UserContext.User.ShopBlueprintProductId0);

                Assert.Null(session.Send(G.User.BuyShopProduct(adviser.Id)).Exception);
                // Points were granted at exactly the adviser's price, so zero remain, and the
                // adviser is added to AdviserStats and raised once as GeAdviserAddedOrModified.
                Assert.Equal(0, G.UserContext.User.Point);
                Assert.True(G.UserContext.AdviserStats.ContainsKey(adviser.AdviserDataId0));
                Assert.Equal(adviser.AdviserDataId0, advisers.Single().DataId);
                Assert.Equal(-adviser.Id, G.UserContext.User.ShopAdviserProductId0);
            }
        }

        [Fact]
        public void J15InAppPurchaseAsksTheServerThenStopsAtTheStoreThatNeverInitialisesAndGrantsNothing()
        {
            using (var session = new ClientSession())
            {
                var completed = session.Record<GeShopProductPurchaseCompleted>();
                // The starter pack is taken by its id and checked below to be an in-app purchase.
                var starterPack = Product(250100001);
                var version = G.UserContext.GetVersion();
                // Initialize leaves IsInitialized false here, so the purchase cannot get past
                // asking the server.
                G.IapManager.Initialize();
                Assert.False(G.IapManager.IsInitialized);
                Assert.True(ShopProductDataUtil.IsIap(starterPack));

                G.IapManager.BuyProduct(starterPack);
                // BuyProduct locks the product at once, and the lock must come off within the run;
                // the unchanged version, the zero purchase count and the absence of any completion
                // event show nothing was granted.
                Assert.True(G.MainContext.IsPurchaseLocked(starterPack));
                Assert.True(Player.RunUntil(() => !G.MainContext.IsPurchaseLocked(starterPack), 1000, 0.01f));
                Assert.Equal(version, G.UserContext.GetVersion());
                Assert.Equal(0, G.UserContext.GetPurchasedShopProductCount(starterPack));
                Assert.Empty(completed);
            }
        }

        [Fact]
        public void J16RefreshingTheBlueprintLineUpCostsGemsAndPutsABoughtSlotBackOnSale()
        {
            using (var session = new ClientSession())
            {
                var blueprint = Product(G.UserContext.User.ShopBlueprintProductId0);
                session.Send(G.MainContext.GmUser.IncGemByGm(blueprint.GemPrice));
                session.Send(G.User.BuyShopProduct(blueprint.Id));
                // Recording starts after the purchase, so the refresh's spend is the only gem
                // change.
                var gems = session.Record<GeGemChanged>();

                Assert.Null(session.Send(G.User.RefreshShopBlueprint()).Exception);
                Assert.Equal(-GameConst.Data.ShopBlueprintRefreshGem, gems.Single().Delta);
                Assert.Equal(UserContextChangeReason.RefreshShopBlueprint, gems.Single().Reason);
                var user = G.UserContext.User;
                // Product(id)?.Category is null for an id TryGet does not find, so every slot, the
                // bought one included, must name a listed Blueprint product.
                Assert.All(new[] { user.ShopBlueprintProductId0, user.ShopBlueprintProductId1, user.ShopBlueprintProductId2 },
                    id => Assert.Equal(ShopCategoryType.Blueprint, Product(id)?.Category));
            }
        }

        [Fact]
        public void J17TheFreeGemButtonShowsTheNoAdMessageWithNoAdAndGrantsTheFreeGemsAfterAnAd()
        {
            using (var session = new ClientSession())
            {
                // The message box and the shop dialog need their hierarchies built in code before
                // the free-gem button can run.
                BuildMsgBoxScene();
                var shop = BuildShopDialog();
                var gems = session.Record<GeGemChanged>();
                var version = G.UserContext.GetVersion();

                // The ad networks have nothing to show: the message, and nothing is asked.
                shop.ShowFreeAds(Vector3.zero);
                // Polls until an IfMsgBox appears under the dialog root; its MsgText must hold the
                // NoAvailableAd key, and the version must be unchanged because nothing was sent.
                Assert.True(Player.RunUntil(() => G.UiManager.GuiDialogRoot.GetComponentInChildren<IfMsgBox>() != null, 1000, 0.01f));
                var msgBox = G.UiManager.GuiDialogRoot.GetComponentInChildren<IfMsgBox>();
                Assert.Equal("#sb(NoAvailableAd)", msgBox.transform.Find("MsgText").GetComponent<TextLocalizer>().Text);
                Assert.Equal(version, G.UserContext.GetVersion());

                // With ads available, the same button gives the FreeAdsGem reward exactly once.
                Player.AdsAvailable = true;
                shop.ShowFreeAds(Vector3.zero);
                Assert.True(Player.RunUntil(() => gems.Count > 0, 1000, 0.01f));
                Assert.Equal(GameConst.Data.FreeAdsGem, gems.Single().Delta);
                Assert.Equal(UserContextChangeReason.FreeAdsReward, gems.Single().Reason);
                // The last free-ads time must lie within a minute either side of the current time
                // as given by MainContext.C2S.
                Assert.InRange(G.MainContext.C2S(DateTime.UtcNow) - G.UserContext.GetLastFreeAdsTime(), TimeSpan.FromMinutes(-1), TimeSpan.FromMinutes(1));
            }
        }

        [Fact]
        public void TheShopAnnouncementRunsItsCallbackOnceAfterItsContentIsDismissed()
        {
            using (var session = new ClientSession())
            {
                Player.AdsAvailable = true;
                // calls counts callback runs across all three shows, so each wait checks for one
                // more run.
                var calls = 0;

                // Completed, the callback's one result, comes only from the content's dismissal; the
                // next content is requested after it.
                G.PelvarelEsManager.DoShowAnnouncement("storelaunch", () => calls++);
                Assert.True(Player.RunUntil(() => calls > 0, 1000, 0.01f));
                // Ten more steps with a condition that never holds give a repeated call time to
                // appear; calls must still be 1.
                Player.RunUntil(() => false, 10, 0.01f);
                Assert.Equal(1, calls);

                // A show asked for while the next content is still being requested runs once it
                // has arrived.
                G.PelvarelEsManager.DoShowAnnouncement("storelaunch", () => calls++);
                Assert.True(Player.RunUntil(() => calls > 1, 1000, 0.01f));
                G.PelvarelEsManager.DoShowAnnouncement("storelaunch", () => calls++);
                // A third show asked for right after the second has run must also complete.
                Assert.True(Player.RunUntil(() => calls > 2, 1000, 0.01f));
            }
        }

        [Fact]
        public void J18RelocatingWithoutAPhotoMovesToTheNextTownWithTheRelocationPoints()
        {
            using (var session = new ClientSession())
            {
                var points = session.Record<GePointChanged>();
                // The 500 gold lets the test see relocation leave gold at 0, and raising total
                // proceeds to the chapter-0 condition makes the town relocatable.
                session.Send(G.MainContext.GmUser.IncGoldByGm(500));
                session.Send(G.MainContext.GmUser.IncTotalProceedsByGm(GameConst.Data.GetTownRelocationGoldCondition(0)));
                Assert.True(G.UserContext.IsTownRelocatable());
                // The expected points come from the current town's data and are computed before
                // the town changes.
                var expectedPoint = G.UserContext.GetRelocationPoint(TownData.Table.TryGet(G.UserContext.PlayTown.DataId));

                // RequestPhoto(false) declines the shot and leaves NotShoot, and the Bye flag is
                // added before relocating.
                Assert.Null(session.Send(G.User.RequestPhoto(false)).Exception);
                Assert.Equal(TownPhotoState.NotShoot, G.UserContext.PlayTown.PhotoState);
                Assert.Null(session.Send(G.User.AddTownFlag(TownFlag.Bye)).Exception);
                // With no photo and an empty message, relocation moves to chapter 1's default
                // town, leaves its photo state Vacant and adds no album.
                Assert.Null(session.Send(G.User.RelocateTown(DateTime.Now, string.Empty)).Exception);
                Assert.Equal(1, G.UserContext.User.Chapter);
                Assert.Equal(GameConst.Data.DefaultTownList[1], G.UserContext.PlayTown.DataId);
                Assert.Equal(TownPhotoState.Vacant, G.UserContext.PlayTown.PhotoState);
                Assert.Equal(0, G.UserContext.User.Gold);
                Assert.Equal(expectedPoint, points.Single(e => e.Reason == UserContextChangeReason.RelocateTown).Delta);
                Assert.Empty(G.UserContext.TownAlbums);
            }
        }

        [Fact]
        public void J19APhotoShootPutsTheTownAndItsAlbumMessageInTheAlbumOnRelocation()
        {
            using (var session = new ClientSession())
            {
                var town = G.UserContext.PlayTown.DataId;
                // RequestPhoto(true) marks the town Shot, so relocating files an album keyed by
                // the old town's id with the given message.
                Assert.Null(session.Send(G.User.RequestPhoto(true)).Exception);
                Assert.Equal(TownPhotoState.Shot, G.UserContext.PlayTown.PhotoState);

                Assert.Null(session.Send(G.User.RelocateTown(DateTime.Now, "Our first town")).Exception);
                var album = G.UserContext.TownAlbums[0];
                Assert.Equal(town, album.Id);
                Assert.Equal("Our first town", album.Message);
                // BuildingIds is ';'-separated with one entry per play site, so three sites give
                // three parts.
                Assert.Equal(G.UserContext.PlaySites.Count, album.BuildingIds.Split(';').Length);
            }
        }

        [Fact]
        public void J21PlanningAFreeRouteSlotWithAnotherTownChangesThatSlot()
        {
            using (var session = new ClientSession())
            {
                var changed = session.Record<GeTownRouteChanged>();
                // The GM relocation reaches the chapter where routes can change, and its own route
                // events are cleared so only SetTownRoute's remains.
                session.Send(G.MainContext.GmUser.RelocateTownByGm(GameConst.Data.TownRouteChangeableChapter));
                changed.Clear();
                var routes = G.UserContext.TownRoutes;
                // The chosen slot is any that does not hold the current town, and the town is the
                // first shown one that no route holds yet.
                var index = routes.Keys.First(i => i != G.UserContext.GetTownRouteIndex(G.UserContext.PlayTown.DataId));
                var town = TownData.Table.Values.Where(d => !d.IsHideUI).First(d => routes.Values.All(r => r.TownDataId != d.Id)).Id;

                Assert.Null(session.Send(G.User.SetTownRoute(index, town)).Exception);
                Assert.Equal(town, G.UserContext.TownRoutes[index].TownDataId);
                Assert.Equal(index, changed.Single().Index);
            }
        }

        [Fact]
        public void J22ATownForSaleInTheShopIsBoughtWithGemsAndThenNoLongerForSale()
        {
            using (var session = new ClientSession())
            {
                var gems = session.Record<GeGemChanged>();
                var product = ShopProductData.Table.GetDataByCategory(ShopCategoryType.Special)
                    .Single(d => d.TownDataId > 0 && !G.UserContext.TownStats.ContainsKey(d.TownDataId));
                session.Send(G.MainContext.GmUser.IncGemByGm(product.GemPrice));
                // The GM grant's gem event is cleared, so only the purchase's change remains.
                gems.Clear();

                Assert.Null(session.Send(G.User.BuyShopProduct(product.Id)).Exception);
                // The bought town enters TownStats with PlayCount 0, and the gem change carries
                // the product id as its DataId.
                Assert.Equal(0, G.UserContext.TownStats[product.TownDataId].PlayCount);
                Assert.Equal(product.Id, gems.Single().DataId);
                Assert.Equal(-product.GemPrice, gems.Single().Delta);
                // Buying the same town again is refused with InvalidRequest.
                var again = session.Send(G.User.BuyShopProduct(product.Id));
                Assert.Equal(ResultCode.InvalidRequest, Assert.IsType<ResultException>(again.Exception).ResultCode);
            }
        }

        [Fact]
        public void J23TownQuestIsAssignedAcceptedAndItsCompletedMissionRewarded()
        {
            using (var session = new ClientSession())
            {
                var gold = session.Record<GeGoldChanged>();
                // The town quest moves from Ready to New on assign, Doing on accept, Complete once
                // the GM completes its current mission, and back to Ready on reward.
                Assert.Equal(QuestState.Ready, G.UserContext.TownQuest.State);
                Assert.Null(session.Send(G.User.AssignTownQuest()).Exception);
                Assert.Equal(QuestState.New, G.UserContext.TownQuest.State);
                Assert.Null(session.Send(G.User.AcceptTownQuest()).Exception);
                Assert.Equal(QuestState.Doing, G.UserContext.TownQuest.State);
                var mission = QuestData.Table.GetMissionData(G.UserContext.TownQuest.DataId, G.UserContext.TownQuestMission.Index);
                session.Send(G.MainContext.GmUser.CompleteTownQuestMissionByGm(mission.Index));
                Assert.Equal(QuestState.Complete, G.UserContext.TownQuest.State);

                Assert.Null(session.Send(G.User.RewardTownQuest()).Exception);
                Assert.Equal(QuestState.Ready, G.UserContext.TownQuest.State);
                Assert.Equal(1, G.UserContext.GetCompletedTownQuestMissionCount());
                // The reward arrives as one RewardTownQuest gold change equal to the mission's
                // Reward.Gold.
                Assert.Equal(mission.Reward.Gold, gold.Single(e => e.Reason == UserContextChangeReason.RewardTownQuest).Delta);
            }
        }

        [Fact]
        public void J24TimeQuestIsAcceptedItsMissionsBoughtWithGemsExtendedAndRewarded()
        {
            using (var session = new ClientSession())
            {
                var questData = QuestData.Table.TryGet(G.UserContext.TimeQuest.DataId);
                // Gems cover exactly every mission's CompletionGem plus one extension: missions at
                // 10 and 20 with an extension of 5 give 35.
                session.Send(G.MainContext.GmUser.IncGemByGm(questData.MissionList.Sum(m => m.CompletionGem) + questData.IncreaseTimeGem));
                Assert.Null(session.Send(G.User.AssignTimeQuest()).Exception);
                Assert.Null(session.Send(G.User.AcceptTimeQuest()).Exception);
                Assert.Equal(QuestState.Progress, G.UserContext.TimeQuest.State);
                var endTime = G.UserContext.TimeQuest.EndTime;

                Assert.Null(session.Send(G.User.IncreaseTimeQuest()).Exception);
                // IncreaseTime is in hours, so an end time of 12:00 with IncreaseTime 2 becomes
                // 14:00.
                Assert.Equal(endTime + TimeSpan.FromHours(questData.IncreaseTime), G.UserContext.TimeQuest.EndTime);
                // Completing each of the TimeQuestMissionCount missions by index, paid in gems,
                // moves the quest to Reward.
                for (var index = 0; index < GameConst.TimeQuestMissionCount; index++)
                    Assert.Null(session.Send(G.User.CompleteTimeQuest(index)).Exception);
                Assert.Equal(QuestState.Reward, G.UserContext.TimeQuest.State);
                var gem = G.UserContext.User.Gem;

                Assert.Null(session.Send(G.User.RewardTimeQuest()).Exception);
                Assert.Equal(gem + questData.ClearReward.Gem, G.UserContext.User.Gem);
                Assert.Equal(questData.ClearReward.SpecialTicket, G.UserContext.User.SpecialTicket);
                Assert.Equal(QuestState.Ready, G.UserContext.TimeQuest.State);
                // After the reward the quest is Ready again with the next data id, so quest 301
                // becomes 302.
                Assert.Equal(questData.Id + 1, G.UserContext.TimeQuest.DataId);
            }
        }

        // The shop dialog as far as its Awake looks it up (its prefab is an engine asset): the close
        // button, each category's tab buttons and the Normal tab's ticket count.
        private static IfShopDialog BuildShopDialog()
        {
            var shop = new GameObject("ShopDialog", typeof(RectTransform));
            StartJobTest.Child(shop.transform, "CloseButton", typeof(Button));
            // An Off and On button pair is made for every ShopCategoryType value, so any
            // category's tab the dialog looks up is present.
            foreach (ShopCategoryType category in Enum.GetValues(typeof(ShopCategoryType)))
            {
                StartJobTest.Child(shop.transform, $"TabButtons/{category}/OffButton", typeof(Button));
                StartJobTest.Child(shop.transform, $"TabButtons/{category}/OnButton", typeof(Button));
            }
            StartJobTest.Child(shop.transform, "TabButtons/Normal/TicketCount/Text", typeof(Text));
            // The component is added last, because Unity runs Awake during AddComponent on an
            // active object, and the children must already exist then.
            return shop.AddComponent<IfShopDialog>();
        }

        // GameScene's UI as far as a message box needs it: the GUI hierarchy, the scene driver
        // that owns the UiManager and the message box prefab's children (an engine asset).
        private static void BuildMsgBoxScene()
        {
            // The canvas sits under GUI and gets Hud, Dialog and Block children.
            var canvas = new GameObject("GUICanvas", typeof(RectTransform), typeof(CanvasScaler));
            canvas.transform.SetParent(new GameObject("GUI").transform);
            foreach (var name in new[] { "Hud", "Dialog", "Block" })
                new GameObject(name, typeof(RectTransform)).transform.SetParent(canvas.transform);
            // GameSceneObject is added after the hierarchy exists, since its component owns the
            // UiManager.
            new GameObject("GameSceneObject").AddComponent<GameSceneObject>();

            // The loaded prefab is changed in place: paths ending in Button get a Button, the rest
            // a TextLocalizer, and then IfMsgBox is added.
            var prefab = Resources.Load<GameObject>("Prefab/Ui/MsgBoxDialog");
            foreach (var path in new[] { "CaptionText", "MsgText", "Question/YesButton", "Question/NoButton", "Confirm/OkButton" })
                StartJobTest.Child(prefab.transform, path, path.EndsWith("Button") ? typeof(Button) : typeof(TextLocalizer));
            prefab.AddComponent<IfMsgBox>();
        }
    }
}
