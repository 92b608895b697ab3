/*
 * Pairs each IUser request payload with its reply payload and declares both sides as protobuf
 * message classes nested in one static class. GetPayloadTypes builds a fresh two-column Type
 * array: column 0 holds an Invoke class and column 1 holds the matching Return class, or null for
 * ReportClientLog. Each Invoke class carries one method's arguments as public fields with fixed
 * ProtoMember tags. Each Return class carries the result in a single field v at tag 1, which its
 * Value property hands out as object. Every class reports IUser from GetInterfaceType. The table
 * names the nested classes through typeof, so removing or renaming a class without editing its row
 * stops the build.
 */
using System;
using System.Collections.Generic;
using Akka.Interfaced;
using Domain;

namespace Domain
{
    #region PayloadTable
    /// <summary>
    /// The Akka.Interfaced PayloadTable attribute ties this class to the IUser interface and marks
    /// it with PayloadTableKind.Request, so the rows describe IUser's request/reply pairs.
    /// </summary>
    [Akka.Interfaced.PayloadTable(typeof(IUser), PayloadTableKind.Request)]
    public static class IUser_PayloadTable
    {
        /// <summary>
        /// Allocates and returns a new 58-by-2 array on every call, so a caller that overwrites a
        /// cell cannot affect later callers. GetLength(0) gives the row count, and row i pairs
        /// [i,0] with [i,1]. For example, [2,0] is AddPlayBuilding_Invoke and [2,1] is
        /// AddPlayBuilding_Return. Adding a method means adding both nested classes and one row
        /// here.
        /// </summary>
        public static Type[,] GetPayloadTypes()
        {
            // Each braced pair is one row, and the leading commas start the rows after the first.
            // The ReportClientLog row has null in column 1, so code that walks the table must test
            // column 1 for null before using it as a Type. In every other row, column 1 is the
            // Return class that shares the Invoke class's prefix.
            return new Type[,] {
                { typeof(AcceptTimeQuest_Invoke), typeof(AcceptTimeQuest_Return) }
                , { typeof(AcceptTownQuest_Invoke), typeof(AcceptTownQuest_Return) }
                , { typeof(AddPlayBuilding_Invoke), typeof(AddPlayBuilding_Return) }
                , { typeof(AddTotemTimeBuff_Invoke), typeof(AddTotemTimeBuff_Return) }
                , { typeof(AddTownFlag_Invoke), typeof(AddTownFlag_Return) }
                , { typeof(AgreeTerms_Invoke), typeof(AgreeTerms_Return) }
                , { typeof(AssignAdviser_Invoke), typeof(AssignAdviser_Return) }
                , { typeof(AssignTimeQuest_Invoke), typeof(AssignTimeQuest_Return) }
                , { typeof(AssignTownQuest_Invoke), typeof(AssignTownQuest_Return) }
                , { typeof(BonusRewardCarnival_Invoke), typeof(BonusRewardCarnival_Return) }
                , { typeof(BuyAdviserGacha_Invoke), typeof(BuyAdviserGacha_Return) }
                , { typeof(BuyBlueprintGacha_Invoke), typeof(BuyBlueprintGacha_Return) }
                , { typeof(BuyIapPurchase_Invoke), typeof(BuyIapPurchase_Return) }
                , { typeof(BuyShopProduct_Invoke), typeof(BuyShopProduct_Return) }
                , { typeof(BuyTown_Invoke), typeof(BuyTown_Return) }
                , { typeof(CheckMaxProceeds_Invoke), typeof(CheckMaxProceeds_Return) }
                , { typeof(CheckTimeBuff_Invoke), typeof(CheckTimeBuff_Return) }
                , { typeof(ClearMiniGameStartTime_Invoke), typeof(ClearMiniGameStartTime_Return) }
                , { typeof(CompleteTimeQuest_Invoke), typeof(CompleteTimeQuest_Return) }
                , { typeof(ContinueMiniGame_Invoke), typeof(ContinueMiniGame_Return) }
                , { typeof(DoubleChance_Invoke), typeof(DoubleChance_Return) }
                , { typeof(GetDefaultPermission_Invoke), typeof(GetDefaultPermission_Return) }
                , { typeof(GetMiniGameRankData_Invoke), typeof(GetMiniGameRankData_Return) }
                , { typeof(GiveFreeAdsReward_Invoke), typeof(GiveFreeAdsReward_Return) }
                , { typeof(GiveQuizReward_Invoke), typeof(GiveQuizReward_Return) }
                , { typeof(HarvestPlayBuilding_Invoke), typeof(HarvestPlayBuilding_Return) }
                , { typeof(IncMiniGameReward_Invoke), typeof(IncMiniGameReward_Return) }
                , { typeof(IncreaseTimeQuest_Invoke), typeof(IncreaseTimeQuest_Return) }
                , { typeof(IsBillingAvailable_Invoke), typeof(IsBillingAvailable_Return) }
                , { typeof(LogOut_Invoke), typeof(LogOut_Return) }
                , { typeof(NextStepTutorial_Invoke), typeof(NextStepTutorial_Return) }
                , { typeof(ReactWithTownPeople_Invoke), typeof(ReactWithTownPeople_Return) }
                , { typeof(RefreshShopAdviser_Invoke), typeof(RefreshShopAdviser_Return) }
                , { typeof(RefreshShopBlueprint_Invoke), typeof(RefreshShopBlueprint_Return) }
                , { typeof(RelocateTown_Invoke), typeof(RelocateTown_Return) }
                , { typeof(RemovePlayBuilding_Invoke), typeof(RemovePlayBuilding_Return) }
                , { typeof(ReportClientLog_Invoke), null }
                , { typeof(RequestPhoto_Invoke), typeof(RequestPhoto_Return) }
                , { typeof(RetireAdviser_Invoke), typeof(RetireAdviser_Return) }
                , { typeof(RewardGift_Invoke), typeof(RewardGift_Return) }
                , { typeof(RewardGiftAll_Invoke), typeof(RewardGiftAll_Return) }
                , { typeof(RewardTimeQuest_Invoke), typeof(RewardTimeQuest_Return) }
                , { typeof(RewardTownQuest_Invoke), typeof(RewardTownQuest_Return) }
                , { typeof(SetNickname_Invoke), typeof(SetNickname_Return) }
                , { typeof(SetTownRoute_Invoke), typeof(SetTownRoute_Return) }
                , { typeof(SkipTutorial_Invoke), typeof(SkipTutorial_Return) }
                , { typeof(StartCarnival_Invoke), typeof(StartCarnival_Return) }
                , { typeof(StartMiniGame_Invoke), typeof(StartMiniGame_Return) }
                , { typeof(StopCarnival_Invoke), typeof(StopCarnival_Return) }
                , { typeof(StopMiniGame_Invoke), typeof(StopMiniGame_Return) }
                , { typeof(SwapTownRoute_Invoke), typeof(SwapTownRoute_Return) }
                , { typeof(SyncTime_Invoke), typeof(SyncTime_Return) }
                , { typeof(UnlockSite_Invoke), typeof(UnlockSite_Return) }
                , { typeof(UpdateShopAdviser_Invoke), typeof(UpdateShopAdviser_Return) }
                , { typeof(UpdateShopBlueprint_Invoke), typeof(UpdateShopBlueprint_Return) }
                , { typeof(UpdateShopQuest_Invoke), typeof(UpdateShopQuest_Return) }
                , { typeof(UpdateTimeQuest_Invoke), typeof(UpdateTimeQuest_Return) }
                , { typeof(UpgradePlayBuilding_Invoke), typeof(UpgradePlayBuilding_Return) }
            };
        }

        /// <summary>
        /// Request for AcceptTimeQuest, with no argument fields. A ProtoContract with no
        /// ProtoMember fields serializes to an empty message, so only the payload's type
        /// distinguishes this request from the other empty ones.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AcceptTimeQuest_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Returns the constant typeof(IUser), the same value every payload class in this table
            /// returns.
            /// </summary>
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to AcceptTimeQuest. It holds one int, and if the field was never set, v stays 0,
        /// so Value yields a boxed 0.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AcceptTimeQuest_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Tag 1 is the protobuf field number on the wire. The field name can change freely,
            /// but changing the number breaks exchange with peers that still use 1.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            /// <summary>
            /// Boxes v on every read, so two reads produce separate objects. Compare the results
            /// with Equals rather than by reference.
            /// </summary>
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for AcceptTownQuest, shaped like AcceptTimeQuest_Invoke: no fields and an empty
        /// encoded body.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AcceptTownQuest_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to AcceptTownQuest, carrying a single int at tag 1 like the other plain Return
        /// classes.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AcceptTownQuest_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for AddPlayBuilding with two int arguments. Like every Invoke here, its tags run
        /// 1, 2, … in declaration order, but the tag numbers decide the wire layout, not the field
        /// order.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AddPlayBuilding_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. The same name and tag appear in CheckMaxProceeds, HarvestPlayBuilding,
            /// RemovePlayBuilding, UnlockSite and UpgradePlayBuilding.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int siteIndex;
            /// <summary>
            /// Tag 2. If never assigned, it serializes as default 0.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int dataId;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to AddPlayBuilding. Its Value is a boxed Int32 that callers unbox with (int).
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AddPlayBuilding_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for AddTotemTimeBuff with a single int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AddTotemTimeBuff_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. An unassigned value is 0.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int totemDataId;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to AddTotemTimeBuff, a single int in v.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AddTotemTimeBuff_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for AddTownFlag, whose only argument has type TownFlag rather than a primitive.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AddTownFlag_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. An unassigned value is default(TownFlag).
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public TownFlag flag;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to AddTownFlag, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AddTownFlag_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for AgreeTerms with one int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AgreeTerms_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, a plain 32-bit int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int version;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to AgreeTerms, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AgreeTerms_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for AssignAdviser with two int arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AssignAdviser_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. RetireAdviser_Invoke uses the same name at the same tag.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int number;
            /// <summary>
            /// Tag 2. GiveQuizReward_Invoke uses this name at tag 1, so the tag for a name is not
            /// shared across requests.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int peopleDataId;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to AssignAdviser, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AssignAdviser_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for AssignTimeQuest with no arguments, encoded as an empty message.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AssignTimeQuest_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to AssignTimeQuest, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AssignTimeQuest_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for AssignTownQuest with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AssignTownQuest_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to AssignTownQuest, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class AssignTownQuest_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for BonusRewardCarnival. StopCarnival_Invoke has the same two fields at the same
        /// tags, so a value copied field by field between them keeps its meaning on the wire.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BonusRewardCarnival_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int goalIndex;
            /// <summary>
            /// Tag 2, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int tappingCount;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to BonusRewardCarnival, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BonusRewardCarnival_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for BuyAdviserGacha with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BuyAdviserGacha_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to BuyAdviserGacha. It is one of the Return classes whose v is a Tuple rather than
        /// a bare int, and in every such Tuple here Item1 is an int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BuyAdviserGacha_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// System.Tuple is immutable, so a changed result needs a new Tuple. v is a reference
            /// and stays null if never assigned; Value then returns null instead of a boxed value.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,int,bool,bool> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            /// <summary>
            /// Returns the Tuple reference itself, without boxing or copying, so every read yields
            /// the same object.
            /// </summary>
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for BuyBlueprintGacha, taking a BlueprintGachaType argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BuyBlueprintGacha_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. An unassigned value is default(BlueprintGachaType).
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public BlueprintGachaType type;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to BuyBlueprintGacha. v has the same Tuple type as BuyShopProduct_Return's v, so
        /// the same cast works on either Value.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BuyBlueprintGacha_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Item2 is a List that the Tuple holds by reference. A caller that adds to it through
            /// Value changes the list inside this payload, and the list may be null or empty.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,System.Collections.Generic.List<BlueprintGachaResult>> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for BuyIapPurchase, the request with the most arguments: five fields tagged 1 to
        /// 5.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BuyIapPurchase_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. An unassigned value is default(IapStore).
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public IapStore store;
            /// <summary>
            /// Tag 2. A string that stays null if never assigned.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public string receipt;
            /// <summary>
            /// Tag 3. A string that stays null if never assigned.
            /// </summary>
            [global::ProtoBuf.ProtoMember(3)] public string currency;
            /// <summary>
            /// Tag 4. decimal keeps base-10 digits exactly, so a price such as 0.99 does not pick
            /// up binary rounding the way double would.
            /// </summary>
            [global::ProtoBuf.ProtoMember(4)] public decimal price;
            /// <summary>
            /// Tag 5. A string that stays null if never assigned.
            /// </summary>
            [global::ProtoBuf.ProtoMember(5)] public string fakeProductId;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to BuyIapPurchase, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BuyIapPurchase_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for BuyShopProduct with one int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BuyShopProduct_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, an int named id.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int id;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to BuyShopProduct, sharing its Tuple shape with BuyBlueprintGacha_Return.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BuyShopProduct_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Item2 is a shared List reference, so the same mutation and null rules apply as for
            /// BuyBlueprintGacha_Return.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,System.Collections.Generic.List<BlueprintGachaResult>> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for BuyTown with one int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BuyTown_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. SetTownRoute_Invoke uses the same name at tag 2.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int townDataId;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to BuyTown, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class BuyTown_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for CheckMaxProceeds with one int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class CheckMaxProceeds_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, the same name and tag used by the other site-based requests.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int siteIndex;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to CheckMaxProceeds, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class CheckMaxProceeds_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for CheckTimeBuff with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class CheckTimeBuff_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to CheckTimeBuff, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class CheckTimeBuff_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for ClearMiniGameStartTime with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class ClearMiniGameStartTime_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to ClearMiniGameStartTime, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class ClearMiniGameStartTime_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for CompleteTimeQuest with one int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class CompleteTimeQuest_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int index;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to CompleteTimeQuest, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class CompleteTimeQuest_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for ContinueMiniGame. It shares isUseGem at tag 2 with StartMiniGame_Invoke, but
        /// its tag 1 field is gameId rather than dataId.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class ContinueMiniGame_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. IncMiniGameReward_Invoke and StopMiniGame_Invoke use the same name at the
            /// same tag.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int gameId;
            /// <summary>
            /// Tag 2. An unassigned bool is false.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public bool isUseGem;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to ContinueMiniGame, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class ContinueMiniGame_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for DoubleChance, the only Invoke whose argument is a
        /// System.Numerics.BigInteger.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class DoubleChance_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. BigInteger has no fixed width, so values beyond long's range do not overflow.
            /// It is a struct whose default is zero.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public System.Numerics.BigInteger bonusProceeds;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to DoubleChance, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class DoubleChance_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for GetDefaultPermission with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class GetDefaultPermission_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to GetDefaultPermission. Item2 has type GmLevel.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class GetDefaultPermission_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Tag 1. It stays null if never assigned, and Value then returns null.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,GmLevel> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for GetMiniGameRankData with two int arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class GetMiniGameRankData_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int dataId;
            /// <summary>
            /// Tag 2, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int cachedVersion;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to GetMiniGameRankData. Item2 is raw bytes whose layout this class does not
        /// define.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class GetMiniGameRankData_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// The byte array is held by reference, so writes through Value alter the payload's
            /// data. Item2 may be null or zero-length.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,byte[]> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for GiveFreeAdsReward with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class GiveFreeAdsReward_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to GiveFreeAdsReward, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class GiveFreeAdsReward_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for GiveQuizReward with three arguments tagged 1 to 3.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class GiveQuizReward_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int peopleDataId;
            /// <summary>
            /// Tag 2, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int talkDataId;
            /// <summary>
            /// Tag 3. An unassigned bool is false.
            /// </summary>
            [global::ProtoBuf.ProtoMember(3)] public bool isCorrect;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to GiveQuizReward. It has the same Tuple&lt;int,int&gt; shape as
        /// StartMiniGame_Return.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class GiveQuizReward_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Tag 1. Item1 and Item2 are read-only once the Tuple is built.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,int> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for HarvestPlayBuilding with one int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class HarvestPlayBuilding_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, the shared site field.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int siteIndex;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to HarvestPlayBuilding. Item2 is a BigInteger, which matches the type of
        /// DoubleChance_Invoke's argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class HarvestPlayBuilding_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Tag 1. It stays null if never assigned.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,System.Numerics.BigInteger> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for IncMiniGameReward with four int arguments tagged 1 to 4.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class IncMiniGameReward_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, the same name used by ContinueMiniGame and StopMiniGame.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int gameId;
            /// <summary>
            /// Tag 2, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int gem;
            /// <summary>
            /// Tag 3, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(3)] public int basicTicket;
            /// <summary>
            /// Tag 4, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(4)] public int specialTicket;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to IncMiniGameReward, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class IncMiniGameReward_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for IncreaseTimeQuest with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class IncreaseTimeQuest_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to IncreaseTimeQuest, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class IncreaseTimeQuest_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for IsBillingAvailable with one int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class IsBillingAvailable_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int shopProductId;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to IsBillingAvailable, with a bool as Item2.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class IsBillingAvailable_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Tag 1. It stays null if never assigned.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,bool> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for LogOut with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class LogOut_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to LogOut, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class LogOut_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for NextStepTutorial with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class NextStepTutorial_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to NextStepTutorial, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class NextStepTutorial_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for ReactWithTownPeople with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class ReactWithTownPeople_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to ReactWithTownPeople, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class ReactWithTownPeople_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for RefreshShopAdviser with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RefreshShopAdviser_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to RefreshShopAdviser, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RefreshShopAdviser_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for RefreshShopBlueprint with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RefreshShopBlueprint_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to RefreshShopBlueprint, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RefreshShopBlueprint_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for RelocateTown, the only Invoke carrying a DateTime.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RelocateTown_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. DateTime is a struct, so an unassigned value is DateTime.MinValue rather than
            /// null.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public DateTime localTime;
            /// <summary>
            /// Tag 2. A string that stays null if never assigned.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public string albumMessage;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to RelocateTown, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RelocateTown_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for RemovePlayBuilding with one int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RemovePlayBuilding_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, the shared site field.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int siteIndex;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to RemovePlayBuilding, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RemovePlayBuilding_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for ReportClientLog. Its table row pairs it with null, and no
        /// ReportClientLog_Return class is declared alongside it.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class ReportClientLog_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. A string that stays null if never assigned.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public string log;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Request for RequestPhoto with one bool argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RequestPhoto_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. An unassigned bool is false.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public bool isShoot;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to RequestPhoto, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RequestPhoto_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for RetireAdviser with one int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RetireAdviser_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, the same name and tag as in AssignAdviser_Invoke.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int number;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to RetireAdviser, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RetireAdviser_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for RewardGift. Its id is a long, unlike the int identifiers used elsewhere in
        /// this table.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RewardGift_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. A 64-bit value, so ids above int.MaxValue (2147483647) fit without
            /// truncation.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public long giftId;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to RewardGift, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RewardGift_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for RewardGiftAll, which takes no argument, unlike RewardGift.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RewardGiftAll_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to RewardGiftAll, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RewardGiftAll_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for RewardTimeQuest with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RewardTimeQuest_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to RewardTimeQuest, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RewardTimeQuest_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for RewardTownQuest with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RewardTownQuest_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to RewardTownQuest, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class RewardTownQuest_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for SetNickname with one string argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class SetNickname_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. A string that stays null if never assigned.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public string userName;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to SetNickname, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class SetNickname_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for SetTownRoute with two int arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class SetTownRoute_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int index;
            /// <summary>
            /// Tag 2. BuyTown_Invoke carries this name at tag 1 instead.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int townDataId;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to SetTownRoute, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class SetTownRoute_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for SkipTutorial with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class SkipTutorial_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to SkipTutorial, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class SkipTutorial_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for StartCarnival with one int argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class StartCarnival_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int carnivalDataId;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to StartCarnival, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class StartCarnival_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for StartMiniGame, with an int argument and a bool argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class StartMiniGame_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1. ContinueMiniGame_Invoke puts gameId at this tag instead.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int dataId;
            /// <summary>
            /// Tag 2. An unassigned bool is false.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public bool isUseGem;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to StartMiniGame, with the same Tuple&lt;int,int&gt; shape as
        /// GiveQuizReward_Return.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class StartMiniGame_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Tag 1. It stays null if never assigned.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,int> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for StopCarnival, with the same fields and tags as BonusRewardCarnival_Invoke.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class StopCarnival_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int goalIndex;
            /// <summary>
            /// Tag 2, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int tappingCount;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to StopCarnival, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class StopCarnival_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for StopMiniGame with two int arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class StopMiniGame_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, the shared gameId field.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int gameId;
            /// <summary>
            /// Tag 2, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int score;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to StopMiniGame. Item2 has type MiniGameResult.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class StopMiniGame_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Tag 1. It stays null if never assigned, and Value then returns null.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,MiniGameResult> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for SwapTownRoute with two int arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class SwapTownRoute_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int index0;
            /// <summary>
            /// Tag 2, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int index1;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to SwapTownRoute, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class SwapTownRoute_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for SyncTime with one long argument.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class SyncTime_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, a 64-bit value.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public long clientTicks;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to SyncTime, the only Return whose Tuple has three items, with two longs after the
        /// int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class SyncTime_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Tag 1. It stays null if never assigned.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public Tuple<int,long,long> v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for UnlockSite, with the same two int fields at the same tags as
        /// AddPlayBuilding_Invoke.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UnlockSite_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, the shared site field.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int siteIndex;
            /// <summary>
            /// Tag 2, an int.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public int dataId;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to UnlockSite, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UnlockSite_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for UpdateShopAdviser with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UpdateShopAdviser_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to UpdateShopAdviser, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UpdateShopAdviser_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for UpdateShopBlueprint with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UpdateShopBlueprint_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to UpdateShopBlueprint, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UpdateShopBlueprint_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for UpdateShopQuest with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UpdateShopQuest_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to UpdateShopQuest, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UpdateShopQuest_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for UpdateTimeQuest with no arguments.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UpdateTimeQuest_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to UpdateTimeQuest, a single int.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UpdateTimeQuest_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }

        /// <summary>
        /// Request for UpgradePlayBuilding, the last row of the table: an int site field plus a
        /// BuildingUpgradeUnitType.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UpgradePlayBuilding_Invoke : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IAsyncInvokable
        {
            /// <summary>
            /// Tag 1, the shared site field.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int siteIndex;
            /// <summary>
            /// Tag 2. An unassigned value is default(BuildingUpgradeUnitType).
            /// </summary>
            [global::ProtoBuf.ProtoMember(2)] public BuildingUpgradeUnitType unitType;
            public Type GetInterfaceType() { return typeof(IUser); }
            public Akka.Interfaced.Task<Akka.Interfaced.IValueGetable> InvokeAsync(object __target)
            {
                return null;
            }
        }

        /// <summary>
        /// Reply to UpgradePlayBuilding, a single int, closing the table's pairs.
        /// </summary>
        [global::ProtoBuf.ProtoContract]
        [TypeAlias.TypeAlias]
        public class UpgradePlayBuilding_Return : Akka.Interfaced.IInterfacedPayload, Akka.Interfaced.IValueGetable
        {
            /// <summary>
            /// Tag 1, the same field layout as every other plain Return class.
            /// </summary>
            [global::ProtoBuf.ProtoMember(1)] public int v;
            public Type GetInterfaceType() { return typeof(IUser); }
            public object Value { get { return v; } }
        }
    }
    #endregion PayloadTable
}
