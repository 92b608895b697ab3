/*
 * Each test opens a ClientSession and sends a town request through G.User, often after GM requests
 * that set up gold, points or tutorial state. It then checks the user context and the events
 * recorded with session.Record. Several tests start their recorders only after setup, so the
 * recorders see just the request under test. The social binding tests wrap the
 * SocialBindingProcessor coroutine in Run, which sets a done flag. Some also build a minimal GUI,
 * so a failure shows as an IfMsgBox whose OK button the test taps. Some tests change G.DevIid and
 * log in again to act as a different user.
 */
using System;
using System.Collections;
using System.Linq;
using Domain;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Mivorio.Tests
{
    // The town jobs as their screens send them, through UserRef against the server stand-in, and
    // what MainContext applies to the user context and raises.
    [Collection("Client")]
    public class TownJobsTest
    {
        /// <summary>
        /// An empty SceneObject subclass, attached to an object named LoginScene as the last step
        /// of BuildSceneWithMsgBox.
        /// </summary>
        private class LoginScene : SceneObject
        {
        }

        [Fact]
        public void SocialBindingWithSignInNotAvailableShowsLoginFailedAndBindsNothing()
        {
            using (var session = new ClientSession())
            {
                BuildSceneWithMsgBox();
                var loggedIn = session.Record<GeSocialLoggedIn>();
                var done = false;
                // No Player.SocialUserId is set in this test, and the expected outcome is the
                // LoginFailed box.
                session.Owner.StartCoroutine(Run(SocialBindingProcessor.ProcessSocialBinding(SocialBindType.GooglePlayGame), () => done = true));

                Assert.True(Player.RunUntil(() => G.UiManager.GetAlreadyOpenDialog<IfMsgBox>() != null, 100));
                var box = G.UiManager.GetAlreadyOpenDialog<IfMsgBox>();
                Assert.Equal(ResultCode.LoginFailed.ToMessage(), box.transform.Find("MsgText").GetComponent<TextLocalizer>().Text);
                // The coroutine ends only after OK is tapped, which is why done is awaited after
                // the tap rather than before.
                box.transform.Find("Confirm/OkButton").GetComponent<Button>().onClick.Invoke();
                Assert.True(Player.RunUntil(() => done, 100));
                Assert.Null(G.MainContext.SocialGg);
                Assert.Empty(loggedIn);
            }
        }

        [Fact]
        public void SocialBindingBindsTheSignedInPlayerAndTellsASecondUserItIsBoundToAnother()
        {
            using (var session = new ClientSession())
            {
                BuildSceneWithMsgBox();
                var loggedIn = session.Record<GeSocialLoggedIn>();
                // This id is what the sign-in reports and what the binding stores in SocialGg.
                Player.SocialUserId = "player-1";
                var done = false;
                session.Owner.StartCoroutine(Run(SocialBindingProcessor.ProcessSocialBinding(SocialBindType.GooglePlayGame), () => done = true));
                Assert.True(Player.RunUntil(() => done, 100));
                Assert.Equal("player-1", G.MainContext.SocialGg);
                Assert.Equal("player-1", loggedIn.Single().SocialId);

                // The original device id is saved for reuse. Logging in with a fresh id acts as a
                // second user, whose attempt to bind the same social id yields
                // SocialBindingChanged. That user stays unbound, and no second GeSocialLoggedIn is
                // raised.
                var iid = G.DevIid;
                G.DevIid = Guid.NewGuid().ToString("N");
                Assert.Null(session.Login().Exception);
                done = false;
                session.Owner.StartCoroutine(Run(SocialBindingProcessor.ProcessSocialBinding(SocialBindType.GooglePlayGame), () => done = true));
                Assert.True(Player.RunUntil(() => G.UiManager.GetAlreadyOpenDialog<IfMsgBox>() != null, 100));
                var box = G.UiManager.GetAlreadyOpenDialog<IfMsgBox>();
                Assert.Equal(ResultCode.SocialBindingChanged.ToMessage(), box.transform.Find("MsgText").GetComponent<TextLocalizer>().Text);
                box.transform.Find("Confirm/OkButton").GetComponent<Button>().onClick.Invoke();
                Assert.True(Player.RunUntil(() => done, 100));
                Assert.Null(G.MainContext.SocialGg);
                Assert.Single(loggedIn);

                // The server's config holds it: the device's next login loads it (and kicks its
                // first session, still connected here).
                G.DevIid = iid;
                Assert.Null(session.Login().Exception);
                Assert.Equal("player-1", G.MainContext.SocialGg);
            }
        }

        [Fact]
        public void SocialBindingWithFacebookBindsTheSignedInPlayer()
        {
            using (var session = new ClientSession())
            {
                try
                {
                    var loggedIn = session.Record<GeSocialLoggedIn>();
                    // The same SocialUserId feeds the Facebook path, and the result lands in
                    // SocialFb rather than SocialGg.
                    Player.SocialUserId = "fb-player-1";
                    var done = false;
                    session.Owner.StartCoroutine(Run(SocialBindingProcessor.ProcessSocialBinding(SocialBindType.Facebook), () => done = true));
                    Assert.True(Player.RunUntil(() => done, 100));
                    Assert.Equal("fb-player-1", G.MainContext.SocialFb);
                    Assert.True(loggedIn.Single().IsFacebook);
                    Assert.Equal("fb-player-1", loggedIn.Single().SocialId);
                    // The server's config holds it: the next login loads it.
                    Assert.Null(session.Login().Exception);
                    Assert.Equal("fb-player-1", G.MainContext.SocialFb);
                }
                finally
                {
                    // Signs out of Facebook even when an assert above fails, so later tests do not
                    // start signed in.
                    G.PelvarelSocial.TryLogoutFacebook();
                }
            }
        }

        [Fact]
        public void NicknameIsStoredForTheUser()
        {
            using (var session = new ClientSession())
            {
                // TownManager opens the nickname dialog while the name is empty.
                Assert.True(string.IsNullOrEmpty(G.UserContext.User.UserName));
                // The dialog refuses a symbol such as a sun, as it refuses emoji.
                Assert.True(StringHelper.CheckEmoji("Mayor\u2600"));
                Assert.False(StringHelper.CheckEmoji("Mayor"));
                // The nickname is sent without the dialog, and the reply updates User.UserName in
                // the context.
                var set = session.Send(G.User.SetNickname("Mayor"));
                Assert.Null(set.Exception);
                Assert.Equal("Mayor", G.UserContext.User.UserName);
            }
        }

        [Fact]
        public void TutorialNextStepAdvancesOneStepAndSkipFinishesIt()
        {
            using (var session = new ClientSession())
            {
                var steps = session.Record<GeTutorialStepChanged>();
                // From a new user's first step, one NextStepTutorial moves to Basecamp.
                Assert.Null(session.Send(G.User.NextStepTutorial()).Exception);
                Assert.Equal(TutorialStep.Basecamp, G.UserContext.User.TutorialStep);

                // Skip shows only at the first (nickname) step: a new player.
                G.DevIid = Guid.NewGuid().ToString("N");
                Assert.Null(session.Login().Exception);
                Assert.Null(session.Send(G.User.SkipTutorial()).Exception);
                Assert.False(G.UserContext.IsTutorial());
                // The recorder spans both users: Basecamp from the first, Finished from the skip.
                Assert.Equal(new[] { TutorialStep.Basecamp, TutorialStep.Finished }, steps.Select(e => e.Step));
                // Once the tutorial is finished, a further step is refused with InvalidRequest.
                Assert.Equal(ResultCode.InvalidRequest, Assert.IsType<ResultException>(session.Send(G.User.NextStepTutorial()).Exception).ResultCode);
            }
        }

        [Fact]
        public void BuildingABlueprintOnAnUnlockedSiteAddsItAtLevelOne()
        {
            using (var session = new ClientSession())
            {
                var added = session.Record<GeAddPlayBuilding>();
                // Site 1 is used because the tests treat site 0 as already holding a building.
                var dataId = Build(session, 1);
                Assert.Equal(1, G.UserContext.PlayBuildings[1].Level);
                // Exactly one add event is expected, naming site 1 and the chosen blueprint.
                Assert.Equal(new[] { Tuple.Create(1, dataId) }, added.Select(e => Tuple.Create(e.SiteIndex, e.BuildingDataId)));
            }
        }

        [Fact]
        public void HarvestAddsTheBuildingsProceedsToTheGoldTaggedWithTheBuilding()
        {
            using (var session = new ClientSession())
            {
                // The GM call comes before the sign price is read; the test needs that price to be
                // above zero.
                session.Send(G.MainContext.GmUser.AddPlayBuildingTimeAllByGm(1));
                var gold = session.Record<GeGoldChanged>();
                var building = G.UserContext.PlayBuildings[0];
                // What the building's sign shows, and what a tap needs to be non-zero.
                var shown = G.UserContext.GetPlayBuildingSalePrice(0, G.MainContext.C2S(DateTime.UtcNow)) + building.BonusAmount;

                var harvest = session.Send(G.User.HarvestPlayBuilding(0));
                Assert.Null(harvest.Exception);
                // The harvest may pay more than the sign showed, but never less.
                Assert.True(shown > 0 && harvest.Result.Item2 >= shown);
                // Gold equals the harvested amount, which holds only if gold was zero before the
                // harvest.
                Assert.Equal(harvest.Result.Item2, G.UserContext.User.Gold);
                Assert.Equal(1, G.UserContext.PlayBuildings[0].HarvestCount);
                var e = Assert.Single(gold);
                // A single gold event is expected, tagged with the harvest reason and the
                // building's data id.
                Assert.Equal(Tuple.Create(harvest.Result.Item2, UserContextChangeReason.HarvestPlayBuilding, building.DataId), Tuple.Create(e.Delta, e.Reason, e.DataId));
            }
        }

        [Fact]
        public void UpgradeRaisesOneLevelOrUpToTheNext25ForTheCostTheButtonShows()
        {
            using (var session = new ClientSession())
            {
                var building = G.UserContext.PlayBuildings[0];
                // oneCost is the price of level 1 to 2, and bigCost is Item1 of the price from
                // level 2 to 25. The user is given exactly their sum, so the final gold of zero
                // checks that both upgrades charged those amounts.
                var oneCost = G.UserContext.Calculator.GetTownBuildingUpgradeCost(building.Data, building.GetNextLevel());
                var bigCost = G.UserContext.Calculator.GetTownBuildingUpgradeCostToLevel(building.Data, 2, 25, oneCost * 1000000).Item1;
                session.Send(G.MainContext.GmUser.IncGoldByGm(oneCost + bigCost));
                var gold = session.Record<GeGoldChanged>();

                G.MainContext.BuildingUpgradeUnit = BuildingUpgradeUnitType.Level01;
                Assert.Null(session.Send(G.User.UpgradePlayBuilding(0, G.MainContext.BuildingUpgradeUnit)).Exception);
                Assert.Equal(2, G.UserContext.PlayBuildings[0].Level);
                // From level 2, the Level25 unit goes to 25, the next multiple of 25, not 25
                // levels more.
                G.MainContext.BuildingUpgradeUnit = BuildingUpgradeUnitType.Level25;
                Assert.Null(session.Send(G.User.UpgradePlayBuilding(0, G.MainContext.BuildingUpgradeUnit)).Exception);
                Assert.Equal(25, G.UserContext.PlayBuildings[0].Level);
                Assert.Equal(new[] { -oneCost, -bigCost }, gold.Select(e => e.Delta));
                Assert.Equal(0, G.UserContext.User.Gold);

                // The button reads the new level only once the context has the answer's version.
                var wait = G.WaitForUserContextChanged(G.UserContext.GetVersion() + 1);
                Assert.True(wait.MoveNext() && wait.MoveNext());
            }
        }

        [Fact]
        public void DemolishRemovesTheBuildingAndRefundsWhatItsButtonShows()
        {
            using (var session = new ClientSession())
            {
                // Past the tutorial, whose first blueprint upgrades only at its Upgrade step.
                session.Send(G.MainContext.GmUser.FinishTutorialByGm());
                Build(session, 1);
                var building = G.UserContext.PlayBuildings[1];
                session.Send(G.MainContext.GmUser.IncGoldByGm(G.UserContext.Calculator.GetTownBuildingUpgradeCost(building.Data, 2)));
                Assert.Null(session.Send(G.User.UpgradePlayBuilding(1, BuildingUpgradeUnitType.Level01)).Exception);
                // The refund is read before removal, while the building is still at level 2.
                var refund = G.UserContext.GetPlayBuildingRefund(1);
                var gold = G.UserContext.User.Gold;
                var removed = session.Record<GeRemovePlayBuilding>();

                Assert.Null(session.Send(G.User.RemovePlayBuilding(1)).Exception);
                Assert.False(G.UserContext.PlayBuildings.ContainsKey(1));
                Assert.Equal(new[] { 1 }, removed.Select(e => e.SiteIndex));
                Assert.True(refund > 0);
                Assert.Equal(gold + refund, G.UserContext.User.Gold);
            }
        }

        [Fact]
        public void AdviserIsAssignedToAFreeSlotReplacedInItAndRetired()
        {
            using (var session = new ClientSession())
            {
                // Single fails unless the user starts with exactly one adviser.
                var first = G.UserContext.AdviserStats.Keys.Single();
                // Grants exactly the gacha cost for the current open count, enough for one draw;
                // Item2 of the reply is the new adviser's id.
                session.Send(G.MainContext.GmUser.IncPointByGm(GameConst.Data.GetAdviserGachaPoint(G.UserContext.User.AdviserGachaOpenCount)));
                var second = session.Send(G.User.BuyAdviserGacha()).Result.Item2;
                var changed = session.Record<GeAssignAdviserChanged>();
                var buffs = session.Record<GeBuffChanged>();

                // A card's assign button with a slot free sends the dialog's AssignSlotIndex, -1.
                Assert.Null(session.Send(G.User.AssignAdviser(-1, first)).Exception);
                Assert.Equal(first, G.UserContext.GetAdviser(0));
                Assert.NotEmpty(G.UserContext.Buffs);
                // A card's assign button with slot 0 armed replaces its adviser.
                Assert.Null(session.Send(G.User.AssignAdviser(0, second)).Exception);
                Assert.Equal(second, G.UserContext.GetAdviser(0));
                Assert.False(G.UserContext.IsAssignedAdviser(first));
                // Tapping the armed slot again retires it.
                Assert.Null(session.Send(G.User.RetireAdviser(0)).Exception);
                Assert.Empty(G.UserContext.AssignedAdvisers);
                Assert.Empty(G.UserContext.Buffs);
                // One assign change and one buff change are expected for each of the three
                // requests: assign, replace and retire.
                Assert.Equal(3, changed.Count);
                Assert.Equal(3, buffs.Count);
            }
        }

        [Fact]
        public void AdviserGachaSpendsPointsForANewAdviser()
        {
            using (var session = new ClientSession())
            {
                var cost = GameConst.Data.GetAdviserGachaPoint(G.UserContext.User.AdviserGachaOpenCount);
                session.Send(G.MainContext.GmUser.IncPointByGm(cost));
                var points = session.Record<GePointChanged>();
                var added = session.Record<GeAdviserAddedOrModified>();

                var gacha = session.Send(G.User.BuyAdviserGacha());
                Assert.Null(gacha.Exception);
                // Item3 must be true and Item4 false for a first draw on this user.
                Assert.True(gacha.Result.Item3);
                Assert.False(gacha.Result.Item4);
                Assert.Equal(1, G.UserContext.GetAdviserStat(gacha.Result.Item2).Level);
                Assert.Equal(new[] { gacha.Result.Item2 }, added.Select(e => e.DataId));
                Assert.Equal(new long[] { -cost }, points.Select(e => e.Delta));
                // Only one draw's worth of points was granted, so a second draw is refused with
                // NotEnoughPoint.
                Assert.Equal(ResultCode.NotEnoughPoint, Assert.IsType<ResultException>(session.Send(G.User.BuyAdviserGacha()).Exception).ResultCode);
            }
        }

        // Unlocks the site and builds on it the first blueprint the site's BlueprintDialog lists.
        private static int Build(ClientSession session, int siteIndex)
        {
            // Grants exactly the unlock price for the user's chapter and this site.
            session.Send(G.MainContext.GmUser.IncGoldByGm(GameConst.Data.GetTownSiteUnlockCost(G.UserContext.User.Chapter, siteIndex)));
            Assert.Null(session.Send(G.User.UnlockSite(siteIndex, G.UserContext.PlaySites[siteIndex].DataId)).Exception);
            // Picks the lowest data id among the building stats that is neither a start building
            // nor already placed. Min throws if no id qualifies.
            var dataId = G.UserContext.BuildingStats.Keys.Where(id => !TownBuildingData.IsStartBuildingId(id) && !G.UserContext.IsExistPlayBuilding(id)).Min();
            Assert.Null(session.Send(G.User.AddPlayBuilding(siteIndex, dataId)).Exception);
            Assert.Equal(dataId, G.UserContext.PlayBuildings[siteIndex].DataId);
            return dataId;
        }

        // What LoginScene holds for a message box: the GUI hierarchy, its driver, and the box's
        // prefab with the children IfMsgBox looks up (prefabs are engine assets, blank here).
        private static void BuildSceneWithMsgBox()
        {
            // The canvas carries a CanvasScaler and sits under a root named GUI, with Hud, Dialog
            // and Block as its children.
            var canvas = new GameObject("GUICanvas", typeof(RectTransform), typeof(CanvasScaler));
            canvas.transform.SetParent(new GameObject("GUI").transform);
            foreach (var name in new[] { "Hud", "Dialog", "Block" })
                Child(canvas, name);
            // The Image, and the message box's component and children, are added to the loaded
            // prefab objects themselves.
            Resources.Load<GameObject>("Prefab/Ui/DialogCurtain").AddComponent<Image>();
            var box = Resources.Load<GameObject>("Prefab/Ui/MsgBoxDialog");
            box.AddComponent<IfMsgBox>();
            Child(box, "CaptionText").AddComponent<TextLocalizer>();
            Child(box, "MsgText").AddComponent<TextLocalizer>();
            Child(box, "Question");
            Child(Child(box, "Confirm"), "OkButton").AddComponent<Button>();
            new GameObject("LoginScene").AddComponent<LoginScene>();
        }

        /// <summary>
        /// Nests routine so that done runs only after routine has finished.
        /// </summary>
        private static IEnumerator Run(IEnumerator routine, Action done)
        {
            yield return routine;
            done();
        }

        /// <summary>
        /// Unlike StartJobTest.Child, this always creates a new child, so two calls with the same
        /// name give two siblings.
        /// </summary>
        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
