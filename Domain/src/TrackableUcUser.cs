/*
 * Holds one user's saved state as 28 properties. Each setter can report the old and new value to
 * an attached tracker before it stores the new value, so callers can collect the changes made
 * since the tracker was attached. Protobuf serialization writes the properties under fixed field
 * numbers and leaves the tracker out. With no tracker attached, the setters only assign and
 * nothing is recorded. Clone copies the raw fields without a tracker, and the child-trackable
 * methods report no nested trackables.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;
using System.Numerics;
using TrackableData;

namespace Domain
{
	/// <summary>
	/// Protobuf identifies each property by the number in its ProtoMember attribute, 1 through 28,
	/// not by its name. Changing or reusing a number breaks reading data that was written under the
	/// old numbering.
	/// </summary>
	[ProtoBuf.ProtoContractAttribute()]
	public class TrackableUcUser : IUcUser, ITrackablePoco<IUcUser>
	{
		/// <summary>
		/// Only the matching property setters and Clone write these backing fields. Clone assigns
		/// them directly, so copying never reaches a tracker.
		/// </summary>
		private DateTime _RegisterTime;
		private DateTime _LastLoginTime;
		private DateTime _LastLogoutTime;
		private GmLevel _GmLevel;
		private string _UserName;
		/// <summary>
		/// BigInteger has no fixed range, so large gold amounts cannot wrap the way the long fields
		/// below can when unchecked arithmetic passes long.MaxValue.
		/// </summary>
		private BigInteger _Gold;
		private long _Gem;
		private long _Point;
		private long _BasicTicket;
		private long _SpecialTicket;
		private int _Chapter;
		private DateTime _ChapterStartTime;
		private int _ChapterPlayTimeAccum;
		private int _ChapterPlayTimeCur;
		private BigInteger _ChapterTotalProceeds;
		private int _CarnivalDataId;
		private int _AdviserGachaOpenCount;
		/// <summary>
		/// The three numbered product slots for each shop are separate fields with separate
		/// properties, so each slot is tracked on its own.
		/// </summary>
		private int _ShopAdviserProductId0;
		private int _ShopAdviserProductId1;
		private int _ShopAdviserProductId2;
		private int _ShopBlueprintProductId0;
		private int _ShopBlueprintProductId1;
		private int _ShopBlueprintProductId2;
		private TutorialStep _TutorialStep;
		private long _TotalGemUse;
		private int _TotalSpecialTicketUse;
		private int _TotalShopPromotionBuy;
		private int _TotalShopBlueprintBuy;

		/// <summary>
		/// Holds one PropertyInfo per tracked property, looked up once from the IUcUser interface
		/// by its name string. The setters pass these to the tracker as the key for a change. If a
		/// name string stops matching an interface property, GetProperty returns null and that
		/// property's changes are recorded under a null key.
		/// </summary>
		public static class PropertyTable
		{
			/// <summary>
			/// Reflects on IUcUser rather than this class, so the tracker keys describe the
			/// interface that ITrackablePoco is typed on.
			/// </summary>
			public static readonly PropertyInfo RegisterTime = typeof(IUcUser).GetProperty("RegisterTime");
			public static readonly PropertyInfo LastLoginTime = typeof(IUcUser).GetProperty("LastLoginTime");
			public static readonly PropertyInfo LastLogoutTime = typeof(IUcUser).GetProperty("LastLogoutTime");
			public static readonly PropertyInfo GmLevel = typeof(IUcUser).GetProperty("GmLevel");
			public static readonly PropertyInfo UserName = typeof(IUcUser).GetProperty("UserName");
			public static readonly PropertyInfo Gold = typeof(IUcUser).GetProperty("Gold");
			public static readonly PropertyInfo Gem = typeof(IUcUser).GetProperty("Gem");
			public static readonly PropertyInfo Point = typeof(IUcUser).GetProperty("Point");
			public static readonly PropertyInfo BasicTicket = typeof(IUcUser).GetProperty("BasicTicket");
			public static readonly PropertyInfo SpecialTicket = typeof(IUcUser).GetProperty("SpecialTicket");
			public static readonly PropertyInfo Chapter = typeof(IUcUser).GetProperty("Chapter");
			public static readonly PropertyInfo ChapterStartTime = typeof(IUcUser).GetProperty("ChapterStartTime");
			public static readonly PropertyInfo ChapterPlayTimeAccum = typeof(IUcUser).GetProperty("ChapterPlayTimeAccum");
			public static readonly PropertyInfo ChapterPlayTimeCur = typeof(IUcUser).GetProperty("ChapterPlayTimeCur");
			public static readonly PropertyInfo ChapterTotalProceeds = typeof(IUcUser).GetProperty("ChapterTotalProceeds");
			public static readonly PropertyInfo CarnivalDataId = typeof(IUcUser).GetProperty("CarnivalDataId");
			public static readonly PropertyInfo AdviserGachaOpenCount = typeof(IUcUser).GetProperty("AdviserGachaOpenCount");
			public static readonly PropertyInfo ShopAdviserProductId0 = typeof(IUcUser).GetProperty("ShopAdviserProductId0");
			public static readonly PropertyInfo ShopAdviserProductId1 = typeof(IUcUser).GetProperty("ShopAdviserProductId1");
			public static readonly PropertyInfo ShopAdviserProductId2 = typeof(IUcUser).GetProperty("ShopAdviserProductId2");
			public static readonly PropertyInfo ShopBlueprintProductId0 = typeof(IUcUser).GetProperty("ShopBlueprintProductId0");
			public static readonly PropertyInfo ShopBlueprintProductId1 = typeof(IUcUser).GetProperty("ShopBlueprintProductId1");
			public static readonly PropertyInfo ShopBlueprintProductId2 = typeof(IUcUser).GetProperty("ShopBlueprintProductId2");
			public static readonly PropertyInfo TutorialStep = typeof(IUcUser).GetProperty("TutorialStep");
			public static readonly PropertyInfo TotalGemUse = typeof(IUcUser).GetProperty("TotalGemUse");
			public static readonly PropertyInfo TotalSpecialTicketUse = typeof(IUcUser).GetProperty("TotalSpecialTicketUse");
			public static readonly PropertyInfo TotalShopPromotionBuy = typeof(IUcUser).GetProperty("TotalShopPromotionBuy");
			public static readonly PropertyInfo TotalShopBlueprintBuy = typeof(IUcUser).GetProperty("TotalShopBlueprintBuy");
		}

		/// <summary>
		/// IgnoreDataMember keeps the tracker out of data-contract serialization. Protobuf also
		/// skips it because it has no ProtoMember number. A deserialized instance therefore starts
		/// untracked until a tracker is assigned.
		/// </summary>
		[IgnoreDataMember]
		public IPocoTracker<IUcUser> Tracker
		{
			get;
			set;
		}

		/// <summary>
		/// Builds a new instance with every backing field copied through an object initializer, so
		/// no setter runs and no change is recorded. The copy's Tracker is left null, so later
		/// edits to the copy are untracked.
		/// </summary>
		public TrackableUcUser Clone()
		{
			return new TrackableUcUser { _RegisterTime = this._RegisterTime, _LastLoginTime = this._LastLoginTime, _LastLogoutTime = this._LastLogoutTime, _GmLevel = this._GmLevel, _UserName = this._UserName, _Gold = this._Gold, _Gem = this._Gem, _Point = this._Point, _BasicTicket = this._BasicTicket, _SpecialTicket = this._SpecialTicket, _Chapter = this._Chapter, _ChapterStartTime = this._ChapterStartTime, _ChapterPlayTimeAccum = this._ChapterPlayTimeAccum, _ChapterPlayTimeCur = this._ChapterPlayTimeCur, _ChapterTotalProceeds = this._ChapterTotalProceeds, _CarnivalDataId = this._CarnivalDataId, _AdviserGachaOpenCount = this._AdviserGachaOpenCount, _ShopAdviserProductId0 = this._ShopAdviserProductId0, _ShopAdviserProductId1 = this._ShopAdviserProductId1, _ShopAdviserProductId2 = this._ShopAdviserProductId2, _ShopBlueprintProductId0 = this._ShopBlueprintProductId0, _ShopBlueprintProductId1 = this._ShopBlueprintProductId1, _ShopBlueprintProductId2 = this._ShopBlueprintProductId2, _TutorialStep = this._TutorialStep, _TotalGemUse = this._TotalGemUse, _TotalSpecialTicketUse = this._TotalSpecialTicketUse, _TotalShopPromotionBuy = this._TotalShopPromotionBuy, _TotalShopBlueprintBuy = this._TotalShopBlueprintBuy };
		}

		[IgnoreDataMember]
		public bool Changed
		{
			get
			{
				// Reports false when no tracker is attached, even if properties were assigned,
				// because unattached setters record nothing.
				return Tracker != null && Tracker.HasChange;
			}
		}

		/// <summary>
		/// Lets generic tracking code read and assign the tracker through the non-generic
		/// interface, backed by the same auto-property.
		/// </summary>
		ITracker ITrackable.Tracker
		{
			get
			{
				return Tracker;
			}
			set
			{
				// The cast throws InvalidCastException for any tracker that is not an
				// IPocoTracker<IUcUser>. A null value passes through and detaches tracking.
				Tracker = (IPocoTracker<IUcUser>)value;
			}
		}

		ITracker<IUcUser> ITrackable<IUcUser>.Tracker
		{
			get
			{
				return Tracker;
			}
			set
			{
				Tracker = (IPocoTracker<IUcUser>)value;
			}
		}

		/// <summary>
		/// Satisfies the non-generic interface by returning the same untracked copy as the public
		/// Clone.
		/// </summary>
		ITrackable ITrackable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Returns null for every name because no property here holds a nested trackable. A name
		/// that is not a string throws InvalidCastException at the cast.
		/// </summary>
		public ITrackable GetChildTrackable(object name)
		{
			switch((String)name)
			{
			}
			return null;
		}

		public IEnumerable<KeyValuePair<object, ITrackable>> GetChildTrackables(bool changedOnly = false)
		{
			// Returns an empty sequence whatever changedOnly is, since the class has no child
			// trackables to list.
			return new KeyValuePair<object, ITrackable>[0];
		}

		[ProtoBuf.ProtoMemberAttribute(1)]
		public DateTime RegisterTime
		{
			get
			{
				return this._RegisterTime;
			}

			set
			{
				// DateTime equality compares ticks and ignores Kind, so the extra Kind check also
				// records a change when only Kind differs. For example, replacing a Local value
				// with a Utc value of the same ticks is tracked.
				if (Tracker != null && ((this.RegisterTime != value || this.RegisterTime.Kind != value.Kind)))
					Tracker.TrackSet(PropertyTable.RegisterTime, this._RegisterTime, value);
				// The tracker has already received the old value from the backing field, so the
				// assignment must come after the TrackSet call. Reversing the order would record
				// the new value as both old and new.
				this._RegisterTime = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(2)]
		public DateTime LastLoginTime
		{
			get
			{
				return this._LastLoginTime;
			}

			set
			{
				// Uses the same ticks-or-Kind test as RegisterTime, so a Kind-only change to the
				// login time is tracked as well.
				if (Tracker != null && ((this.LastLoginTime != value || this.LastLoginTime.Kind != value.Kind)))
					Tracker.TrackSet(PropertyTable.LastLoginTime, this._LastLoginTime, value);
				this._LastLoginTime = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(3)]
		public DateTime LastLogoutTime
		{
			get
			{
				return this._LastLogoutTime;
			}

			set
			{
				if (Tracker != null && ((this.LastLogoutTime != value || this.LastLogoutTime.Kind != value.Kind)))
					Tracker.TrackSet(PropertyTable.LastLogoutTime, this._LastLogoutTime, value);
				this._LastLogoutTime = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(4)]
		public GmLevel GmLevel
		{
			get
			{
				return this._GmLevel;
			}

			set
			{
				// A tracked change is recorded only when the level actually differs. Assigning the
				// current level again stores it without notifying the tracker.
				if (Tracker != null && this.GmLevel != value)
					Tracker.TrackSet(PropertyTable.GmLevel, this._GmLevel, value);
				this._GmLevel = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(5)]
		public string UserName
		{
			get
			{
				return this._UserName;
			}

			set
			{
				// String != compares contents, so assigning an equal string from another source
				// records nothing. Changing between null and the empty string counts as a change.
				if (Tracker != null && this.UserName != value)
					Tracker.TrackSet(PropertyTable.UserName, this._UserName, value);
				this._UserName = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(6)]
		public BigInteger Gold
		{
			get
			{
				return this._Gold;
			}

			set
			{
				// BigInteger != compares numeric value, so assigning an equal amount built by a
				// separate calculation records no change.
				if (Tracker != null && this.Gold != value)
					Tracker.TrackSet(PropertyTable.Gold, this._Gold, value);
				this._Gold = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(7)]
		public long Gem
		{
			get
			{
				return this._Gem;
			}

			set
			{
				// Example: with Gem at 100 and a tracker attached, setting 150 calls TrackSet(Gem,
				// 100, 150) and then stores 150. Setting 150 again skips the tracker.
				if (Tracker != null && this.Gem != value)
					Tracker.TrackSet(PropertyTable.Gem, this._Gem, value);
				this._Gem = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(8)]
		public long Point
		{
			get
			{
				return this._Point;
			}

			set
			{
				if (Tracker != null && this.Point != value)
					Tracker.TrackSet(PropertyTable.Point, this._Point, value);
				this._Point = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(9)]
		public long BasicTicket
		{
			get
			{
				return this._BasicTicket;
			}

			set
			{
				if (Tracker != null && this.BasicTicket != value)
					Tracker.TrackSet(PropertyTable.BasicTicket, this._BasicTicket, value);
				this._BasicTicket = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(10)]
		public long SpecialTicket
		{
			get
			{
				return this._SpecialTicket;
			}

			set
			{
				if (Tracker != null && this.SpecialTicket != value)
					Tracker.TrackSet(PropertyTable.SpecialTicket, this._SpecialTicket, value);
				this._SpecialTicket = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(11)]
		public int Chapter
		{
			get
			{
				return this._Chapter;
			}

			set
			{
				// Each assignment reports the previous chapter number as the old value, so the
				// tracker can see the step from one chapter to the next.
				if (Tracker != null && this.Chapter != value)
					Tracker.TrackSet(PropertyTable.Chapter, this._Chapter, value);
				this._Chapter = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(12)]
		public DateTime ChapterStartTime
		{
			get
			{
				return this._ChapterStartTime;
			}

			set
			{
				// The ticks-or-Kind comparison applies here too, so resetting the chapter start to
				// the same instant in a different Kind is still reported.
				if (Tracker != null && ((this.ChapterStartTime != value || this.ChapterStartTime.Kind != value.Kind)))
					Tracker.TrackSet(PropertyTable.ChapterStartTime, this._ChapterStartTime, value);
				this._ChapterStartTime = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(13)]
		public int ChapterPlayTimeAccum
		{
			get
			{
				return this._ChapterPlayTimeAccum;
			}

			set
			{
				if (Tracker != null && this.ChapterPlayTimeAccum != value)
					Tracker.TrackSet(PropertyTable.ChapterPlayTimeAccum, this._ChapterPlayTimeAccum, value);
				this._ChapterPlayTimeAccum = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(14)]
		public int ChapterPlayTimeCur
		{
			get
			{
				return this._ChapterPlayTimeCur;
			}

			set
			{
				if (Tracker != null && this.ChapterPlayTimeCur != value)
					Tracker.TrackSet(PropertyTable.ChapterPlayTimeCur, this._ChapterPlayTimeCur, value);
				this._ChapterPlayTimeCur = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(15)]
		public BigInteger ChapterTotalProceeds
		{
			get
			{
				return this._ChapterTotalProceeds;
			}

			set
			{
				// Tracked the same way as Gold. An unchanged total produces no tracker entry even
				// when the setter is called every frame or tick.
				if (Tracker != null && this.ChapterTotalProceeds != value)
					Tracker.TrackSet(PropertyTable.ChapterTotalProceeds, this._ChapterTotalProceeds, value);
				this._ChapterTotalProceeds = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(16)]
		public int CarnivalDataId
		{
			get
			{
				return this._CarnivalDataId;
			}

			set
			{
				if (Tracker != null && this.CarnivalDataId != value)
					Tracker.TrackSet(PropertyTable.CarnivalDataId, this._CarnivalDataId, value);
				this._CarnivalDataId = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(17)]
		public int AdviserGachaOpenCount
		{
			get
			{
				return this._AdviserGachaOpenCount;
			}

			set
			{
				if (Tracker != null && this.AdviserGachaOpenCount != value)
					Tracker.TrackSet(PropertyTable.AdviserGachaOpenCount, this._AdviserGachaOpenCount, value);
				this._AdviserGachaOpenCount = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(18)]
		public int ShopAdviserProductId0
		{
			get
			{
				return this._ShopAdviserProductId0;
			}

			set
			{
				// Each slot reports its own change, so replacing all three product ids produces
				// three separate TrackSet calls keyed by three different PropertyInfo entries.
				if (Tracker != null && this.ShopAdviserProductId0 != value)
					Tracker.TrackSet(PropertyTable.ShopAdviserProductId0, this._ShopAdviserProductId0, value);
				this._ShopAdviserProductId0 = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(19)]
		public int ShopAdviserProductId1
		{
			get
			{
				return this._ShopAdviserProductId1;
			}

			set
			{
				if (Tracker != null && this.ShopAdviserProductId1 != value)
					Tracker.TrackSet(PropertyTable.ShopAdviserProductId1, this._ShopAdviserProductId1, value);
				this._ShopAdviserProductId1 = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(20)]
		public int ShopAdviserProductId2
		{
			get
			{
				return this._ShopAdviserProductId2;
			}

			set
			{
				if (Tracker != null && this.ShopAdviserProductId2 != value)
					Tracker.TrackSet(PropertyTable.ShopAdviserProductId2, this._ShopAdviserProductId2, value);
				this._ShopAdviserProductId2 = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(21)]
		public int ShopBlueprintProductId0
		{
			get
			{
				return this._ShopBlueprintProductId0;
			}

			set
			{
				if (Tracker != null && this.ShopBlueprintProductId0 != value)
					Tracker.TrackSet(PropertyTable.ShopBlueprintProductId0, this._ShopBlueprintProductId0, value);
				this._ShopBlueprintProductId0 = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(22)]
		public int ShopBlueprintProductId1
		{
			get
			{
				return this._ShopBlueprintProductId1;
			}

			set
			{
				if (Tracker != null && this.ShopBlueprintProductId1 != value)
					Tracker.TrackSet(PropertyTable.ShopBlueprintProductId1, this._ShopBlueprintProductId1, value);
				this._ShopBlueprintProductId1 = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(23)]
		public int ShopBlueprintProductId2
		{
			get
			{
				return this._ShopBlueprintProductId2;
			}

			set
			{
				if (Tracker != null && this.ShopBlueprintProductId2 != value)
					Tracker.TrackSet(PropertyTable.ShopBlueprintProductId2, this._ShopBlueprintProductId2, value);
				this._ShopBlueprintProductId2 = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(24)]
		public TutorialStep TutorialStep
		{
			get
			{
				return this._TutorialStep;
			}

			set
			{
				// The comparison uses != on the TutorialStep type, so whether an advance is
				// recorded depends on that type's equality.
				if (Tracker != null && this.TutorialStep != value)
					Tracker.TrackSet(PropertyTable.TutorialStep, this._TutorialStep, value);
				this._TutorialStep = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(25)]
		public long TotalGemUse
		{
			get
			{
				return this._TotalGemUse;
			}

			set
			{
				// This total is a long, while the other use and buy totals below are int, so those
				// overflow sooner under unchecked arithmetic.
				if (Tracker != null && this.TotalGemUse != value)
					Tracker.TrackSet(PropertyTable.TotalGemUse, this._TotalGemUse, value);
				this._TotalGemUse = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(26)]
		public int TotalSpecialTicketUse
		{
			get
			{
				return this._TotalSpecialTicketUse;
			}

			set
			{
				if (Tracker != null && this.TotalSpecialTicketUse != value)
					Tracker.TrackSet(PropertyTable.TotalSpecialTicketUse, this._TotalSpecialTicketUse, value);
				this._TotalSpecialTicketUse = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(27)]
		public int TotalShopPromotionBuy
		{
			get
			{
				return this._TotalShopPromotionBuy;
			}

			set
			{
				if (Tracker != null && this.TotalShopPromotionBuy != value)
					Tracker.TrackSet(PropertyTable.TotalShopPromotionBuy, this._TotalShopPromotionBuy, value);
				this._TotalShopPromotionBuy = value;
			}
		}

		[ProtoBuf.ProtoMemberAttribute(28)]
		public int TotalShopBlueprintBuy
		{
			get
			{
				return this._TotalShopBlueprintBuy;
			}

			set
			{
				// Like every setter here, this property is tracked only while a tracker is
				// attached. Values assigned before attaching are never reported.
				if (Tracker != null && this.TotalShopBlueprintBuy != value)
					Tracker.TrackSet(PropertyTable.TotalShopBlueprintBuy, this._TotalShopBlueprintBuy, value);
				this._TotalShopBlueprintBuy = value;
			}
		}
	}
}
