/*
 * Provides a client-side proxy that turns calls on the IUser interface into request messages for
 * an Akka.Interfaced actor target. Each method builds a RequestMessage, puts a payload object from
 * IUser_PayloadTable that carries the call's arguments into InvokePayload, and hands the message
 * to the InterfacedActorRef base class. The Task-returning methods send through
 * SendRequestAndReceive or SendRequestAndWait, so the caller can await the reply. The
 * IUser_NoReply versions send the same payloads through SendRequest and return nothing. The base
 * class holds the target, request waiter and timeout, and the With methods copy them into a new
 * proxy rather than changing this one.
 */
namespace Domain
{
	using System;
	using System.Collections.Generic;
	using Akka.Interfaced;
	using System.Numerics;

	#region ActorRef

	/// <summary>
	/// Implements both interfaces on one class. IUser members are public and return tasks.
	/// IUser_NoReply members are explicit implementations, so they can be reached only through an
	/// IUser_NoReply-typed reference, such as the one WithNoReply returns. Both versions of each
	/// call build the same payload type, so a change to a payload's fields has to be made in both
	/// places.
	/// </summary>
	public class UserRef : InterfacedActorRef, IUser, IUser_NoReply
	{
		/// <summary>
		/// Reports IUser, not IUser_NoReply, as the interface this ref speaks for. The no-reply
		/// methods send the same payload types, so both views address the same actor interface.
		/// </summary>
		public override Type InterfaceType { get { return typeof(IUser); } }

		/// <summary>
		/// Passes a null target to the base class. Nothing in this class assigns a target later,
		/// and the With methods copy Target as it stands, so copies made from this instance also
		/// carry the null target.
		/// </summary>
		public UserRef() : base(null) { }
		public UserRef(IRequestTarget target) : base(target) { }
		/// <summary>
		/// The timeout defaults to null when omitted. The base class stores it, and the With
		/// methods read it back through Timeout when they build copies.
		/// </summary>
		public UserRef(IRequestTarget target, IRequestWaiter requestWaiter, TimeSpan? timeout = null) : base(target, requestWaiter, timeout) { }

		/// <summary>
		/// Returns this same instance typed as IUser_NoReply, not a copy, so target, waiter and
		/// timeout are shared. Calls made through that type select the explicit implementations
		/// further down, which send without awaiting a reply.
		/// </summary>
		public IUser_NoReply WithNoReply() { return this; }
		/// <summary>
		/// Builds a new ref with the same Target and Timeout but a different waiter. This instance
		/// stays as it was, so code that already holds it is not affected.
		/// </summary>
		public UserRef WithRequestWaiter(IRequestWaiter requestWaiter) { return new UserRef(Target, requestWaiter, Timeout); }
		/// <summary>
		/// Uses the same copying pattern as WithRequestWaiter: it keeps Target and RequestWaiter
		/// and replaces only the timeout. Passing null yields a copy whose timeout is null.
		/// </summary>
		public UserRef WithTimeout(TimeSpan? timeout) { return new UserRef(Target, RequestWaiter, timeout); }

		/// <summary>
		/// Each awaitable method follows the same steps. It creates a RequestMessage, sets
		/// InvokePayload to the payload type named after the method, copies each argument into the
		/// field of the same name, and sends. A method without parameters still sends a payload
		/// object. Its empty initializer carries no data, and the payload's type alone tells the
		/// receiver which call was made.
		/// </summary>
		public Task<int> AcceptTimeQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AcceptTimeQuest_Invoke
			{
			};
			// The type argument matches the method's declared Task<int>, so awaiting the returned
			// task yields the int carried by the reply.
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> AcceptTownQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AcceptTownQuest_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// Both arguments go into the payload by name. This proxy does no range or validity check
		/// on siteIndex or dataId and passes them exactly as given.
		/// </summary>
		public Task<int> AddPlayBuilding(int siteIndex, int dataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AddPlayBuilding_Invoke
			{
				siteIndex = siteIndex,
				dataId = dataId,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> AddTotemTimeBuff(int totemDataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AddTotemTimeBuff_Invoke
			{
				totemDataId = totemDataId,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// The TownFlag value is copied into the payload unchanged, with no conversion on this
		/// side.
		/// </summary>
		public Task<int> AddTownFlag(TownFlag flag)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AddTownFlag_Invoke
			{
				flag = flag,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> AgreeTerms(int version)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AgreeTerms_Invoke
			{
				version = version,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> AssignAdviser(int number, int peopleDataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AssignAdviser_Invoke
			{
				number = number,
				peopleDataId = peopleDataId,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> AssignTimeQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AssignTimeQuest_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> AssignTownQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AssignTownQuest_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// Carries the same two fields, goalIndex and tappingCount, as StopCarnival but uses a
		/// different payload type, so the receiver tells the two requests apart by type alone.
		/// </summary>
		public Task<int> BonusRewardCarnival(int goalIndex, int tappingCount)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BonusRewardCarnival_Invoke
			{
				goalIndex = goalIndex,
				tappingCount = tappingCount,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// The reply is a four-element tuple. Callers read Item1 through Item4 by position, so the
		/// element order in this type argument and in the method's return type must stay identical.
		/// </summary>
		public Task<Tuple<int, int, bool, bool>> BuyAdviserGacha()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BuyAdviserGacha_Invoke
			{
			};
			return SendRequestAndReceive<Tuple<int, int, bool, bool>>(__request);
		}

		/// <summary>
		/// Returns an int paired with a list of BlueprintGachaResult. BuyShopProduct expects the
		/// same result shape, so both methods read the same reply type.
		/// </summary>
		public Task<Tuple<int, List<BlueprintGachaResult>>> BuyBlueprintGacha(BlueprintGachaType type)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BuyBlueprintGacha_Invoke
			{
				type = type,
			};
			return SendRequestAndReceive<Tuple<int, List<BlueprintGachaResult>>>(__request);
		}

		/// <summary>
		/// All five arguments are copied into the payload unchanged: the store, the receipt,
		/// currency and fakeProductId strings, and the decimal price. Nothing here checks the
		/// strings for null or empty values.
		/// </summary>
		public Task<int> BuyIapPurchase(IapStore store, string receipt, string currency, decimal price, string fakeProductId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BuyIapPurchase_Invoke
			{
				store = store,
				receipt = receipt,
				currency = currency,
				price = price,
				fakeProductId = fakeProductId,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<Tuple<int, List<BlueprintGachaResult>>> BuyShopProduct(int id)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BuyShopProduct_Invoke
			{
				id = id,
			};
			return SendRequestAndReceive<Tuple<int, List<BlueprintGachaResult>>>(__request);
		}

		public Task<int> BuyTown(int townDataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BuyTown_Invoke
			{
				townDataId = townDataId,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> CheckMaxProceeds(int siteIndex)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.CheckMaxProceeds_Invoke
			{
				siteIndex = siteIndex,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> CheckTimeBuff()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.CheckTimeBuff_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> ClearMiniGameStartTime()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.ClearMiniGameStartTime_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> CompleteTimeQuest(int index)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.CompleteTimeQuest_Invoke
			{
				index = index,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// Sends gameId, not a dataId, together with the isUseGem flag. The proxy forwards both as
		/// passed and keeps no state between mini-game calls.
		/// </summary>
		public Task<int> ContinueMiniGame(int gameId, bool isUseGem)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.ContinueMiniGame_Invoke
			{
				gameId = gameId,
				isUseGem = isUseGem,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// BigInteger from System.Numerics lets bonusProceeds exceed the range of long. The value
		/// is placed into the payload as is.
		/// </summary>
		public Task<int> DoubleChance(BigInteger bonusProceeds)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.DoubleChance_Invoke
			{
				bonusProceeds = bonusProceeds,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<Tuple<int, GmLevel>> GetDefaultPermission()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.GetDefaultPermission_Invoke
			{
			};
			return SendRequestAndReceive<Tuple<int, GmLevel>>(__request);
		}

		/// <summary>
		/// Sends cachedVersion alongside dataId. The reply pairs an int with a byte array, which
		/// this proxy passes back without reading it.
		/// </summary>
		public Task<Tuple<int, byte[]>> GetMiniGameRankData(int dataId, int cachedVersion)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.GetMiniGameRankData_Invoke
			{
				dataId = dataId,
				cachedVersion = cachedVersion,
			};
			return SendRequestAndReceive<Tuple<int, byte[]>>(__request);
		}

		public Task<int> GiveFreeAdsReward()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.GiveFreeAdsReward_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// Puts two ints and a bool into the payload, and the reply comes back as a pair of ints.
		/// </summary>
		public Task<Tuple<int, int>> GiveQuizReward(int peopleDataId, int talkDataId, bool isCorrect)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.GiveQuizReward_Invoke
			{
				peopleDataId = peopleDataId,
				talkDataId = talkDataId,
				isCorrect = isCorrect,
			};
			return SendRequestAndReceive<Tuple<int, int>>(__request);
		}

		/// <summary>
		/// The second element of the reply is a BigInteger, the same arbitrary-size number type
		/// that DoubleChance sends, so the returned amount is not limited to the range of long.
		/// </summary>
		public Task<Tuple<int, BigInteger>> HarvestPlayBuilding(int siteIndex)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.HarvestPlayBuilding_Invoke
			{
				siteIndex = siteIndex,
			};
			return SendRequestAndReceive<Tuple<int, BigInteger>>(__request);
		}

		public Task<int> IncMiniGameReward(int gameId, int gem, int basicTicket, int specialTicket)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.IncMiniGameReward_Invoke
			{
				gameId = gameId,
				gem = gem,
				basicTicket = basicTicket,
				specialTicket = specialTicket,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> IncreaseTimeQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.IncreaseTimeQuest_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// Sends a shopProductId and gets back an int paired with a bool. The bool is Item2 of the
		/// tuple.
		/// </summary>
		public Task<Tuple<int, bool>> IsBillingAvailable(int shopProductId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.IsBillingAvailable_Invoke
			{
				shopProductId = shopProductId,
			};
			return SendRequestAndReceive<Tuple<int, bool>>(__request);
		}

		public Task<int> LogOut()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.LogOut_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> NextStepTutorial()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.NextStepTutorial_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> ReactWithTownPeople()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.ReactWithTownPeople_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> RefreshShopAdviser()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RefreshShopAdviser_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> RefreshShopBlueprint()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RefreshShopBlueprint_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// Sends localTime as the DateTime the caller supplies and albumMessage as a plain string.
		/// This proxy does not convert or adjust the time.
		/// </summary>
		public Task<int> RelocateTown(DateTime localTime, string albumMessage)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RelocateTown_Invoke
			{
				localTime = localTime,
				albumMessage = albumMessage,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> RemovePlayBuilding(int siteIndex)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RemovePlayBuilding_Invoke
			{
				siteIndex = siteIndex,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// This is the only public method here that returns a plain Task. It sends through
		/// SendRequestAndWait instead of SendRequestAndReceive, so awaiting it yields no value.
		/// </summary>
		public Task ReportClientLog(string log)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.ReportClientLog_Invoke
			{
				log = log,
			};
			return SendRequestAndWait(__request);
		}

		public Task<int> RequestPhoto(bool isShoot)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RequestPhoto_Invoke
			{
				isShoot = isShoot,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> RetireAdviser(int number)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RetireAdviser_Invoke
			{
				number = number,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// giftId is a long, unlike the int ids used elsewhere, and it goes into the payload
		/// unchanged.
		/// </summary>
		public Task<int> RewardGift(long giftId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RewardGift_Invoke
			{
				giftId = giftId,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> RewardGiftAll()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RewardGiftAll_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> RewardTimeQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RewardTimeQuest_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> RewardTownQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RewardTownQuest_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> SetNickname(string userName)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.SetNickname_Invoke
			{
				userName = userName,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// Takes one route index together with a townDataId. SwapTownRoute further down takes two
		/// indexes instead, and both methods forward their values without checks.
		/// </summary>
		public Task<int> SetTownRoute(int index, int townDataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.SetTownRoute_Invoke
			{
				index = index,
				townDataId = townDataId,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> SkipTutorial()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.SkipTutorial_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> StartCarnival(int carnivalDataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.StartCarnival_Invoke
			{
				carnivalDataId = carnivalDataId,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// StartMiniGame takes a dataId, while ContinueMiniGame and StopMiniGame take a gameId.
		/// This proxy sends each value as the caller passes it and does not relate one to the
		/// other.
		/// </summary>
		public Task<Tuple<int, int>> StartMiniGame(int dataId, bool isUseGem)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.StartMiniGame_Invoke
			{
				dataId = dataId,
				isUseGem = isUseGem,
			};
			return SendRequestAndReceive<Tuple<int, int>>(__request);
		}

		public Task<int> StopCarnival(int goalIndex, int tappingCount)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.StopCarnival_Invoke
			{
				goalIndex = goalIndex,
				tappingCount = tappingCount,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// Replies with an int and a MiniGameResult. It is the only method here whose tuple carries
		/// that type.
		/// </summary>
		public Task<Tuple<int, MiniGameResult>> StopMiniGame(int gameId, int score)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.StopMiniGame_Invoke
			{
				gameId = gameId,
				score = score,
			};
			return SendRequestAndReceive<Tuple<int, MiniGameResult>>(__request);
		}

		/// <summary>
		/// Sends both indexes in the order given. Nothing here checks that index0 and index1 differ
		/// or lie within any range.
		/// </summary>
		public Task<int> SwapTownRoute(int index0, int index1)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.SwapTownRoute_Invoke
			{
				index0 = index0,
				index1 = index1,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// Sends clientTicks as given. The reply is an int followed by two longs, read as Item1,
		/// Item2 and Item3.
		/// </summary>
		public Task<Tuple<int, long, long>> SyncTime(long clientTicks)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.SyncTime_Invoke
			{
				clientTicks = clientTicks,
			};
			return SendRequestAndReceive<Tuple<int, long, long>>(__request);
		}

		public Task<int> UnlockSite(int siteIndex, int dataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UnlockSite_Invoke
			{
				siteIndex = siteIndex,
				dataId = dataId,
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> UpdateShopAdviser()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UpdateShopAdviser_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> UpdateShopBlueprint()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UpdateShopBlueprint_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> UpdateShopQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UpdateShopQuest_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		public Task<int> UpdateTimeQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UpdateTimeQuest_Invoke
			{
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// This is the last awaitable method. The unitType enum value is copied into the payload
		/// together with siteIndex.
		/// </summary>
		public Task<int> UpgradePlayBuilding(int siteIndex, BuildingUpgradeUnitType unitType)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UpgradePlayBuilding_Invoke
			{
				siteIndex = siteIndex,
				unitType = unitType,
			};
			return SendRequestAndReceive<int>(__request);
		}

		/// <summary>
		/// The fire-and-forget versions start here. Each is an explicit IUser_NoReply
		/// implementation that builds the same payload as its awaitable counterpart above and then
		/// calls SendRequest. It returns nothing, so the caller gets neither a result value nor a
		/// task through which to observe an error.
		/// </summary>
		void IUser_NoReply.AcceptTimeQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AcceptTimeQuest_Invoke
			{
			};
			// No Task is created or returned on this path, so nothing in this class awaits a reply
			// for the call.
			SendRequest(__request);
		}

		void IUser_NoReply.AcceptTownQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AcceptTownQuest_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.AddPlayBuilding(int siteIndex, int dataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AddPlayBuilding_Invoke
			{
				siteIndex = siteIndex,
				dataId = dataId,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.AddTotemTimeBuff(int totemDataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AddTotemTimeBuff_Invoke
			{
				totemDataId = totemDataId,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.AddTownFlag(TownFlag flag)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AddTownFlag_Invoke
			{
				flag = flag,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.AgreeTerms(int version)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AgreeTerms_Invoke
			{
				version = version,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.AssignAdviser(int number, int peopleDataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AssignAdviser_Invoke
			{
				number = number,
				peopleDataId = peopleDataId,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.AssignTimeQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AssignTimeQuest_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.AssignTownQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.AssignTownQuest_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.BonusRewardCarnival(int goalIndex, int tappingCount)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BonusRewardCarnival_Invoke
			{
				goalIndex = goalIndex,
				tappingCount = tappingCount,
			};
			SendRequest(__request);
		}

		/// <summary>
		/// The awaitable BuyAdviserGacha returns a four-element tuple, which has no counterpart
		/// here. Whatever the receiver replies is not delivered to this caller.
		/// </summary>
		void IUser_NoReply.BuyAdviserGacha()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BuyAdviserGacha_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.BuyBlueprintGacha(BlueprintGachaType type)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BuyBlueprintGacha_Invoke
			{
				type = type,
			};
			SendRequest(__request);
		}

		/// <summary>
		/// Sends the receipt, currency and price exactly as the awaitable form does, but the int
		/// result that form returns is dropped.
		/// </summary>
		void IUser_NoReply.BuyIapPurchase(IapStore store, string receipt, string currency, decimal price, string fakeProductId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BuyIapPurchase_Invoke
			{
				store = store,
				receipt = receipt,
				currency = currency,
				price = price,
				fakeProductId = fakeProductId,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.BuyShopProduct(int id)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BuyShopProduct_Invoke
			{
				id = id,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.BuyTown(int townDataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.BuyTown_Invoke
			{
				townDataId = townDataId,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.CheckMaxProceeds(int siteIndex)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.CheckMaxProceeds_Invoke
			{
				siteIndex = siteIndex,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.CheckTimeBuff()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.CheckTimeBuff_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.ClearMiniGameStartTime()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.ClearMiniGameStartTime_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.CompleteTimeQuest(int index)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.CompleteTimeQuest_Invoke
			{
				index = index,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.ContinueMiniGame(int gameId, bool isUseGem)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.ContinueMiniGame_Invoke
			{
				gameId = gameId,
				isUseGem = isUseGem,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.DoubleChance(BigInteger bonusProceeds)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.DoubleChance_Invoke
			{
				bonusProceeds = bonusProceeds,
			};
			SendRequest(__request);
		}

		/// <summary>
		/// This is a getter sent without a reply, so the GmLevel value returned by the awaitable
		/// version cannot reach the caller through this method.
		/// </summary>
		void IUser_NoReply.GetDefaultPermission()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.GetDefaultPermission_Invoke
			{
			};
			SendRequest(__request);
		}

		/// <summary>
		/// Sends the same dataId and cachedVersion as the awaitable version, but the byte array
		/// from the reply is not returned.
		/// </summary>
		void IUser_NoReply.GetMiniGameRankData(int dataId, int cachedVersion)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.GetMiniGameRankData_Invoke
			{
				dataId = dataId,
				cachedVersion = cachedVersion,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.GiveFreeAdsReward()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.GiveFreeAdsReward_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.GiveQuizReward(int peopleDataId, int talkDataId, bool isCorrect)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.GiveQuizReward_Invoke
			{
				peopleDataId = peopleDataId,
				talkDataId = talkDataId,
				isCorrect = isCorrect,
			};
			SendRequest(__request);
		}

		/// <summary>
		/// The harvested BigInteger amount that the awaitable HarvestPlayBuilding returns is not
		/// available through this form.
		/// </summary>
		void IUser_NoReply.HarvestPlayBuilding(int siteIndex)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.HarvestPlayBuilding_Invoke
			{
				siteIndex = siteIndex,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.IncMiniGameReward(int gameId, int gem, int basicTicket, int specialTicket)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.IncMiniGameReward_Invoke
			{
				gameId = gameId,
				gem = gem,
				basicTicket = basicTicket,
				specialTicket = specialTicket,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.IncreaseTimeQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.IncreaseTimeQuest_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.IsBillingAvailable(int shopProductId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.IsBillingAvailable_Invoke
			{
				shopProductId = shopProductId,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.LogOut()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.LogOut_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.NextStepTutorial()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.NextStepTutorial_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.ReactWithTownPeople()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.ReactWithTownPeople_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.RefreshShopAdviser()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RefreshShopAdviser_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.RefreshShopBlueprint()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RefreshShopBlueprint_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.RelocateTown(DateTime localTime, string albumMessage)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RelocateTown_Invoke
			{
				localTime = localTime,
				albumMessage = albumMessage,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.RemovePlayBuilding(int siteIndex)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RemovePlayBuilding_Invoke
			{
				siteIndex = siteIndex,
			};
			SendRequest(__request);
		}

		/// <summary>
		/// The awaitable ReportClientLog already yields no value, and this form also drops the
		/// task. The caller therefore cannot tell when the log has been handled.
		/// </summary>
		void IUser_NoReply.ReportClientLog(string log)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.ReportClientLog_Invoke
			{
				log = log,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.RequestPhoto(bool isShoot)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RequestPhoto_Invoke
			{
				isShoot = isShoot,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.RetireAdviser(int number)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RetireAdviser_Invoke
			{
				number = number,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.RewardGift(long giftId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RewardGift_Invoke
			{
				giftId = giftId,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.RewardGiftAll()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RewardGiftAll_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.RewardTimeQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RewardTimeQuest_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.RewardTownQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.RewardTownQuest_Invoke
			{
			};
			SendRequest(__request);
		}

		/// <summary>
		/// Sends userName as given. Because there is no reply, the caller cannot see whether the
		/// name was accepted.
		/// </summary>
		void IUser_NoReply.SetNickname(string userName)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.SetNickname_Invoke
			{
				userName = userName,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.SetTownRoute(int index, int townDataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.SetTownRoute_Invoke
			{
				index = index,
				townDataId = townDataId,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.SkipTutorial()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.SkipTutorial_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.StartCarnival(int carnivalDataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.StartCarnival_Invoke
			{
				carnivalDataId = carnivalDataId,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.StartMiniGame(int dataId, bool isUseGem)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.StartMiniGame_Invoke
			{
				dataId = dataId,
				isUseGem = isUseGem,
			};
			SendRequest(__request);
		}

		/// <summary>
		/// Sends the same two fields as BonusRewardCarnival through a different payload type, and
		/// the int result of the awaitable form is not returned.
		/// </summary>
		void IUser_NoReply.StopCarnival(int goalIndex, int tappingCount)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.StopCarnival_Invoke
			{
				goalIndex = goalIndex,
				tappingCount = tappingCount,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.StopMiniGame(int gameId, int score)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.StopMiniGame_Invoke
			{
				gameId = gameId,
				score = score,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.SwapTownRoute(int index0, int index1)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.SwapTownRoute_Invoke
			{
				index0 = index0,
				index1 = index1,
			};
			SendRequest(__request);
		}

		/// <summary>
		/// Sends clientTicks but returns none of the three values that the awaitable SyncTime gives
		/// back.
		/// </summary>
		void IUser_NoReply.SyncTime(long clientTicks)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.SyncTime_Invoke
			{
				clientTicks = clientTicks,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.UnlockSite(int siteIndex, int dataId)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UnlockSite_Invoke
			{
				siteIndex = siteIndex,
				dataId = dataId,
			};
			SendRequest(__request);
		}

		void IUser_NoReply.UpdateShopAdviser()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UpdateShopAdviser_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.UpdateShopBlueprint()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UpdateShopBlueprint_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.UpdateShopQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UpdateShopQuest_Invoke
			{
			};
			SendRequest(__request);
		}

		void IUser_NoReply.UpdateTimeQuest()
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UpdateTimeQuest_Invoke
			{
			};
			SendRequest(__request);
		}

		/// <summary>
		/// This is the last no-reply method. It mirrors its awaitable counterpart field by field,
		/// as the others do, so adding a parameter to a payload needs the same assignment in both
		/// versions.
		/// </summary>
		void IUser_NoReply.UpgradePlayBuilding(int siteIndex, BuildingUpgradeUnitType unitType)
		{
			var __request = new RequestMessage();
			__request.InvokePayload = new IUser_PayloadTable.UpgradePlayBuilding_Invoke
			{
				siteIndex = siteIndex,
				unitType = unitType,
			};
			SendRequest(__request);
		}

	}

	#endregion
}
