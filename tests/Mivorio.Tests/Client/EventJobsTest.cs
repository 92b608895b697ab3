/*
 * Covers the town's events, mini games, the GM panel and leaving the game as a logged-in client
 * sees them. Most tests open a ClientSession and record the game events they care about. They then
 * send a request through G.User or GmUser with session.Send and check what UserContext and the
 * recorded events show afterwards. Run drives coroutine-based processors to their end on the
 * session's frame loop. BuildGuiWithMessageBox and ShownMessage let a test see a message box
 * without a loaded scene. Tests that watch scene loads attach a handler to Player.SceneLoading and
 * detach it in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Akka.Interfaced;
using Akka.Interfaced.SlimSocket;
using Akka.Interfaced.SlimSocket.Client;
using Akka.Interfaced.SlimSocket.Client.TcpChannel;
using Domain;
using Newtonsoft.Json;
using PelvarelLib.GameData;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Mivorio.Tests
{
    // The town's events, the mini games, the GM panel and leaving the game (J25-J36), each through
    // the request its screen sends and what MainContext applies.
    [Collection("Client")]
    public class EventJobsTest
    {
        /// <summary>
        /// Runs the routine as a coroutine on the session's owner and keeps running frames until it
        /// has finished. The test fails if RunUntil gives up first.
        /// </summary>
        private static void Run(ClientSession session, IEnumerator routine)
        {
            var done = false;
            session.Owner.StartCoroutine(Then(routine, () => done = true));
            Assert.True(Player.RunUntil(() => done, 1000, 0.01f));
        }

        /// <summary>
        /// Yielding the inner routine makes the coroutine wait for it to run to its end. Only then
        /// is done called.
        /// </summary>
        private static IEnumerator Then(IEnumerator routine, Action done)
        {
            yield return routine;
            done();
        }

        /// <summary>
        /// RectTransform is put first, so every object built here has one, as UI objects need.
        /// SetParent with false keeps the child's local values instead of its world position.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// The scene's GUI as far as UiManager and the message box look it up, with no scene loaded.
        /// The box, curtain and spinner prefabs are engine assets, so the blank ones get the parts
        /// their code finds on them.
        /// </summary>
        private static void BuildGuiWithMessageBox()
        {
            var canvas = new GameObject("GUICanvas", typeof(RectTransform), typeof(CanvasScaler));
            // Named as UiManager looks them up: a GUI root holding the canvas, and Hud, Dialog and
            // Block under the canvas.
            canvas.transform.SetParent(new GameObject("GUI").transform);
            foreach (var name in new[] { "Hud", "Dialog", "Block" })
                Child(canvas, name);
            // The loaded prefabs are blank, so each gets the component its code fetches from it.
            Resources.Load<GameObject>("Prefab/Ui/DialogCurtain").AddComponent<Image>();
            Resources.Load<GameObject>("Prefab/Ui/Common/WaitDialog").AddComponent<IfWaitDialog>();
            var box = Resources.Load<GameObject>("Prefab/Ui/MsgBoxDialog");
            box.AddComponent<RectTransform>();
            box.AddComponent<IfMsgBox>();
            // ShownMessage reads MsgText. The channel-close test presses Confirm/OkButton.
            Child(box, "CaptionText", typeof(TextLocalizer));
            Child(box, "MsgText", typeof(TextLocalizer));
            var question = Child(box, "Question");
            Child(question, "YesButton", typeof(Button));
            Child(question, "NoButton", typeof(Button));
            Child(Child(box, "Confirm"), "OkButton", typeof(Button));
            new GameObject("GameScene").AddComponent<GameSceneObject>();
        }

        private static string ShownMessage()
        {
            // Gives null unless the topmost modal is a message box. Otherwise it gives the box's
            // message text.
            var handle = G.UiManager.GetLastModalHandle();
            return handle != null && handle.Dialog is IfMsgBox ? handle.Dialog.transform.Find("MsgText").GetComponent<TextLocalizer>().TextUi.text : null;
        }

        [Fact]
        public void J25_ReactionCountsTheTalkAndTheQuizPaysTheAnswersReward()
        {
            using (var session = new ClientSession())
            {
                var achievements = session.Record<GeAchievementUpdated>();
                var gold = session.Record<GeGoldChanged>();
                const int villager = 140101001;
                // A quiz picked for no building group at the user's current chapter.
                var quiz = TalkData.Table.PickQuizTalkData(TownBuildingGroupType.None, G.UserContext.User.Chapter);

                // Fire-and-forget: the talk is sent without waiting for a reply. The later awaited
                // request still sees its effect.
                G.User.WithNoReply().ReactWithTownPeople();
                var answer = session.Send(G.User.GiveQuizReward(villager, quiz.Id, false));
                Assert.Null(answer.Exception);
                Assert.Equal(1, G.UserContext.PlayTown.TalkCount);
                Assert.Equal(1, G.UserContext.PlayTown.QuizCount);
                // The answer was false, so the reward comes from the incorrect list, at the index
                // the server returned.
                var reward = quiz.IncorrectRewardList[answer.Result.Item2].Reward;
                // A fresh user holds no gold, so the gold now equals the reward alone.
                Assert.Equal(reward.Gold, G.UserContext.User.Gold);
                Assert.Equal(UserContextChangeReason.QuizReward, gold.Single().Reason);
                Assert.Equal(quiz.Id, gold.Single().DataId);
                // The tap counts toward the villagers' achievement; not signed in to a platform,
                // it is only raised in the game.
                var neighbour = AchievementData.Table.Values.Single(a => a.Type == AchievementType.PeopleTapping);
                // One tap as a whole-number percentage of the goal. For example, a goal of 10
                // gives 100 / 10 = 10.
                Assert.Equal(100 / neighbour.GoalValue, achievements.Single(e => e.DataId == neighbour.Id).Progress);
            }
        }

        [Fact]
        public void J26_TotemPowersItsBuffUntilItsDuration()
        {
            using (var session = new ClientSession())
            {
                var buffs = session.Record<GeBuffChanged>();
                var totem = TownTotemData.Table.Values.First();

                // The totem tutorial sends the request without the ad the dialog otherwise shows.
                var work = session.Send(G.User.AddTotemTimeBuff(totem.Id));
                Assert.Null(work.Exception);
                // The buff is stored under the totem's id. Its data is the totem's buff data.
                var buff = G.UserContext.Buffs[totem.Id];
                Assert.Equal(totem.BuffDataId, buff.DataId);
                Assert.Single(buffs);
                var remain = buff.GetRemainTime(G.MainContext.C2S(DateTime.UtcNow));
                // The remaining time is within a minute below the full duration, or 1 second above
                // it.
                Assert.InRange(remain.TotalSeconds, buff.Data.Duration - 60, buff.Data.Duration + 1);
            }
        }

        [Fact]
        public void J27_CarnivalStartsStopsWithTheGoalsRewardAndItsAdBonusNeedsAnAd()
        {
            using (var session = new ClientSession())
            {
                // The GUI is needed for the message box at the end of the test.
                BuildGuiWithMessageBox();
                var started = session.Record<GeCarnivalStarted>();
                var stopped = session.Record<GeCarnivalStopped>();
                var gems = session.Record<GeGemChanged>();
                // A new Carnival is put on MainContext so both the test and the client work on the
                // same object.
                var carnival = G.MainContext.Carnival = new Carnival();

                Run(session, carnival.ProcessStartCarnival());
                Assert.Equal(CarnivalState.Play, carnival.State);
                Assert.True(G.MainContext.IsCarnivalPlay);
                Assert.Equal(carnival.Data.Id, G.UserContext.User.CarnivalDataId);
                Assert.Single(started);

                // The screen's taps, between the first and the second goal.
                carnival.TappingCount = carnival.Data.RewardList[0].TappingCount + 1;
                Run(session, carnival.ProcessStopCarnival());
                Assert.Equal(CarnivalState.End, carnival.State);
                // The tap count passed only the first goal, so the goal index is 0 and the gems
                // paid are the first goal's reward.
                Assert.Equal(0, carnival.GoalIndex);
                Assert.Equal(0, G.UserContext.User.CarnivalDataId);
                Assert.Single(stopped);
                Assert.Equal(carnival.Data.RewardList[0].Reward.Gem, gems.Single().Delta);
                Assert.Equal(UserContextChangeReason.StopCarnival, gems.Single().Reason);

                // The ad networks have nothing to show, so the doubled reward is never asked for.
                var bonus = false;
                G.PelvarelEsManager.DoShowRewardedAd("carnival", () => bonus = true);
                // Waits frames until a message box is shown. Its text is the no-ad message, and
                // the bonus callback was never run.
                Assert.True(Player.RunUntil(() => ShownMessage() != null, 1000, 0.01f));
                Assert.False(bonus);
                Assert.Equal(StringBagHelper.Translate("#sb(NoAvailableAd)"), ShownMessage());
            }
        }

        [Fact]
        public void J28_DoubleChancePaysTheSalePriceAgainAfterALogout()
        {
            using (var session = new ClientSession())
            {
                // The dialog's sum: every building's sale price now.
                Func<BigInteger> sum = () => G.UserContext.PlayBuildings.Keys.Aggregate(BigInteger.Zero, (s, site) => s + G.UserContext.GetPlayBuildingSalePrice(site, G.MainContext.C2S(DateTime.UtcNow)));
                // The buildings work a cycle; the app quits, then starts again.
                Assert.True(Player.RunUntil(() => sum() > 0, 1000, 0.01f));
                G.User.WithNoReply().LogOut();
                Assert.Null(session.Login().Exception);
                // Recorded only after the new login, so only the double-chance gold change is
                // counted.
                var gold = session.Record<GeGoldChanged>();
                var oldGold = G.UserContext.User.Gold;

                var bonus = sum();
                var chance = session.Send(G.User.DoubleChance(bonus));
                Assert.Null(chance.Exception);
                Assert.Equal(oldGold + bonus, G.UserContext.User.Gold);
                Assert.Equal(UserContextChangeReason.DoubleChance, gold.Single().Reason);

                // A thousand times the sum is refused as an invalid request, so the server checks
                // the amount it is asked to pay.
                var more = session.Send(G.User.DoubleChance(bonus * 1000));
                Assert.Equal(ResultCode.InvalidRequest, Assert.IsType<ResultException>(more.Exception).ResultCode);
            }
        }

        [Fact]
        public void J29_MiniGameStartsOnItsSceneContinuesForGemsAndStopsWithItsItemsAndBonus()
        {
            var scenes = new List<string>();
            Action<string> loading = scenes.Add;
            Player.SceneLoading += loading;
            try
            {
                using (var session = new ClientSession())
                {
                    var data = MiniGameData.Table.TryGet(1);
                    // The GM call gives enough gems for one continue. The gem count is read after
                    // it.
                    session.Send(G.MainContext.GmUser.IncGemByGm(GameConst.Data.MiniGameContinueGemCost));
                    var gem = G.UserContext.User.Gem;

                    Run(session, MiniGameProcessor.ProcessStartMiniGame(data.Id, false));
                    // The scene load comes a few frames after the start routine ends. The test
                    // allows up to 10 frames for it.
                    Assert.True(Player.RunUntil(() => scenes.Count > 0, 10, 0.01f));
                    Assert.Equal(new[] { "MiniGame01" }, scenes);
                    var game = G.MainContext.CurrentMiniGameContext;
                    Assert.Equal(data.Id, game.DataId);
                    var again = session.Send(G.User.StartMiniGame(data.Id, false));
                    // A second start while a game is running is refused with MiniGameNotYet.
                    Assert.Equal(ResultCode.MiniGameNotYet, Assert.IsType<ResultException>(again.Exception).ResultCode);

                    // Items caught in play, a continue paid with gems, then the end.
                    G.User.WithNoReply().IncMiniGameReward(game.GameId, 2, 1, 0);
                    Assert.Null(session.Send(G.User.ContinueMiniGame(game.GameId, true)).Exception);
                    Assert.Equal(gem - GameConst.Data.MiniGameContinueGemCost, G.UserContext.User.Gem);
                    // Scoring exactly the first bonus threshold earns that bonus.
                    var score = data.BonusList[0].Score;
                    var stop = session.Send(G.User.StopMiniGame(game.GameId, score));
                    Assert.Null(stop.Exception);
                    var result = stop.Result.Item2;
                    Assert.True(result.IsHighScore);
                    Assert.Equal(new[] { 2, 1, data.BonusList[0].Gem }, new[] { result.Gem, result.BasicTicket, result.BonusGem });
                    // Worked through: the starting gems, minus the continue cost, plus the 2
                    // caught gems, plus the first bonus's gems.
                    Assert.Equal(gem - GameConst.Data.MiniGameContinueGemCost + 2 + data.BonusList[0].Gem, G.UserContext.User.Gem);
                    Assert.Equal(1, G.UserContext.User.BasicTicket);
                    Assert.Equal(score, G.UserContext.MiniGameScores[data.Id].Score);
                }
            }
            finally
            {
                Player.SceneLoading -= loading;
            }
        }

        [Fact]
        public void J29_TheRankingListsTheUsersByTheirBestScoreAndItsVersionAnswersNothingNew()
        {
            using (var session = new ClientSession())
            {
                var data = MiniGameData.Table.TryGet(1);
                // Plays one game as the current user under the given name and returns that user's
                // uid.
                Func<string, int, int> play = (name, score) =>
                {
                    session.Send(G.User.SetNickname(name));
                    var start = session.Send(G.User.StartMiniGame(data.Id, false));
                    Assert.Null(session.Send(G.User.StopMiniGame(start.Result.Item2, score)).Exception);
                    return G.Uid;
                };
                var first = play("Mayor", 300);
                // A new device id makes the next login a second, separate user.
                G.DevIid = Guid.NewGuid().ToString("N");
                Assert.Null(session.Login().Exception);
                var second = play("Baker", 500);

                // Nothing cached: the dialog asks with version 0.
                var answer = session.Send(G.User.GetMiniGameRankData(data.Id, 0));
                var ranking = new MiniGameRankData();
                ranking.Decode(answer.Result.Item2, new DomainProtobufSerializer());
                Assert.Equal(data.Id, ranking.DataId);
                // Ranked by best score, highest first, with ranks counted from 1.
                Assert.Equal(new[] { Tuple.Create(second, 500L, 1, "Baker"), Tuple.Create(first, 300L, 2, "Mayor") },
                             ranking.RankerList.Select(r => Tuple.Create(r.Uid, r.Score, r.Rank, r.UserName)));
                var again = session.Send(G.User.GetMiniGameRankData(data.Id, ranking.Version));
                // Asking with the version just received returns no data.
                Assert.Empty(again.Result.Item2);
            }
        }

        [Fact]
        public void J30_APromotionStartedOnTheServerReachesTheClientAndALaterLoginUntilItStops()
        {
            using (var session = new ClientSession())
            {
                var param = new FePromotion.ParamData { Title = "Spring fair", Message = "Gems for every visitor", Icon = "IC_Gem", ExternalLink = "https://mivorio.example/fair", EndTime = DateTime.UtcNow.AddDays(7) };
                // The start time is an hour ago, so the promotion is already running. Its Param is
                // the JSON of the shown data.
                var promotion = new TrackableFunEvent { Id = 7, Type = "Promotion", StartTime = DateTime.UtcNow.AddHours(-1), EndTime = param.EndTime, Param = JsonConvert.SerializeObject(param, GameDataJsonSerializerSettings.Value) };
                Func<FePromotion.ParamData> shown = () => G.MainContext.GetFunEventAffectors(typeof(FePromotion)).Select(a => ((FePromotion.Affector)a).GetParamData()).SingleOrDefault();

                // The server pushes the change to the client, which the test sees after some
                // frames rather than at once.
                session.Server.ChangeFunEvent(promotion.Id, promotion);
                Assert.True(Player.RunUntil(() => shown() != null, 1000, 0.01f));
                Assert.Equal(new[] { param.Title, param.Message, param.Icon, param.ExternalLink }, new[] { shown().Title, shown().Message, shown().Icon, shown().ExternalLink });
                Assert.Equal(param.EndTime, shown().EndTime);

                // Another device logs in: it gets the running promotion at its login.
                G.DevIid = Guid.NewGuid().ToString("N");
                Assert.Null(session.Login().Exception);
                Assert.Equal(param.Title, shown().Title);

                // Giving null stops the event, and the client drops its affector.
                session.Server.ChangeFunEvent(promotion.Id, null);
                Assert.True(Player.RunUntil(() => shown() == null, 1000, 0.01f));
            }
        }

        [Fact]
        public void J30_GiftsPutInOnTheServerReachThePostBoxAndAreTakenOneThenAll()
        {
            using (var session = new ClientSession())
            {
                var gifts = session.Record<GeGiftChanged>();
                var gems = session.Record<GeGemChanged>();
                var gold = session.Record<GeGoldChanged>();
                var gem = G.UserContext.User.Gem;
                var oldGold = G.UserContext.User.Gold;
                // The gifts are added on the server side and reach the client as a pushed change.
                session.Server.ChangeUserContext(G.Uid, UserContextChangeReason.GiftFromGiftMail, c =>
                {
                    c.Gifts.Add(1, new UcGift { Value = 30, Type = (byte)GiftType.Gem, RegDate = DateTime.UtcNow });
                    c.Gifts.Add(2, new UcGift { Value = 500, Type = (byte)GiftType.Gold, RegDate = DateTime.UtcNow });
                });
                Assert.True(Player.RunUntil(() => G.UserContext.Gifts.Count == 2, 1000, 0.01f));
                // Both gifts arrive in one change event.
                Assert.Single(gifts);

                Assert.Null(session.Send(G.User.RewardGift(1)).Exception);
                Assert.Equal(new long[] { 2 }, G.UserContext.Gifts.Keys);
                Assert.Equal(gem + 30, G.UserContext.User.Gem);
                Assert.Equal(UserContextChangeReason.RewardGift, gems.Single().Reason);
                // Each take raises one more gift change event.
                Assert.Equal(2, gifts.Count);
                // A gift already taken is not held any more.
                var again = session.Send(G.User.RewardGift(1));
                Assert.Equal(ResultCode.InvalidRequest, Assert.IsType<ResultException>(again.Exception).ResultCode);

                Assert.Null(session.Send(G.User.RewardGiftAll()).Exception);
                Assert.Empty(G.UserContext.Gifts);
                Assert.Equal(oldGold + 500, G.UserContext.User.Gold);
                Assert.Equal(UserContextChangeReason.RewardGiftAll, gold.Single().Reason);
                Assert.Equal(3, gifts.Count);
            }
        }

        [Fact]
        public void J31_SettingsSavedByTheConfigDialogOutliveTheLaunchAndWinOverTheDevicesLanguage()
        {
            // G holds these values process-wide, so the test restores them in finally.
            var language = G.Language;
            var showInformation = G.IsShowInformation;
            // No login is needed; only local settings are involved.
            using (new ClientSession(login: false))
            {
                try
                {
                    // The dialog's choices, saved when it closes.
                    G.Language = Language.Spanish;
                    G.SoundManager.IsBgmSoundDisabled = true;
                    G.IsShowInformation = false;
                    G.SaveConfig();

                    // The next launch: the device's country picks a language only where none is stored.
                    G.Language = Language.English;
                    G.SoundManager.IsBgmSoundDisabled = false;
                    G.IsShowInformation = true;
                    // Runs before LoadConfig as at a real launch. The stored Spanish still wins
                    // over whatever the device picked.
                    G.TrySetDefaultLanguage();
                    G.LoadConfig();
                    Assert.Equal(Language.Spanish, G.Language);
                    Assert.True(G.SoundManager.IsBgmSoundDisabled);
                    Assert.False(G.IsShowInformation);
                }
                finally
                {
                    G.Language = language;
                    G.IsShowInformation = showInformation;
                }
            }
        }

        [Fact]
        public void J33_SignedInTheChapterReachesItsLeaderboardAndAFinishedAchievementThePlatform()
        {
            using (var session = new ClientSession())
            {
                Player.SocialUserId = "player-1";
                Run(session, SocialBindingProcessor.ProcessSocialBinding(SocialBindType.GooglePlayGame));
                var board = LeaderBoardData.Table.GetSocialId(LeaderBoardType.Chapter);
                var traveler = AchievementData.Table.GetAchievementDataList(AchievementType.Chapter).Single();
                // Binding reports the chapter score at once, starting from 0.
                Assert.Equal(0, Social.Scores[board]);

                // Half way there: Android takes only a finished achievement.
                session.Send(G.MainContext.GmUser.RelocateTownByGm(1));
                // One relocation of two gets half the chapter achievement, but only the
                // leaderboard hears of it.
                Assert.Equal(50, G.UserContext.Achievements[traveler.Id].GetProgress(traveler));
                Assert.Equal(1, Social.Scores[board]);
                Assert.Empty(Social.Progress);
                session.Send(G.MainContext.GmUser.RelocateTownByGm(1));
                Assert.Equal(2, Social.Scores[board]);
                // At 100 percent the achievement reaches the platform.
                Assert.Equal(100, Social.Progress[traveler.SocialId]);
            }
        }

        [Fact]
        public void J34_GmCommandsChangeTheCountersAndFinishTheTutorial()
        {
            // Distributor is the GM level that lets these commands pass.
            using (var session = new ClientSession(GmLevel.Distributor))
            {
                var gems = session.Record<GeGemChanged>();
                var steps = session.Record<GeTutorialStepChanged>();
                var gem = G.UserContext.User.Gem;

                session.Send(G.MainContext.GmUser.IncGemByGm(100));
                session.Send(G.MainContext.GmUser.DecGemByGm(30));
                // Taking more than the user holds does nothing.
                Assert.Null(session.Send(G.MainContext.GmUser.DecGemByGm(gem + 1000)).Exception);
                Assert.Equal(gem + 70, G.UserContext.User.Gem);
                Assert.Equal(new long[] { 100, -30 }, gems.Select(e => e.Delta));

                Assert.True(G.UserContext.IsTutorial());
                Assert.Null(session.Send(G.MainContext.GmUser.FinishTutorialByGm()).Exception);
                Assert.False(G.UserContext.IsTutorial());
                // Finishing the tutorial raises exactly one step-change event, with the step
                // Finished.
                Assert.Equal(TutorialStep.Finished, steps.Single().Step);
            }
        }

        [Fact]
        public void J35_AGameMasterSignedInReportsTheAchievementsItLoads8sIntoGameScene()
        {
            using (var session = new ClientSession())
            {
                // The server raises the user's GM level and pushes it. The client sees it after a
                // few frames.
                session.Server.ChangeUserContext(G.Uid, UserContextChangeReason.None, c => c.User.GmLevel = GmLevel.GameMaster);
                Assert.True(Player.RunUntil(() => G.UserContext.User.GmLevel == GmLevel.GameMaster, 100, 0.01f));
                Player.SocialUserId = "player-1";
                Run(session, SocialBindingProcessor.ProcessSocialBinding(SocialBindType.GooglePlayGame));

                SceneManager.LoadScene("GameScene");
                // Speeds up game time so the 8 seconds pass in far fewer frames.
                Time.timeScale = 100;
                Assert.True(Player.RunUntil(() => session.Server.ClientLogs.Count > 0, 1000, 0.01f));
                Assert.Equal(G.Uid, session.Server.ClientLogs[0].Item1);
                // The first client log reaching the server is the achievements load, from this
                // user.
                Assert.StartsWith("TryLoadAchievements count=0 success=True", session.Server.ClientLogs[0].Item2);
            }
        }

        /// <summary>
        /// A logged-in client with the scene's GUI whose channel close shows why: the reason is
        /// shown until the player closes it, then the client goes back to LogoScene and clears its
        /// context.
        /// </summary>
        private static void AssertClosedChannelTellsWhyAndGoesBackToLogoScene(ResultCode reason, Action<ClientSession> close)
        {
            var scenes = new List<string>();
            Action<string> loading = scenes.Add;
            Player.SceneLoading += loading;
            try
            {
                using (var session = new ClientSession())
                {
                    BuildGuiWithMessageBox();
                    close(session);
                    // Waits up to 200 frames for the message box to appear.
                    for (var i = 0; i < 200 && ShownMessage() == null; i++)
                        Player.Frame(0.01f);
                    Assert.Equal(reason.ToMessage(), ShownMessage());
                    // The client stays in the current scene until the player closes the box.
                    Assert.Empty(scenes);
                    // Presses OK the way a tap would, by invoking the button's click listeners.
                    G.UiManager.GetLastModalHandle().Dialog.transform.Find("Confirm/OkButton").GetComponent<Button>().onClick.Invoke();
                    for (var i = 0; i < 20 && scenes.Count == 0; i++)
                        Player.Frame(0.01f);
                    Assert.Equal(new[] { "LogoScene" }, scenes);
                    // The user context is cleared once LogoScene is loaded.
                    Assert.Null(G.UserContext);
                }
            }
            finally
            {
                Player.SceneLoading -= loading;
            }
        }

        [Fact]
        public void J36_QuitLogsOutAndAClosedChannelTellsWhyAndGoesBackToLogoScene()
        {
            AssertClosedChannelTellsWhyAndGoesBackToLogoScene(ResultCode.UseLimitation, session =>
            {
                // Quitting the app: RunUntil stops after Application.Quit, so frames run by hand.
                Application.Quit();
                for (var i = 0; i < 200 && G.UserContext.User.LastLogoutTime == DateTime.MinValue; i++)
                    Player.Frame(0.01f);
                Assert.NotEqual(DateTime.MinValue, G.UserContext.User.LastLogoutTime);

                // The server closes the channel.
                session.Server.Dispose();
            });
        }

        [Fact]
        public void J36_ASecondLoginOfTheDeviceKicksTheFirstWithItsReasonBackToLogoScene()
        {
            AssertClosedChannelTellsWhyAndGoesBackToLogoScene(ResultCode.UseOtherSide, session =>
            {
                // The same device logs in again over a channel of its own, as LoginProcessor does;
                // the server closes the channel at its end.
                var communicator = UnityCommunicatorFactory.Create();
                // Set up as LoginProcessor sets up its own channel: the same serializer and a
                // gateway on the session's endpoint.
                communicator.ChannelFactory.PacketSerializer = PacketSerializer.CreatePacketSerializer<DomainProtobufSerializer>();
                var channelType = new TcpClientChannelType { AddressTag = "UserLoginGateway", ConnectEndPoint = session.EndPoint };
                communicator.ChannelFactory.RegisterChannelType(channelType);
                var channel = communicator.CreateByName(channelType.Name);
                Assert.Null(session.Send(channel.ConnectAsync()).Exception);
                // The same device id logs in again and gets the same uid as the first client.
                var login = session.Send(channel.CreateRef<UserLoginRef>().Login(G.Iid));
                Assert.Equal(G.Uid, login.Result.Item1);
                // The observer gets a throwaway MainContext, so this second login's events do not
                // reach the client under test.
                var observer = communicator.ObserverRegistry.Create<IUserEventObserver>(new MainContext());
                // Loading completes the second login. The server then kicks the first client with
                // UseOtherSide.
                Assert.Null(session.Send(((UserInitiatorRef)login.Result.Item2).Load(observer)).Exception);
            });
        }
    }
}
