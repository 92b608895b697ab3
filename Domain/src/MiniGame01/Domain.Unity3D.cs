/*
 * Declares the shared client–server contract: enums for mini-game items and cells, result codes,
 * quest and tutorial states and other lookup values, plus Akka.Interfaced actor and observer
 * interfaces and the protobuf-tagged user context and server config. Sign-in runs through
 * IUserLogin.Login, which returns an IUserInitiator. Its Create or Load registers an
 * IUserEventObserver and returns the server config together with the whole user context. Gameplay
 * requests are declared on IUser, and changes come back through the observer as context trackers
 * tagged with a UserContextChangeReason. Many enums carry aliases and implicit numbering, so
 * inserting or reordering members silently changes stored and transmitted values.
 */
using Akka.Interfaced;
using ProtoBuf;
using PelvarelLib.GameData;
using System.Numerics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TrackableData;
using Newtonsoft.Json;

namespace Domain.MiniGame01
{
	/// <summary>
	/// Values run from None 0 to Bomb 5, matching ItemCategory's first six members. Seven fruits
	/// follow at 6–12, then their spoiled forms at 13–19 in the same order, so each spoiled value
	/// is its fruit plus 7 (Apple 7 → SpoiledApple 14). Only values 0–5 share a name with
	/// ItemCategory under a plain cast.
	/// </summary>
	public enum ItemType
	{
		None,
		Time,
		Gem,
		X1,
		X3,
		Bomb,
		Grape,
		Apple,
		Lemon,
		Orange,
		Tomato,
		Blueberry,
		Strawberry,
		SpoiledGrape,
		SpoiledApple,
		SpoiledLemon,
		SpoiledOrange,
		SpoiledTomato,
		SpoiledBlueberry,
		SpoiledStrawberry,
	}

	/// <summary>
	/// All fruits fold into Fruit (6) and all spoiled fruits into SpoiledFruit (7). FruitGoal (8)
	/// and FruitGoalMissing (9) have no ItemType counterpart. Casting an ItemType fruit such as
	/// Apple (7) straight to this enum would land on SpoiledFruit.
	/// </summary>
	public enum ItemCategory
	{
		None,
		Time,
		Gem,
		X1,
		X3,
		Bomb,
		Fruit,
		SpoiledFruit,
		FruitGoal,
		FruitGoalMissing,
	}

	/// <summary>
	/// Each reward name aliases the member above it, so there are five distinct values:
	/// Time/TimeReward 0, Score/CoinReward 1, Gem/DiaReward 2, BasicTicket 3 and SpecialTicket 4.
	/// ToString on an aliased value may return either name.
	/// </summary>
	public enum ProductType
	{
		Time,
		TimeReward = Time,
		Score,
		CoinReward = Score,
		Gem,
		DiaReward = Gem,
		BasicTicket,
		BasicTicketReward = BasicTicket,
		SpecialTicket,
		SpecialTicketReward = SpecialTicket,
	}
}

namespace Domain.MiniGame02
{
	/// <summary>
	/// None through Dark run 0–6, then Gem restarts at 10, making BasicTicket 11 and SpecialTicket
	/// 12. Values 7–9 are unnamed, so a member appended after Dark would take 7 without disturbing
	/// the later members.
	/// </summary>
	public enum CellType
	{
		None,
		White,
		Milk,
		MintChoco,
		Strawberry,
		CookieNCream,
		Dark,
		Gem = 10,
		BasicTicket,
		SpecialTicket,
	}
}

namespace Domain
{
	/// <summary>
	/// Each method is an asynchronous actor request. Most return an int, alone or as the first
	/// tuple item beside a payload, while ReportClientLog returns a bare Task. IUser_NoReply
	/// mirrors this list one for one, so a change here needs the same change there.
	/// </summary>
	public interface IUser : IInterfacedActor
	{
		Task<int> LogOut();
		Task<System.Tuple<int, long, long>> SyncTime(long clientTicks);
		Task<System.Tuple<int, GmLevel>> GetDefaultPermission();
		Task<int> AgreeTerms(int version);
		Task<int> SetNickname(string userName);
		Task<System.Tuple<int, int>> GiveQuizReward(int peopleDataId, int talkDataId, bool isCorrect);
		Task<int> ReactWithTownPeople();
		Task<int> AssignAdviser(int number, int peopleDataId);
		Task<int> RetireAdviser(int number);
		Task<System.Tuple<int, int, bool, bool>> BuyAdviserGacha();
		Task<int> CheckTimeBuff();
		Task<int> AddTotemTimeBuff(int totemDataId);
		Task<System.Tuple<int, List<BlueprintGachaResult>>> BuyBlueprintGacha(BlueprintGachaType type);
		Task<int> RelocateTown(System.DateTime localTime, string albumMessage);
		Task<int> AssignTimeQuest();
		Task<int> AcceptTimeQuest();
		Task<int> RewardTimeQuest();
		Task<int> CompleteTimeQuest(int index);
		Task<int> IncreaseTimeQuest();
		Task<int> AssignTownQuest();
		Task<int> AcceptTownQuest();
		Task<int> RewardTownQuest();
		Task<int> BuyTown(int townDataId);
		Task<int> SetTownRoute(int index, int townDataId);
		Task<int> SwapTownRoute(int index0, int index1);
		Task<int> StartCarnival(int carnivalDataId);
		Task<int> StopCarnival(int goalIndex, int tappingCount);
		Task<int> BonusRewardCarnival(int goalIndex, int tappingCount);
		Task<int> UnlockSite(int siteIndex, int dataId);
		Task<int> CheckMaxProceeds(int siteIndex);
		Task<int> AddPlayBuilding(int siteIndex, int dataId);
		Task<int> RemovePlayBuilding(int siteIndex);
		Task<int> UpgradePlayBuilding(int siteIndex, BuildingUpgradeUnitType unitType);
		/// <summary>
		/// Returns BigInteger rather than long, so the harvested amount is not capped at 64 bits;
		/// DoubleChance likewise takes a BigInteger.
		/// </summary>
		Task<System.Tuple<int, BigInteger>> HarvestPlayBuilding(int siteIndex);
		Task<int> UpdateTimeQuest();
		Task<System.Tuple<int, bool>> IsBillingAvailable(int shopProductId);
		Task<System.Tuple<int, List<BlueprintGachaResult>>> BuyShopProduct(int id);
		Task<int> BuyIapPurchase(IapStore store, string receipt, string currency, decimal price, string fakeProductId);
		Task<int> UpdateShopAdviser();
		Task<int> RefreshShopAdviser();
		Task<int> UpdateShopBlueprint();
		Task<int> RefreshShopBlueprint();
		Task<int> GiveFreeAdsReward();
		Task<int> RequestPhoto(bool isShoot);
		Task<int> DoubleChance(BigInteger bonusProceeds);
		Task<int> AddTownFlag(TownFlag flag);
		Task<System.Tuple<int, int>> StartMiniGame(int dataId, bool isUseGem);
		Task<int> IncMiniGameReward(int gameId, int gem, int basicTicket, int specialTicket);
		Task<int> ContinueMiniGame(int gameId, bool isUseGem);
		Task<System.Tuple<int, MiniGameResult>> StopMiniGame(int gameId, int score);
		Task<System.Tuple<int, byte[]>> GetMiniGameRankData(int dataId, int cachedVersion);
		Task<int> ClearMiniGameStartTime();
		Task<int> NextStepTutorial();
		Task<int> SkipTutorial();
		Task<int> RewardGift(long giftId);
		Task<int> RewardGiftAll();
		Task<int> UpdateShopQuest();
		Task ReportClientLog(string log);
	}

	/// <summary>
	/// None, Ok, Ignore and Success are all 0, so their values cannot be told apart. Implicit
	/// members count on from the previous one, aliases included: ArgumentError/InvalidArgument is 1
	/// and Unknown is 6. LoginFailed restarts at 10, putting DuplicatedLogin/UseOtherSide at 14 and
	/// UseAdmin at 17. UserNeedToBeCreated is 30 and NotEnoughGold 40. Adding a member inside a run
	/// shifts every later value in that run.
	/// </summary>
	public enum ResultCode
	{
		None,
		Ok = None,
		Ignore = Ok,
		Success = Ok,
		ArgumentError,
		InvalidArgument = ArgumentError,
		InternalError,
		InvalidRequest,
		AlreadyProcessedRequest,
		ContentsOutOfDate,
		Unknown,
		LoginFailed = 10,
		LoginCredentialError,
		LoginAlreadyLoginedError,
		ConnectionClosed,
		DuplicatedLogin,
		UseOtherSide = DuplicatedLogin,
		SocialBindingChanged,
		UseLimitation,
		UseAdmin,
		UserNeedToBeCreated = 30,
		UserNotExist = UserNeedToBeCreated,
		NotEnoughGold = 40,
		NotEnoughMoney = NotEnoughGold,
		E_COST = NotEnoughGold,
		NotEnoughGem,
		Gem = NotEnoughGem,
		NotEnoughPoint,
		NotEnoughBasicTicket,
		NotEnoughSpecialTicket,
		BuildingIsMaxLevelAlready,
		NoBlueprintToBuy,
		QuestNotCompleted,
		AlreadyContractedTown,
		TownIsNotRelocatable,
		PurchaseCountExceeded,
		TownAlreadyOwned,
		BuildingAlreadyOwned,
		AdviserAlreadyOwned,
		UnownedAdviserOrNoLongerPayable,
		MiniGameNotYet,
		UserNameDuplicated,
		UserNameTooShort,
		UserNameTooLong,
		/// <summary>
		/// ForbiddenCharacters and BadPlayerName share 59, so DuplicatedReceipt is 60, the Iap
		/// codes run 62–67 and UsdUnexpectedValue ends at 69.
		/// </summary>
		ForbiddenCharacters,
		BadPlayerName = ForbiddenCharacters,
		DuplicatedReceipt,
		BillingMaintenance,
		IapUnknownPurchase,
		IapUnknownState,
		IapCanceledPurchase,
		IapConsumedPurchase,
		IapInvalidReceipt,
		IapPosssibleHack,
		GemPurchasedByteLimit,
		UsdUnexpectedValue,
	}

	public enum ShopCategoryType
	{
		Special,
		Blueprint,
		Adviser,
		Gem,
		Normal,
	}

	/// <summary>
	/// An alias reuses a value and the next member continues from it: FixedGold/Gold is 2, so
	/// PercentGold is 3. Later pairs are MiniGame/MiniGameRoundCountInOneDay 22,
	/// ConstructRandom/DestroyTown 24, AdviserTalkingRandom/GetTownPeople 25,
	/// AdviserCorrectAnswerRandom/UpgradeTownPeople 26 and Shop/SPECKPOT 30, with
	/// ViewGachaEquipment ending at 34. Because paired names are the same constant, a switch can
	/// hold only one of each pair as a case label.
	/// </summary>
	public enum MissionType
	{
		Construct,
		Demolish,
		FixedGold,
		Gold = FixedGold,
		PercentGold,
		HighestLevel,
		SomeLevel,
		Harvest,
		HighestBuildingEv,
		AllSpecialSiteMatchBuilding,
		UseBlueprintGacha,
		UseAdviserGacha,
		HighestAdviserEv,
		AssignAdviser,
		ReassignAdviser,
		PeopleTapping,
		AdviserTalking,
		SpecificAdviserTalking,
		AdviserCorrectAnswer,
		TownRelocation,
		Totem,
		Carnival,
		Social,
		MiniGame,
		MiniGameRoundCountInOneDay = MiniGame,
		MiniGameScore,
		ConstructRandom,
		DestroyTown = ConstructRandom,
		AdviserTalkingRandom,
		GetTownPeople = AdviserTalkingRandom,
		AdviserCorrectAnswerRandom,
		UpgradeTownPeople = AdviserCorrectAnswerRandom,
		TotalLevel,
		GameTimeUse,
		CarnivalGrade,
		Shop,
		SPECKPOT = Shop,
		Equip,
		EquipStep,
		MaxPlaceEquip,
		ViewGachaEquipment,
	}

	/// <summary>
	/// There are five distinct values: Assigning 0, Accepting 1, Doing 2, Rewarding 3 and End 4,
	/// with every other name an alias. None is also 0, so a default or unset field reads as
	/// Assigning/Ready, and a check for None also matches Assigning.
	/// </summary>
	public enum QuestState
	{
		Assigning,
		Ready = Assigning,
		Accepting,
		New = Accepting,
		Wait = Accepting,
		Doing,
		Progress = Doing,
		Playing = Doing,
		Rewarding,
		Complete = Rewarding,
		Reward = Rewarding,
		InReward = Rewarding,
		End,
		Clear = End,
		None = Assigning,
	}

	/// <summary>
	/// None, Free and Unknown are all 0, so an unset price cannot be told from a free one; Cash is
	/// 1, Gem 2 and Point/Cost 3.
	/// </summary>
	public enum PriceType
	{
		None,
		Free = None,
		Unknown = None,
		Cash,
		Gem,
		Point,
		Cost = Point,
	}

	public enum IapStore
	{
		None,
		GooglePlay,
		AppleAppStore,
		Fake,
	}

	/// <summary>
	/// Villager/Visitor is 0, Adviser/Activity/AffectionAdviser 1, Leader/Common 2, Parader 3 and
	/// SpecialSite 4.
	/// </summary>
	public enum TownPeopleRole
	{
		Villager,
		Visitor = Villager,
		Adviser,
		Activity = Adviser,
		AffectionAdviser = Adviser,
		Leader,
		Common = Leader,
		Parader,
		SpecialSite,
	}

	/// <summary>
	/// Uncommon is an alias of Rare (1), not a grade between Normal and Rare, and Legendary/Legend
	/// is 2. The building grade enum below uses the same numbers 0–2.
	/// </summary>
	public enum TownPeopleGradeType
	{
		Normal,
		Rare,
		Uncommon = Rare,
		Legendary,
		Legend = Legendary,
	}

	public enum TownBuildingGradeType
	{
		Normal,
		Rare,
		Legendary,
		Legend = Legendary,
	}

	/// <summary>
	/// None, Vacant and Stop all read 0; Shoot/Shot is 1 and Reject/NotShoot 2.
	/// </summary>
	public enum TownPhotoState
	{
		None,
		Vacant = None,
		Stop = None,
		Shoot,
		Shot = Shoot,
		Reject,
		NotShoot = Reject,
	}

	/// <summary>
	/// The two bits combine, so HelloTalk | ByeTalk is 3. Test with HasFlag or a bitwise AND rather
	/// than equality, since a value holding both flags equals neither. A new flag needs the next
	/// free bit, 0x04.
	/// </summary>
	[Flags]
	public enum TownFlag
	{
		None = 0x00,
		HelloTalk = 0x01,
		Hello = HelloTalk,
		ByeTalk = 0x02,
		Bye = ByeTalk,
	}

	/// <summary>
	/// Common 0 through Entertainment 16 are sequential. None, All and Error share 99, so "no
	/// group", "all groups" and an error cannot be distinguished by value. New groups appended
	/// after Entertainment stay well below 99.
	/// </summary>
	public enum TownBuildingGroupType
	{
		Common,
		TomatoBase,
		StrawberryLover,
		LemonBase,
		AppleLover,
		EggHolic,
		CaffeineHolic,
		ChocoHolic,
		SweetHolic,
		MilkLover,
		SeafoodLover,
		AnimalLover,
		BalloonParty,
		HighCalorie,
		FashionHolic,
		Asian,
		Entertainment,
		None = 99,
		All = None,
		Error = None,
	}

	/// <summary>
	/// There are 25 distinct values, Nickname 0 through LoginView 24. Each *Wait name and every
	/// other alias equals the step before it, so a step and its wait state are the same number. The
	/// underscore names match the counted values: _5 is Upgrade, _8 Demolish, _17 SpecialSite and
	/// _18 Carnival. Finished/Completed is 23, and Arrow0 at the end is an alias back to Upgrade
	/// (5), not a new step. Inserting a step anywhere shifts all later steps.
	/// </summary>
	public enum TutorialStep
	{
		Nickname,
		Basecamp,
		BasecampWait = Basecamp,
		Site,
		SiteWait = Site,
		Building,
		BuildingWait = Building,
		Harvest,
		HarvestWait = Harvest,
		Upgrade,
		UpgradeWait = Upgrade,
		UpgradePlayBuilding = Upgrade,
		_5 = Upgrade,
		Efficiency,
		EfficiencyWait = Efficiency,
		House_03_amazement = Efficiency,
		Adviser,
		AdviserWait = Adviser,
		FortressUpgrade = Adviser,
		Demolish,
		DemolishWait = Demolish,
		NewbieReward_Shop = Demolish,
		_8 = Demolish,
		TownRelocationCondition,
		TownRelocationConditionWait = TownRelocationCondition,
		QuestPanelClick = TownRelocationCondition,
		TownRelocation,
		TownRelocationWait = TownRelocation,
		Photo,
		PhotoWait = Photo,
		PhotographerPhoto = Photo,
		PhotographerEnd = Photo,
		AdviserCall,
		AdviserCallWait = AdviserCall,
		AdviserGacha = AdviserCall,
		TownQuest,
		TownQuestWait = TownQuest,
		Town_Appeared = TownQuest,
		Town_Assigned = TownQuest,
		TownQuestReward,
		TownQuestRewardWait = TownQuestReward,
		BlueprintGacha,
		BlueprintGachaWait = BlueprintGacha,
		BlueprintGachaReady = BlueprintGacha,
		BlueprintGachaIng = BlueprintGacha,
		BlueprintGachaComplete = BlueprintGacha,
		Album,
		AlbumWait = Album,
		TpBattle = Album,
		SpecialSite,
		SpecialSiteWait = SpecialSite,
		_17 = SpecialSite,
		Carnival,
		CarnivalWait = Carnival,
		CarnivalStart = Carnival,
		Town_Carnival = Carnival,
		_18 = Carnival,
		Totem,
		TotemWait = Totem,
		TimeQuest,
		TimeQuestWait = TimeQuest,
		MiniGame,
		MiniGameWait = MiniGame,
		TownManagement,
		TownManagementWait = TownManagement,
		Finished,
		Completed = Finished,
		LoginView,
		Arrow0 = Upgrade,
	}

	/// <summary>
	/// There are four values: None 0, GooglePlayGame and its three aliases 1,
	/// AppleGameCenter/GameCenter 2 and Facebook 3.
	/// </summary>
	public enum SocialBindType
	{
		None,
		GooglePlayGame,
		GooglePlay = GooglePlayGame,
		Google = GooglePlayGame,
		GoggleGames = GooglePlayGame,
		AppleGameCenter,
		GameCenter = AppleGameCenter,
		Facebook,
	}

	/// <summary>
	/// DuplicatedLogin is 1 here but 14 in ResultCode, so a cast between the two enums does not
	/// carry the meaning across.
	/// </summary>
	public enum KickReason
	{
		None,
		DuplicatedLogin,
		OtherSide = DuplicatedLogin,
		SocialBindingChanged,
		Admin,
	}

	public enum WayPointType
	{
		None,
		Path,
		Object,
		Site = Object,
		Event = Object,
	}

	/// <summary>
	/// LeaderPath is 1, PeopleGate 2, PeoplePath 3 (shared with Normal, Common and
	/// AffectionAdviser), then VehicleGate 4 through Propaganda 10, with ParadePath/Carnival at 8.
	/// The alias Event here is 1, while WayPointType.Event above is 2.
	/// </summary>
	public enum WayPointPathType
	{
		None,
		LeaderPath,
		Leader = LeaderPath,
		Event = LeaderPath,
		PeopleGate,
		Gate = PeopleGate,
		Exit = PeopleGate,
		PeoplePath,
		Normal = PeoplePath,
		Common = PeoplePath,
		AffectionAdviser = PeoplePath,
		VehicleGate,
		Vehicle = VehicleGate,
		VehicleExit = VehicleGate,
		VehiclePath,
		AnimalPath,
		ParadeStart,
		ParadePath,
		Carnival = ParadePath,
		ParadeEnd,
		Propaganda,
	}

	/// <summary>
	/// Static is 1, SiteOrBuilding/Site/TownBuilding 2, Unit/Person 3, Totem 4 and MiniGame 5.
	/// </summary>
	public enum WayPointObjectType
	{
		None,
		Static,
		SiteOrBuilding,
		Site = SiteOrBuilding,
		TownBuilding = SiteOrBuilding,
		Unit,
		Person = Unit,
		Totem,
		MiniGame,
	}

	/// <summary>
	/// Numbering starts at 1, so the default 0 names none of these members.
	/// </summary>
	public enum TimeValueType
	{
		ShopAdviserLastRefresh = 1,
		ShopBlueprintLastRefresh = 2,
		MiniGameStart = 3,
		LastFreeAds = 4,
	}

	/// <summary>
	/// Max is an alias of GreaterThan (0); Add is 1 and Set 2.
	/// </summary>
	public enum ValueOpType
	{
		GreaterThan,
		Add,
		Set,
		Max = GreaterThan,
	}

	/// <summary>
	/// Every member has an explicit value and the list follows no numeric order, so declaration
	/// order carries no meaning. An int matching no member still casts without error and prints as
	/// its number.
	/// </summary>
	public enum IsoContryCode
	{
		GH = 288,
		GA = 266,
		GY = 328,
		GM = 270,
		GG = 831,
		GP = 312,
		GT = 320,
		GU = 316,
		GD = 308,
		GR = 300,
		GL = 304,
		GN = 324,
		GW = 624,
		NA = 516,
		NR = 520,
		NG = 566,
		AQ = 10,
		SS = 728,
		ZA = 710,
		NL = 528,
		AN = 530,
		NP = 524,
		NO = 578,
		NF = 574,
		NC = 540,
		NZ = 554,
		NU = 570,
		NE = 562,
		NI = 558,
		KR = 410,
		DK = 208,
		DO = 214,
		DM = 212,
		DE = 276,
		TL = 626,
		LA = 418,
		LR = 430,
		LV = 428,
		RU = 643,
		LB = 422,
		LS = 426,
		RE = 638,
		RO = 642,
		LU = 442,
		RW = 646,
		LY = 434,
		LT = 440,
		LI = 438,
		MG = 450,
		MQ = 474,
		MH = 584,
		YT = 175,
		MO = 446,
		MK = 807,
		MW = 454,
		MY = 458,
		ML = 466,
		IM = 833,
		MX = 484,
		MC = 492,
		MA = 504,
		MU = 480,
		MR = 478,
		MZ = 508,
		ME = 499,
		MS = 500,
		MD = 498,
		MV = 462,
		MT = 470,
		MN = 496,
		US = 840,
		UM = 581,
		VI = 850,
		MM = 104,
		FM = 583,
		VU = 548,
		BH = 48,
		BB = 52,
		VA = 336,
		BS = 44,
		BD = 50,
		BM = 60,
		BJ = 204,
		VE = 862,
		VN = 704,
		BE = 56,
		BY = 112,
		BZ = 84,
		BA = 70,
		BW = 72,
		BO = 68,
		BI = 108,
		BF = 854,
		BV = 74,
		BT = 64,
		MP = 580,
		BG = 100,
		BR = 76,
		BN = 96,
		WS = 882,
		SA = 682,
		GS = 239,
		SM = 674,
		ST = 678,
		PM = 666,
		EH = 732,
		SN = 686,
		RS = 688,
		SC = 690,
		LC = 662,
		VC = 670,
		KN = 659,
		SH = 654,
		SO = 706,
		SB = 90,
		SD = 729,
		SR = 740,
		LK = 144,
		SJ = 744,
		SZ = 748,
		SE = 752,
		CH = 756,
		ES = 724,
		SK = 703,
		SI = 705,
		SY = 760,
		SL = 694,
		SX = 534,
		SG = 702,
		AE = 784,
		AW = 533,
		AM = 51,
		AR = 32,
		AS = 16,
		IS = 352,
		HT = 332,
		IE = 372,
		AZ = 31,
		AF = 4,
		AD = 20,
		AL = 8,
		DZ = 12,
		AO = 24,
		AG = 28,
		AI = 660,
		ER = 232,
		EE = 233,
		EC = 218,
		ET = 231,
		SV = 222,
		GB = 826,
		VG = 92,
		IO = 86,
		YE = 887,
		OM = 512,
		AU = 36,
		AT = 40,
		HN = 340,
		AX = 248,
		JO = 400,
		UG = 800,
		UY = 858,
		UZ = 860,
		UA = 804,
		WF = 876,
		IQ = 368,
		IR = 364,
		IL = 376,
		EG = 818,
		IT = 380,
		ID = 360,
		IN = 356,
		JP = 392,
		JM = 388,
		ZM = 894,
		JE = 832,
		GQ = 226,
		KP = 408,
		GE = 268,
		CF = 140,
		TW = 158,
		CN = 156,
		DJ = 262,
		GI = 292,
		ZW = 716,
		TD = 148,
		CZ = 203,
		CL = 152,
		CM = 120,
		CV = 132,
		KZ = 398,
		QA = 634,
		KH = 116,
		CA = 124,
		KE = 404,
		KY = 136,
		KM = 174,
		CR = 188,
		CC = 166,
		CI = 384,
		CO = 170,
		CG = 178,
		CD = 180,
		CU = 192,
		KW = 414,
		CK = 184,
		HR = 191,
		CX = 162,
		KG = 417,
		KI = 296,
		CY = 196,
		TH = 764,
		TJ = 762,
		TZ = 834,
		TC = 796,
		TR = 792,
		TG = 768,
		TK = 772,
		TO = 776,
		TM = 795,
		TV = 798,
		TN = 788,
		TT = 780,
		PA = 591,
		PY = 600,
		PK = 586,
		PG = 598,
		PW = 585,
		PS = 275,
		FO = 234,
		PE = 604,
		PT = 620,
		FK = 238,
		PL = 616,
		PR = 630,
		FR = 250,
		GF = 254,
		TF = 260,
		PF = 258,
		FJ = 242,
		FI = 246,
		PH = 608,
		PN = 612,
		HM = 334,
		HU = 348,
		HK = 344,
	}

	/// <summary>
	/// Aliases add no values: Korean is 1, the two Chinese variants 9 and 10, and Japanese 11, so a
	/// language appended after Japanese would get 12.
	/// </summary>
	public enum Language
	{
		English,
		Korean,
		Ko = Korean,
		KoKr = Korean,
		Spanish,
		Spain = Spanish,
		French,
		France = French,
		Italian,
		Italy = Italian,
		Portuguese,
		Portugal = Portuguese,
		Turkish,
		Indonesian,
		Indonesia = Indonesian,
		Russian,
		Russia = Russian,
		ChineseSimplified,
		ChinaZhCN = ChineseSimplified,
		ChineseTraditional,
		ChinaZhTW = ChineseTraditional,
		Japanese,
		Japan = Japanese,
	}

	/// <summary>
	/// The single member Chapter is 0, which is also this enum's default value.
	/// </summary>
	public enum LeaderBoardType
	{
		Chapter = 0,
	}

	/// <summary>
	/// UserContextChange delivers a tracker of changes rather than the whole context, along with a
	/// version number, the reason and an int tag. FunEventChange passes added and modified events
	/// as objects but removed ones only as int ids.
	/// </summary>
	public interface IUserEventObserver : IInterfacedObserver
	{
		void UserContextChange(int version, TrackableUserContextTracker userContextTracker, UserContextChangeReason reason, int tag);
		void FunEventChange(List<TrackableFunEvent> added, List<TrackableFunEvent> modified, List<int> removed);
		void Kicked(KickReason reason);
	}

	/// <summary>
	/// Create and Load both take the observer for later notifications and return the same pair: the
	/// server-side config and the full user context.
	/// </summary>
	public interface IUserInitiator : IInterfacedActor
	{
		Task<Tuple<TrackableUserServerConfig, TrackableUserContext>> Create(IUserEventObserver observer);
		Task<Tuple<TrackableUserServerConfig, TrackableUserContext>> Load(IUserEventObserver observer);
	}

	/// <summary>
	/// Takes one string and returns an int with the initiator whose Create or Load continues
	/// sign-in.
	/// </summary>
	public interface IUserLogin : IInterfacedActor
	{
		Task<Tuple<int, IUserInitiator>> Login(string iid);
	}

	/// <summary>
	/// Numbers run implicitly from None 0 to UpdateShopQuest 64. BuyShopItem shares 40 with
	/// BuyShopProduct, so BuyShopProductWithReceipt is 41. The GM reasons below are pinned
	/// explicitly from 1000, so new reasons can be appended after UpdateShopQuest without
	/// colliding, while inserting one mid-list shifts every later value.
	/// </summary>
	public enum UserContextChangeReason
	{
		None,
		SetLoginTime,
		SetLogoutTime,
		Initialize,
		AgreeTerms,
		SetNickname,
		AddDefaultBlueprint,
		QuizReward,
		ReactWithTownPeople,
		AssignAdviser,
		RetireAdviser,
		BuyAdviserGacha,
		CheckTimeBuff,
		AddTotemTimeBuff,
		BuyBlueprintGachaByBasic,
		BuyBlueprintGachaBySpecial,
		BuyBlueprintGachaByGem,
		RelocateTown,
		AssignTimeQuest,
		AcceptTimeQuest,
		RewardTimeQuest,
		CompleteTimeQuest,
		IncreaseTimeQuest,
		AssignTownQuest,
		AcceptTownQuest,
		RewardTownQuest,
		BuyTown,
		SetTownRoute,
		SwapTownRoute,
		StartCarnival,
		StopCarnival,
		BonusRewardCarnival,
		CancelCarnival,
		UnlockSite,
		CheckMaxProceeds,
		AddPlayBuilding,
		RemovePlayBuilding,
		UpgradePlayBuilding,
		HarvestPlayBuilding,
		UpdateTimeQuest,
		BuyShopProduct,
		BuyShopItem = BuyShopProduct,
		BuyShopProductWithReceipt,
		UpdateShopAdviser,
		RefreshShopAdviser,
		UpdateShopBlueprint,
		RefreshShopBlueprint,
		FreeAdsReward,
		RequestPhoto,
		DoubleChance,
		AddTownFlag,
		StartMiniGame,
		ContinueMiniGame,
		StopMiniGame,
		ClearMiniGameStartTime,
		NextStepTutorial,
		SkipTutorial,
		GiftFromFeVisitReward,
		GiftFromFeRewardAll,
		RewardGift,
		RewardGiftAll,
		RemoveExpiredGift,
		CheckRemovableGifts,
		RemoveExpiredUserValue,
		GiftFromGiftMail,
		UpdateShopQuest,

		//gm
		IncGoldByGm = 1000,
		/// <summary>
		/// Every GM reason carries an explicit number, with each increase and decrease pair on
		/// consecutive values, so reordering these lines leaves their values unchanged.
		/// </summary>
		DecGoldByGm = 1001,
		IncGemByGm = 1002,
		DecGemByGm = 1003,
		IncPointByGm = 1004,
		DecPointByGm = 1005,
		IncBasicTicketByGm = 1006,
		DecBasicTicketByGm = 1007,
		IncSpecialTicketByGm = 1008,
		DecSpecialTicketByGm = 1009,

		IncChapterTotalProceedsByGm = 1010,
		DecChapterTotalProceedsByGm = 1011,

		AddPlayBuildingTimeAllByGm = 1012,

		CompleteTownQuestMissionByGm = 1013,

		SetTimeQuestRemainTimeByGm = 1014,

		DetachTotemBuffByGm = 1015,

		FinishTutorialByGm = 1016,

		RelocateTownByGm = 1017,
	}

	/// <summary>
	/// Each ProtoMember number is the protobuf field tag, 1 to 23 here. Renaming or reordering
	/// properties does not affect the wire format, but changing or reusing a number breaks reading
	/// data written under the old tags, so a new member takes 24. The three time-quest missions are
	/// separate fields 14–16, not a collection, so their count is fixed at three.
	/// </summary>
	[ProtoContract]
	public interface IUserContext : ITrackableContainer<IUserContext>
	{
		[ProtoMember(1)]
		TrackableUcUser User { get; set; }
		[ProtoMember(2)]
		TrackableUcPlayTown PlayTown { get; set; }
		[ProtoMember(3)]
		TrackableDictionary<int, UcPlaySite> PlaySites { get; set; }
		[ProtoMember(4)]
		TrackableDictionary<int, UcPlayBuilding> PlayBuildings { get; set; }
		[ProtoMember(5)]
		TrackableDictionary<int, UcTownRoute> TownRoutes { get; set; }
		[ProtoMember(6)]
		TrackableDictionary<int, UcTownStat> TownStats { get; set; }
		[ProtoMember(7)]
		TrackableDictionary<int, UcBuildingStat> BuildingStats { get; set; }
		[ProtoMember(8)]
		TrackableDictionary<int, UcAdviserStat> AdviserStats { get; set; }
		[ProtoMember(9)]
		TrackableDictionary<int, UcAssignedAdviser> AssignedAdvisers { get; set; }
		[ProtoMember(10)]
		TrackableDictionary<long, UcBuff> Buffs { get; set; }
		[ProtoMember(11)]
		TrackableUcTownQuest TownQuest { get; set; }
		[ProtoMember(12)]
		TrackableUcQuestMission TownQuestMission { get; set; }
		[ProtoMember(13)]
		TrackableUcTimeQuest TimeQuest { get; set; }
		[ProtoMember(14)]
		TrackableUcQuestMission TimeQuestMission0 { get; set; }
		[ProtoMember(15)]
		TrackableUcQuestMission TimeQuestMission1 { get; set; }
		[ProtoMember(16)]
		TrackableUcQuestMission TimeQuestMission2 { get; set; }
		[ProtoMember(17)]
		TrackableDictionary<int, UcAchievement> Achievements { get; set; }
		[ProtoMember(18)]
		TrackableDictionary<int, UcPurchasedShopProductCount> PurchasedShopProductCounts { get; set; }
		[ProtoMember(19)]
		TrackableDictionary<int, UcTownAlbum> TownAlbums { get; set; }
		[ProtoMember(20)]
		TrackableDictionary<int, UcMiniGameScore> MiniGameScores { get; set; }
		[ProtoMember(21)]
		TrackableDictionary<int, UcUserValue> UserValues { get; set; }
		[ProtoMember(22)]
		TrackableDictionary<long, UcGift> Gifts { get; set; }
		[ProtoMember(23)]
		TrackableDictionary<int, UcTimeValue> TimeValues { get; set; }
	}

	/// <summary>
	/// The protobuf tags 1–8 follow the same rule as the context above. TrackableProperty marks Uid
	/// for the TrackableData SQL mapping as primary key and identity column, and the DisplayName
	/// attributes supply labels.
	/// </summary>
	[ProtoContract]
	public interface IUserServerConfig : ITrackablePoco<IUserServerConfig>
	{
		[ProtoMember(1)]
		[TrackableProperty("sql.primary-key", "sql.identity")]
		int Uid { get; set; }
		[ProtoMember(2)]
		string Pid { get; set; }
		[ProtoMember(3)]
		[DisplayName("캐릭터명")]
		string UserName { get; set; }
		[ProtoMember(4)]
		[DisplayName("Dd인덱스")]
		int UserDbIndex { get; set; }
		[ProtoMember(5)]
		[DisplayName("가입시각")]
		DateTime RegDate { get; set; }
		[ProtoMember(6)]
		[DisplayName("구글 계정연동")]
		string SocialGg { get; set; }
		[ProtoMember(7)]
		[DisplayName("애플 계정연동")]
		string SocialGc { get; set; }
		[ProtoMember(8)]
		[DisplayName("페북 계정연동")]
		string SocialFb { get; set; }
	}

	/// <summary>
	/// Repeats every IUser method with the same parameters and a void return, for sending a request
	/// without awaiting a result; keep it identical to IUser in names and parameters.
	/// </summary>
	public interface IUser_NoReply
	{
		void LogOut();
		void SyncTime(long clientTicks);
		void GetDefaultPermission();
		void AgreeTerms(int version);
		void SetNickname(string userName);
		void GiveQuizReward(int peopleDataId, int talkDataId, bool isCorrect);
		void ReactWithTownPeople();
		void AssignAdviser(int number, int peopleDataId);
		void RetireAdviser(int number);
		void BuyAdviserGacha();
		void CheckTimeBuff();
		void AddTotemTimeBuff(int totemDataId);
		void BuyBlueprintGacha(BlueprintGachaType type);
		void RelocateTown(System.DateTime localTime, string albumMessage);
		void AssignTimeQuest();
		void AcceptTimeQuest();
		void RewardTimeQuest();
		void CompleteTimeQuest(int index);
		void IncreaseTimeQuest();
		void AssignTownQuest();
		void AcceptTownQuest();
		void RewardTownQuest();
		void BuyTown(int townDataId);
		void SetTownRoute(int index, int townDataId);
		void SwapTownRoute(int index0, int index1);
		void StartCarnival(int carnivalDataId);
		void StopCarnival(int goalIndex, int tappingCount);
		void BonusRewardCarnival(int goalIndex, int tappingCount);
		void UnlockSite(int siteIndex, int dataId);
		void CheckMaxProceeds(int siteIndex);
		void AddPlayBuilding(int siteIndex, int dataId);
		void RemovePlayBuilding(int siteIndex);
		void UpgradePlayBuilding(int siteIndex, BuildingUpgradeUnitType unitType);
		void HarvestPlayBuilding(int siteIndex);
		void UpdateTimeQuest();
		void IsBillingAvailable(int shopProductId);
		void BuyShopProduct(int id);
		void BuyIapPurchase(IapStore store, string receipt, string currency, decimal price, string fakeProductId);
		void UpdateShopAdviser();
		void RefreshShopAdviser();
		void UpdateShopBlueprint();
		void RefreshShopBlueprint();
		void GiveFreeAdsReward();
		void RequestPhoto(bool isShoot);
		void DoubleChance(BigInteger bonusProceeds);
		void AddTownFlag(TownFlag flag);
		void StartMiniGame(int dataId, bool isUseGem);
		void IncMiniGameReward(int gameId, int gem, int basicTicket, int specialTicket);
		void ContinueMiniGame(int gameId, bool isUseGem);
		void StopMiniGame(int gameId, int score);
		void GetMiniGameRankData(int dataId, int cachedVersion);
		void ClearMiniGameStartTime();
		void NextStepTutorial();
		void SkipTutorial();
		void RewardGift(long giftId);
		void RewardGiftAll();
		void UpdateShopQuest();
		void ReportClientLog(string log);
	}

	/// <summary>
	/// Void-returning counterpart of IUserInitiator, with the same two methods and parameters.
	/// </summary>
	public interface IUserInitiator_NoReply
	{
		void Create(IUserEventObserver observer);
		void Load(IUserEventObserver observer);
	}

	public interface IUserLogin_NoReply
	{
		void Login(string iid);
	}

	/// <summary>
	/// Compressed (0x01) and Encrypted (0x02) are separate bits, so a flag byte holding both reads
	/// 0x03 and each must be tested by mask.
	/// </summary>
	public static class SmartStream
	{
		public const byte SsHeader = 0x53;
		public const byte Compressed = 0x01;
		public const byte Encrypted = 0x02;

		/// <summary>
		/// This enum is separate from the byte constants above even though PackMode.Compressed
		/// equals 1. Auto is 2, the same number as Encrypted, so treating a PackMode as a flag byte
		/// would read Auto as encryption.
		/// </summary>
		public enum PackMode
		{
			Raw,
			Compressed,
			Auto,
		}
	}
}
