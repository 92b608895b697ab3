// Stand-in for the game server: the login gateway and the user actor, each request handed to the TrackableUserContext rule that holds it; a login kicks the user's earlier session and gets the running fun events, and rankings come from the server's users.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Akka.Interfaced;
using Akka.Interfaced.SlimSocket;
using Domain;

namespace Mivorio.Server
{
    internal class UserLoginActor : IUserLogin
    {
        private readonly GameServer _server;

        public UserLoginActor(GameServer server)
        {
            _server = server;
        }

        // Answers the iid's uid and a ref to a new user actor for it on this server.
        public Task<Tuple<int, IUserInitiator>> Login(string iid)
        {
            var user = _server.GetUser(iid);
            var actorId = _server.Bind(new UserActor(_server, user));
            return new Done<Tuple<int, IUserInitiator>>(Tuple.Create(user.Uid, (IUserInitiator)new UserInitiatorRef(new BoundActorTarget(actorId))));
        }
    }

    internal class UserActor : IUserInitiator, IUser, IGmUser, ISocialBinding
    {
        private static readonly Task<int> Ok = new Done<int>((int)ResultCode.Ok);

        private readonly GameServer _server;
        private readonly User _user;
        private readonly Dictionary<int, MiniGamePlay> _miniGames = new Dictionary<int, MiniGamePlay>();
        private int _lastGameId;

        private class MiniGamePlay
        {
            public int DataId;
            public int Gem;
            public int BasicTicket;
            public int SpecialTicket;
        }

        public UserActor(GameServer server, User user)
        {
            _server = server;
            _user = user;
        }

        private TrackableUserContext Context
        {
            get { return _user.Context; }
        }

        private static Task<T> Result<T>(T value)
        {
            return new Done<T>(value);
        }

        // Runs the rule; a ResultException it throws is the answer instead.
        private static Task<int> Apply(Action rule)
        {
            rule();
            return Ok;
        }

        #region IUserInitiator

        public Task<Tuple<TrackableUserServerConfig, TrackableUserContext>> Create(IUserEventObserver observer)
        {
            if (_user.Context != null)
                throw new ResultException(ResultCode.InvalidRequest);

            var context = new TrackableUserContext { Tracker = new TrackableUserContextTracker() };
            context.SetTownSiteDataIdProvider(_server.TownSiteDataIdProvider);
            context.Initialize();
            context.ContextChanged += (version, tracker, reason, tag) =>
            {
                if (_user.Observer != null)
                    _user.Observer.UserContextChange(version, tracker, reason, tag);
            };
            _user.Context = context;
            return Load(observer);
        }

        // The login time is set before the observer is attached: it travels in the answer. An
        // earlier session of the user still connected is kicked; the running fun events follow.
        public Task<Tuple<TrackableUserServerConfig, TrackableUserContext>> Load(IUserEventObserver observer)
        {
            if (_user.Context == null)
                throw new ResultException(ResultCode.UserNotExist);

            _server.KickEarlierSession(_user);
            _user.Observer = null;
            Context.SetLoginTime();
            _user.Observer = observer;
            var funEvents = _server.FunEvents;
            if (funEvents.Count > 0)
                observer.FunEventChange(funEvents, null, null);
            return Result(Tuple.Create(_user.Config, Context));
        }

        #endregion

        #region IUser

        public Task<int> LogOut() => Apply(() => Context.SetLogoutTime());

        public Task<Tuple<int, long, long>> SyncTime(long clientTicks) => Result(Tuple.Create((int)ResultCode.Ok, clientTicks, DateTime.UtcNow.Ticks));

        public Task<Tuple<int, GmLevel>> GetDefaultPermission() => Result(Tuple.Create((int)ResultCode.Ok, _server.Settings.DefaultGmLevel));

        public Task<int> AgreeTerms(int version) => Apply(() => Context.AgreeTerms());

        public Task<int> SetNickname(string userName) => Apply(() => Context.SetNickname(userName));

        public Task<Tuple<int, int>> GiveQuizReward(int peopleDataId, int talkDataId, bool isCorrect) => Result(Tuple.Create((int)ResultCode.Ok, Context.GiveQuizReward(peopleDataId, talkDataId, isCorrect)));

        public Task<int> ReactWithTownPeople() => Apply(() => Context.ReactWithTownPeople());

        public Task<int> AssignAdviser(int number, int peopleDataId) => Apply(() => Context.AssignAdviser(number, peopleDataId));

        public Task<int> RetireAdviser(int number) => Apply(() => Context.RetireAdviser(number));

        public Task<Tuple<int, int, bool, bool>> BuyAdviserGacha()
        {
            var result = Context.BuyAdviserGacha();
            return Result(Tuple.Create((int)ResultCode.Ok, result.Item1, result.Item2, result.Item3));
        }

        public Task<int> CheckTimeBuff() => Apply(() => Context.CheckTimeBuff());

        public Task<int> AddTotemTimeBuff(int totemDataId) => Apply(() => Context.AddTotemTimeBuff(totemDataId));

        public Task<Tuple<int, List<BlueprintGachaResult>>> BuyBlueprintGacha(BlueprintGachaType type) => Result(Tuple.Create((int)ResultCode.Ok, Context.BuyBlueprintGacha(type)));

        public Task<int> RelocateTown(DateTime localTime, string albumMessage) => Apply(() => Context.RelocateTown(localTime, albumMessage));

        public Task<int> AssignTimeQuest() => Apply(() => Context.AssignTimeQuest());

        public Task<int> AcceptTimeQuest() => Apply(() => Context.AcceptTimeQuest());

        public Task<int> RewardTimeQuest() => Apply(() => Context.RewardTimeQuest());

        public Task<int> CompleteTimeQuest(int index) => Apply(() => Context.CompleteTimeQuest(index));

        public Task<int> IncreaseTimeQuest() => Apply(() => Context.IncreaseTimeQuest());

        public Task<int> AssignTownQuest() => Apply(() => Context.AssignTownQuest());

        public Task<int> AcceptTownQuest() => Apply(() => Context.AcceptTownQuest());

        public Task<int> RewardTownQuest() => Apply(() => Context.RewardTownQuest());

        public Task<int> BuyTown(int townDataId) => Apply(() => Context.BuyTown(townDataId));

        public Task<int> SetTownRoute(int index, int townDataId) => Apply(() => Context.SetTownRoute(index, townDataId));

        public Task<int> SwapTownRoute(int index0, int index1) => Apply(() => Context.SwapTownRoute(index0, index1));

        public Task<int> StartCarnival(int carnivalDataId) => Apply(() => Context.StartCarnival(carnivalDataId));

        public Task<int> StopCarnival(int goalIndex, int tappingCount) => Apply(() => Context.StopCarnival(goalIndex, tappingCount));

        public Task<int> BonusRewardCarnival(int goalIndex, int tappingCount) => Apply(() => Context.BonusRewardCarnival(goalIndex, tappingCount));

        public Task<int> UnlockSite(int siteIndex, int dataId) => Apply(() => Context.UnlockSite(siteIndex, dataId));

        public Task<int> CheckMaxProceeds(int siteIndex) => Apply(() => Context.CheckMaxProceeds(siteIndex));

        public Task<int> AddPlayBuilding(int siteIndex, int dataId) => Apply(() => Context.AddPlayBuilding(siteIndex, dataId));

        public Task<int> RemovePlayBuilding(int siteIndex) => Apply(() => Context.RemovePlayBuilding(siteIndex));

        public Task<int> UpgradePlayBuilding(int siteIndex, BuildingUpgradeUnitType unitType) => Apply(() => Context.UpgradePlayBuilding(siteIndex, unitType));

        public Task<Tuple<int, BigInteger>> HarvestPlayBuilding(int siteIndex) => Result(Tuple.Create((int)ResultCode.Ok, Context.HarvestPlayBuilding(siteIndex, DateTime.UtcNow)));

        public Task<int> UpdateTimeQuest() => Apply(() => Context.UpdateTimeQuest());

        public Task<Tuple<int, bool>> IsBillingAvailable(int shopProductId) => Result(Tuple.Create((int)ResultCode.Ok, Context.IsPurchaseAvailable(ShopProduct(shopProductId)) == ResultCode.Ok));

        public Task<Tuple<int, List<BlueprintGachaResult>>> BuyShopProduct(int id)
        {
            var blueprintGachaResultList = new List<BlueprintGachaResult>();
            Context.BuyShopProduct(ShopProduct(id), blueprintGachaResultList);
            return Result(Tuple.Create((int)ResultCode.Ok, blueprintGachaResultList));
        }

        // The stand-in validates no store receipt, so no purchase passes.
        public Task<int> BuyIapPurchase(IapStore store, string receipt, string currency, decimal price, string fakeProductId) => throw new ResultException(ResultCode.IapInvalidReceipt);

        public Task<int> UpdateShopAdviser() => Apply(() => Context.UpdateShopAdviser());

        public Task<int> RefreshShopAdviser() => Apply(() => Context.RefreshShopAdviser());

        public Task<int> UpdateShopBlueprint() => Apply(() => Context.UpdateShopBlueprint());

        public Task<int> RefreshShopBlueprint() => Apply(() => Context.RefreshShopBlueprint());

        public Task<int> GiveFreeAdsReward() => Apply(() => Context.GiveFreeAdsReward());

        public Task<int> RequestPhoto(bool isShoot) => Apply(() => Context.RequestPhoto(isShoot));

        public Task<int> DoubleChance(BigInteger bonusProceeds) => Apply(() => Context.DoubleChance(bonusProceeds));

        public Task<int> AddTownFlag(TownFlag flag) => Apply(() => Context.AddTownFlag(flag));

        // The server numbers the play and keeps the items collected in it until it stops.
        public Task<Tuple<int, int>> StartMiniGame(int dataId, bool isUseGem)
        {
            Context.StartMiniGame(dataId, isUseGem);
            _miniGames[++_lastGameId] = new MiniGamePlay { DataId = dataId };
            return Result(Tuple.Create((int)ResultCode.Ok, _lastGameId));
        }

        public Task<int> IncMiniGameReward(int gameId, int gem, int basicTicket, int specialTicket)
        {
            var play = MiniGame(gameId);
            play.Gem += gem;
            play.BasicTicket += basicTicket;
            play.SpecialTicket += specialTicket;
            return Ok;
        }

        public Task<int> ContinueMiniGame(int gameId, bool isUseGem) => Apply(() => Context.ContinueMiniGame(MiniGame(gameId).DataId, isUseGem));

        public Task<Tuple<int, MiniGameResult>> StopMiniGame(int gameId, int score)
        {
            var play = MiniGame(gameId);
            var result = Context.StopMiniGame(MiniGameData.Table.TryGet(play.DataId), gameId, score, play.Gem, play.BasicTicket, play.SpecialTicket);
            _miniGames.Remove(gameId);
            return Result(Tuple.Create((int)ResultCode.Ok, result));
        }

        // The server's ranking of the game, or an empty array when the client's cached version is current.
        public Task<Tuple<int, byte[]>> GetMiniGameRankData(int dataId, int cachedVersion)
        {
            var ranking = _server.MiniGameRanking(dataId);
            if (ranking.Version == cachedVersion)
                return Result(Tuple.Create((int)ResultCode.Ok, new byte[0]));
            var stream = new MemoryStream();
            new DomainProtobufSerializer().Serialize(stream, ranking);
            return Result(Tuple.Create((int)ResultCode.Ok, stream.ToArray()));
        }

        public Task<int> ClearMiniGameStartTime() => Apply(() => Context.ClearMiniGameStartTime());

        public Task<int> NextStepTutorial() => Apply(() => Context.NextStepTutorial());

        public Task<int> SkipTutorial() => Apply(() => Context.SkipTutorial());

        // The Domain has no gift rule and the stand-in gives no gift by itself (a test's own call
        // puts one in with GameServer.ChangeUserContext). A reward takes the unexpired gift out and
        // adds its value to the currency its type names, as one tracked change.
        public Task<int> RewardGift(long giftId)
        {
            UcGift gift;
            if (Context.Gifts.TryGetValue(giftId, out gift) == false || gift.IsExpired())
                throw new ResultException(ResultCode.InvalidRequest);
            GameServer.Track(Context, UserContextChangeReason.RewardGift, c => TakeGift(c, giftId));
            return Ok;
        }

        public Task<int> RewardGiftAll()
        {
            var giftIds = Context.Gifts.Where(g => g.Value.IsExpired() == false).Select(g => g.Key).ToList();
            GameServer.Track(Context, UserContextChangeReason.RewardGiftAll, c => giftIds.ForEach(id => TakeGift(c, id)));
            return Ok;
        }

        private static void TakeGift(TrackableUserContext context, long giftId)
        {
            var gift = context.Gifts[giftId];
            context.Gifts.Remove(giftId);
            switch ((GiftType)gift.Type)
            {
                case GiftType.Gold: context.User.Gold += gift.Value; break;
                case GiftType.Gem: context.User.Gem += gift.Value; break;
                case GiftType.Point: context.User.Point += gift.Value; break;
                case GiftType.BasicTicket: context.User.BasicTicket += gift.Value; break;
                case GiftType.SpecialTicket: context.User.SpecialTicket += gift.Value; break;
            }
        }

        public Task<int> UpdateShopQuest() => Apply(() => Context.UpdateShopQuest());

        public Task ReportClientLog(string log)
        {
            Console.WriteLine("GameServer: client log of " + _user.Uid + ": " + log);
            _server.ClientLogs.Add(Tuple.Create(_user.Uid, log));
            return new Done();
        }

        private static ShopProductData ShopProduct(int id)
        {
            var data = ShopProductData.Table.TryGet(id);
            if (data == null)
                throw new ResultException(ResultCode.InvalidRequest);
            return data;
        }

        private MiniGamePlay MiniGame(int gameId)
        {
            MiniGamePlay play;
            if (_miniGames.TryGetValue(gameId, out play) == false)
                throw new ResultException(ResultCode.InvalidRequest);
            return play;
        }

        #endregion

        #region IGmUser

        public Task IncGoldByGm(BigInteger value) => Apply(() => Context.IncGoldByGm(value));

        public Task DecGoldByGm(BigInteger value) => Apply(() => Context.DecGoldByGm(value));

        public Task IncGemByGm(long value) => Apply(() => Context.IncGemByGm(value));

        public Task DecGemByGm(long value) => Apply(() => Context.DecGemByGm(value));

        public Task IncPointByGm(long value) => Apply(() => Context.IncPointByGm(value));

        public Task DecPointByGm(long value) => Apply(() => Context.DecPointByGm(value));

        public Task IncBasicTicketByGm(long value) => Apply(() => Context.IncBasicTicketByGm(value));

        public Task DecBasicTicketByGm(long value) => Apply(() => Context.DecBasicTicketByGm(value));

        public Task IncSpecialTicketByGm(long value) => Apply(() => Context.IncSpecialTicketByGm(value));

        public Task DecSpecialTicketByGm(long value) => Apply(() => Context.DecSpecialTicketByGm(value));

        public Task IncTotalProceedsByGm(BigInteger value) => Apply(() => Context.IncTotalProceedsByGm(value));

        public Task DecTotalProceedsByGm(BigInteger value) => Apply(() => Context.DecTotalProceedsByGm(value));

        public Task AddPlayBuildingTimeAllByGm(int minutes) => Apply(() => Context.AddPlayBuildingTimeAllByGm(minutes));

        public Task CompleteTownQuestMissionByGm(int missionIndex) => Apply(() => Context.CompleteTownQuestMissionByGm(missionIndex));

        public Task SetTimeQuestRemainTimeByGm(int seconds) => Apply(() => Context.SetTimeQuestRemainTimeByGm(seconds));

        public Task DetachTotemBuffByGm() => Apply(() => Context.DetachTotemBuffByGm());

        public Task FinishTutorialByGm() => Apply(() => Context.FinishTutorialByGm());

        public Task RelocateTownByGm(int count) => Apply(() => Context.RelocateTownByGm(count));

        #endregion

        #region ISocialBinding

        // The Domain's rule is the binding fields of the server config: SocialGg, SocialGc, SocialFb.
        // Answers the uid and name of the user bound to the social id, or 0 and null.
        public Task<Tuple<int, string>> CheckSocialBinding(SocialBindType type, string socialId)
        {
            var user = _server.Users.FirstOrDefault(u => SocialId(u.Config, type) == socialId);
            return Result(user != null ? Tuple.Create(user.Uid, user.Context != null ? user.Context.User.UserName : null) : Tuple.Create(0, (string)null));
        }

        // The iid starts over as a new user bound to the social id; its context is made by Create.
        public Task CreateUserWithSocialBinding(string iid, SocialBindType type, string socialId, string socialAuth)
        {
            var user = _server.NewUser();
            _server.BindIid(iid, user.Uid);
            SetSocialId(user.Config, type, socialId);
            return new Done();
        }

        public Task BindSocialId(int uid, SocialBindType type, string socialId, string socialAuth)
        {
            var user = _server.Users.FirstOrDefault(u => u.Uid == uid);
            if (user == null)
                throw new ResultException(ResultCode.InvalidRequest);
            SetSocialId(user.Config, type, socialId);
            return new Done();
        }

        // The device's iid moves to the user bound to the social id.
        public Task BindDevice(string iid, int uid, SocialBindType type, string socialId, string socialAuth)
        {
            var user = _server.Users.FirstOrDefault(u => u.Uid == uid && SocialId(u.Config, type) == socialId);
            if (user == null)
                throw new ResultException(ResultCode.InvalidRequest);
            _server.BindIid(iid, uid);
            return new Done();
        }

        private static string SocialId(TrackableUserServerConfig config, SocialBindType type)
        {
            switch (type)
            {
                case SocialBindType.GooglePlayGame: return config.SocialGg;
                case SocialBindType.AppleGameCenter: return config.SocialGc;
                case SocialBindType.Facebook: return config.SocialFb;
                default: return null;
            }
        }

        private static void SetSocialId(TrackableUserServerConfig config, SocialBindType type, string socialId)
        {
            switch (type)
            {
                case SocialBindType.GooglePlayGame: config.SocialGg = socialId; break;
                case SocialBindType.AppleGameCenter: config.SocialGc = socialId; break;
                case SocialBindType.Facebook: config.SocialFb = socialId; break;
                default: throw new ResultException(ResultCode.InvalidRequest);
            }
        }

        #endregion
    }
}
