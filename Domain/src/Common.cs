/*
 * Converts the change sets of tracked user and play-town records to and from protobuf-serializable
 * surrogates. It also defines a play-town record whose setters report each real change to an
 * attached tracker. TrackableUcPlayTown's setters pass the property, old value and new value to an
 * IPocoTracker, keyed by the PropertyInfo entries of its PropertyTable. Each surrogate's first
 * Convert reads a TrackablePocoTracker's ChangeMap and fills one EnvelopedObject per changed
 * property, matched by property name. The second Convert turns every non-null envelope back into
 * an entry of a new tracker's ChangeMap. Only new values are copied, so the switch names must
 * match the PropertyInfo names and each field type must match the boxed value's type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections;
using ProtoBuf;
using System.Reflection;
using System.Numerics;
using TrackableData;
using TrackableData.Protobuf;

namespace Domain
{
    /// <summary>
    /// Wire form of a TrackablePocoTracker&lt;IUcUser&gt;: each field holds one property's new
    /// value, and a null field means that property had no entry in the change map. Only the
    /// envelope's null test decides presence, so a change to a default value such as 0 is still
    /// told apart from no change.
    /// </summary>
    [ProtoContract]
    public class TrackableUcUserTrackerSurrogate
    {
        /// <summary>
        /// ProtoMember numbers are the wire tags. Changing or reusing one makes data that was
        /// serialized earlier decode into the wrong field, so a new field needs a new number.
        /// </summary>
        [ProtoMember(1)]
        public EnvelopedObject<System.DateTime> RegisterTime;
        [ProtoMember(2)]
        public EnvelopedObject<System.DateTime> LastLoginTime;
        [ProtoMember(3)]
        public EnvelopedObject<System.DateTime> LastLogoutTime;
        [ProtoMember(4)]
        public EnvelopedObject<GmLevel> GmLevel;
        [ProtoMember(5)]
        public EnvelopedObject<System.String> UserName;
        [ProtoMember(6)]
        public EnvelopedObject<System.Numerics.BigInteger> Gold;
        [ProtoMember(7)]
        public EnvelopedObject<System.Int64> Gem;
        [ProtoMember(8)]
        public EnvelopedObject<System.Int64> Point;
        [ProtoMember(9)]
        public EnvelopedObject<System.Int64> BasicTicket;
        [ProtoMember(10)]
        public EnvelopedObject<System.Int64> SpecialTicket;
        [ProtoMember(11)]
        public EnvelopedObject<System.Int32> Chapter;
        [ProtoMember(12)]
        public EnvelopedObject<System.DateTime> ChapterStartTime;
        [ProtoMember(13)]
        public EnvelopedObject<System.Int32> ChapterPlayTimeAccum;
        [ProtoMember(14)]
        public EnvelopedObject<System.Int32> ChapterPlayTimeCur;
        [ProtoMember(15)]
        public EnvelopedObject<System.Numerics.BigInteger> ChapterTotalProceeds;
        [ProtoMember(16)]
        public EnvelopedObject<System.Int32> CarnivalDataId;
        [ProtoMember(17)]
        public EnvelopedObject<System.Int32> AdviserGachaOpenCount;
        [ProtoMember(18)]
        public EnvelopedObject<System.Int32> ShopAdviserProductId0;
        [ProtoMember(19)]
        public EnvelopedObject<System.Int32> ShopAdviserProductId1;
        [ProtoMember(20)]
        public EnvelopedObject<System.Int32> ShopAdviserProductId2;
        [ProtoMember(21)]
        public EnvelopedObject<System.Int32> ShopBlueprintProductId0;
        [ProtoMember(22)]
        public EnvelopedObject<System.Int32> ShopBlueprintProductId1;
        [ProtoMember(23)]
        public EnvelopedObject<System.Int32> ShopBlueprintProductId2;
        [ProtoMember(24)]
        public EnvelopedObject<Domain.TutorialStep> TutorialStep;
        [ProtoMember(25)]
        public EnvelopedObject<System.Int64> TotalGemUse;
        [ProtoMember(26)]
        public EnvelopedObject<System.Int32> TotalSpecialTicketUse;
        [ProtoMember(27)]
        public EnvelopedObject<System.Int32> TotalShopPromotionBuy;
        [ProtoMember(28)]
        public EnvelopedObject<System.Int32> TotalShopBlueprintBuy;
        /// <summary>
        /// Walks the change map once and sets the field whose name equals the changed property's
        /// name; keys whose names match no case are skipped without error. Example: a map holding
        /// only Gem changed to 120 yields a surrogate with Gem.Value 120 and every other field
        /// null.
        /// </summary>
        [ProtoConverter]
        public static TrackableUcUserTrackerSurrogate Convert(TrackablePocoTracker<IUcUser> tracker)
        {
            // A null tracker maps to null, so an absent tracker stays absent after a round trip.
            if (tracker == null) return null;

            var surrogate = new TrackableUcUserTrackerSurrogate();
            // Each entry pairs a PropertyInfo key with a Change; only the key's Name and the
            // change's NewValue are read here.
            foreach (var kv in tracker.ChangeMap)
            {
            // Matching is by the Name string alone. If a property in IUcUser is renamed without
            // updating its case, its changes are no longer written.
            switch (kv.Key.Name)
            {
                case "RegisterTime":
                    // The cast unboxes NewValue, so NewValue must be a boxed value of this type,
                    // and a null or differently typed value throws here. The change's old value is
                    // not copied.
                    surrogate.RegisterTime = new EnvelopedObject<System.DateTime> { Value = (System.DateTime)kv.Value.NewValue };
                    break;
                case "LastLoginTime":
                    surrogate.LastLoginTime = new EnvelopedObject<System.DateTime> { Value = (System.DateTime)kv.Value.NewValue };
                    break;
                case "LastLogoutTime":
                    surrogate.LastLogoutTime = new EnvelopedObject<System.DateTime> { Value = (System.DateTime)kv.Value.NewValue };
                    break;
                case "GmLevel":
                    surrogate.GmLevel = new EnvelopedObject<GmLevel> { Value = (GmLevel)kv.Value.NewValue };
                    break;
                case "UserName":
                    // String is a reference type, so a null NewValue passes this cast and is
                    // stored as an envelope holding null, which still marks the property as
                    // changed.
                    surrogate.UserName = new EnvelopedObject<System.String> { Value = (System.String)kv.Value.NewValue };
                    break;
                case "Gold":
                    surrogate.Gold = new EnvelopedObject<System.Numerics.BigInteger> { Value = (System.Numerics.BigInteger)kv.Value.NewValue };
                    break;
                case "Gem":
                    surrogate.Gem = new EnvelopedObject<System.Int64> { Value = (System.Int64)kv.Value.NewValue };
                    break;
                case "Point":
                    surrogate.Point = new EnvelopedObject<System.Int64> { Value = (System.Int64)kv.Value.NewValue };
                    break;
                case "BasicTicket":
                    surrogate.BasicTicket = new EnvelopedObject<System.Int64> { Value = (System.Int64)kv.Value.NewValue };
                    break;
                case "SpecialTicket":
                    surrogate.SpecialTicket = new EnvelopedObject<System.Int64> { Value = (System.Int64)kv.Value.NewValue };
                    break;
                case "Chapter":
                    surrogate.Chapter = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "ChapterStartTime":
                    surrogate.ChapterStartTime = new EnvelopedObject<System.DateTime> { Value = (System.DateTime)kv.Value.NewValue };
                    break;
                case "ChapterPlayTimeAccum":
                    surrogate.ChapterPlayTimeAccum = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "ChapterPlayTimeCur":
                    surrogate.ChapterPlayTimeCur = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "ChapterTotalProceeds":
                    surrogate.ChapterTotalProceeds = new EnvelopedObject<System.Numerics.BigInteger> { Value = (System.Numerics.BigInteger)kv.Value.NewValue };
                    break;
                case "CarnivalDataId":
                    surrogate.CarnivalDataId = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "AdviserGachaOpenCount":
                    surrogate.AdviserGachaOpenCount = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "ShopAdviserProductId0":
                    surrogate.ShopAdviserProductId0 = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "ShopAdviserProductId1":
                    surrogate.ShopAdviserProductId1 = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "ShopAdviserProductId2":
                    surrogate.ShopAdviserProductId2 = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "ShopBlueprintProductId0":
                    surrogate.ShopBlueprintProductId0 = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "ShopBlueprintProductId1":
                    surrogate.ShopBlueprintProductId1 = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "ShopBlueprintProductId2":
                    surrogate.ShopBlueprintProductId2 = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "TutorialStep":
                    surrogate.TutorialStep = new EnvelopedObject<Domain.TutorialStep> { Value = (Domain.TutorialStep)kv.Value.NewValue };
                    break;
                case "TotalGemUse":
                    surrogate.TotalGemUse = new EnvelopedObject<System.Int64> { Value = (System.Int64)kv.Value.NewValue };
                    break;
                case "TotalSpecialTicketUse":
                    surrogate.TotalSpecialTicketUse = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "TotalShopPromotionBuy":
                    surrogate.TotalShopPromotionBuy = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "TotalShopBlueprintBuy":
                    surrogate.TotalShopBlueprintBuy = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
            }
            }
            // The result has one non-null field per recognised changed property; every other field
            // stays null.
            return surrogate;
        }

        /// <summary>
        /// Runs on the way back from the wire. It builds a fresh tracker and adds one Change per
        /// non-null envelope, keyed by the matching PropertyInfo from
        /// TrackableUcUser.PropertyTable. Only NewValue is set on each Change, so the rebuilt
        /// changes carry no old values.
        /// </summary>
        [ProtoConverter]
        public static TrackablePocoTracker<IUcUser> Convert(TrackableUcUserTrackerSurrogate surrogate)
        {
            if (surrogate == null) return null;

            // The tracker is fresh and each field is checked once, so ChangeMap.Add never meets a
            // duplicate key within this method.
            var tracker = new TrackablePocoTracker<IUcUser>();
            // A null envelope means unchanged and gets no entry. An envelope holding a default
            // value, such as default(DateTime), is still added.
            if (surrogate.RegisterTime != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.RegisterTime, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.RegisterTime.Value,
                });
            }
            if (surrogate.LastLoginTime != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.LastLoginTime, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.LastLoginTime.Value,
                });
            }
            if (surrogate.LastLogoutTime != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.LastLogoutTime, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.LastLogoutTime.Value,
                });
            }
            if (surrogate.GmLevel != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.GmLevel, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.GmLevel.Value,
                });
            }
            // A non-null envelope whose Value is null adds a change whose NewValue is null.
            if (surrogate.UserName != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.UserName, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.UserName.Value,
                });
            }
            // Gold goes through the same path as the smaller numeric types, with a boxed
            // BigInteger as the NewValue.
            if (surrogate.Gold != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.Gold, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.Gold.Value,
                });
            }
            if (surrogate.Gem != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.Gem, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.Gem.Value,
                });
            }
            if (surrogate.Point != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.Point, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.Point.Value,
                });
            }
            if (surrogate.BasicTicket != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.BasicTicket, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.BasicTicket.Value,
                });
            }
            if (surrogate.SpecialTicket != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.SpecialTicket, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.SpecialTicket.Value,
                });
            }
            if (surrogate.Chapter != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.Chapter, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.Chapter.Value,
                });
            }
            if (surrogate.ChapterStartTime != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.ChapterStartTime, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.ChapterStartTime.Value,
                });
            }
            if (surrogate.ChapterPlayTimeAccum != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.ChapterPlayTimeAccum, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.ChapterPlayTimeAccum.Value,
                });
            }
            if (surrogate.ChapterPlayTimeCur != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.ChapterPlayTimeCur, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.ChapterPlayTimeCur.Value,
                });
            }
            if (surrogate.ChapterTotalProceeds != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.ChapterTotalProceeds, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.ChapterTotalProceeds.Value,
                });
            }
            if (surrogate.CarnivalDataId != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.CarnivalDataId, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.CarnivalDataId.Value,
                });
            }
            if (surrogate.AdviserGachaOpenCount != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.AdviserGachaOpenCount, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.AdviserGachaOpenCount.Value,
                });
            }
            if (surrogate.ShopAdviserProductId0 != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.ShopAdviserProductId0, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.ShopAdviserProductId0.Value,
                });
            }
            if (surrogate.ShopAdviserProductId1 != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.ShopAdviserProductId1, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.ShopAdviserProductId1.Value,
                });
            }
            if (surrogate.ShopAdviserProductId2 != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.ShopAdviserProductId2, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.ShopAdviserProductId2.Value,
                });
            }
            if (surrogate.ShopBlueprintProductId0 != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.ShopBlueprintProductId0, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.ShopBlueprintProductId0.Value,
                });
            }
            if (surrogate.ShopBlueprintProductId1 != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.ShopBlueprintProductId1, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.ShopBlueprintProductId1.Value,
                });
            }
            if (surrogate.ShopBlueprintProductId2 != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.ShopBlueprintProductId2, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.ShopBlueprintProductId2.Value,
                });
            }
            // Entries are added in field order rather than in the order in which the changes were
            // originally tracked.
            if (surrogate.TutorialStep != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.TutorialStep, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.TutorialStep.Value,
                });
            }
            if (surrogate.TotalGemUse != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.TotalGemUse, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.TotalGemUse.Value,
                });
            }
            if (surrogate.TotalSpecialTicketUse != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.TotalSpecialTicketUse, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.TotalSpecialTicketUse.Value,
                });
            }
            if (surrogate.TotalShopPromotionBuy != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.TotalShopPromotionBuy, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.TotalShopPromotionBuy.Value,
                });
            }
            if (surrogate.TotalShopBlueprintBuy != null)
            {
                tracker.ChangeMap.Add(TrackableUcUser.PropertyTable.TotalShopBlueprintBuy, new TrackablePocoTracker<IUcUser>.Change
                {
                    NewValue = surrogate.TotalShopBlueprintBuy.Value,
                });
            }
            // The map holds at most 28 entries, one for each non-null field.
            return tracker;
        }
    }
    /// <summary>
    /// Play-town record whose five values live in private fields and are written through explicit
    /// IUcPlayTown setters, which report real changes to the attached tracker. The public
    /// properties carry the ProtoMember tags and forward their setters to the explicit ones. A set
    /// through either the class or the interface is therefore tracked the same way.
    /// </summary>
    [ProtoContract]
    public class TrackableUcPlayTown: 
        Domain.IUcPlayTown, 
        ITrackablePoco<Domain.IUcPlayTown>
    {
        #region Domain.IUcPlayTown

        // int IUcPlayTown.DataId
        private int _DataId;
        /// <summary>
        /// This explicit interface implementation holds the tracking logic, and the public DataId
        /// below forwards to it.
        /// </summary>
        int Domain.IUcPlayTown.DataId
        {
            get { return this._DataId; }
            set 
            { 
                // Tracker is read once into a local, so the null test and the TrackSet call see
                // the same tracker.
                var tracker = Tracker;
                // TrackSet runs before the field is written, so _DataId still holds the old value.
                // Example: with DataId at 3, setting 5 calls TrackSet(DataId, 3, 5) and then
                // stores 5, while setting 5 again records nothing. With no tracker the value is
                // simply stored.
                if (tracker != null && this.DataId != value)
                    tracker.TrackSet(PropertyTable.DataId, _DataId, value);

                this._DataId = value;
            }
        }
        /// <summary>
        /// This setter goes through the interface setter, so values written here, including by the
        /// deserializer, are reported whenever a tracker is already attached.
        /// </summary>
        [ProtoMember(1)]
        public int DataId { get { return this._DataId; } set { ((Domain.IUcPlayTown)this).DataId = value; } }
        // int IUcPlayTown.TalkCount
        private int _TalkCount;
        int Domain.IUcPlayTown.TalkCount
        {
            get { return this._TalkCount; }
            set 
            { 
                var tracker = Tracker;
                // Same pattern as DataId: TrackSet is called with the old and new values only when
                // they differ, and then the value is stored.
                if (tracker != null && this.TalkCount != value)
                    tracker.TrackSet(PropertyTable.TalkCount, _TalkCount, value);

                this._TalkCount = value;
            }
        }
        [ProtoMember(2)]
        public int TalkCount { get { return this._TalkCount; } set { ((Domain.IUcPlayTown)this).TalkCount = value; } }
        // int IUcPlayTown.QuizCount
        private int _QuizCount;
        int Domain.IUcPlayTown.QuizCount
        {
            get { return this._QuizCount; }
            set 
            { 
                var tracker = Tracker;
                if (tracker != null && this.QuizCount != value)
                    tracker.TrackSet(PropertyTable.QuizCount, _QuizCount, value);

                this._QuizCount = value;
            }
        }
        [ProtoMember(3)]
        public int QuizCount { get { return this._QuizCount; } set { ((Domain.IUcPlayTown)this).QuizCount = value; } }
        // Domain.TownPhotoState IUcPlayTown.PhotoState
        private Domain.TownPhotoState _PhotoState;
        Domain.TownPhotoState Domain.IUcPlayTown.PhotoState
        {
            get { return this._PhotoState; }
            set 
            { 
                var tracker = Tracker;
                // Enum != compares the underlying values, so assigning the member PhotoState
                // already holds records nothing.
                if (tracker != null && this.PhotoState != value)
                    tracker.TrackSet(PropertyTable.PhotoState, _PhotoState, value);

                this._PhotoState = value;
            }
        }
        [ProtoMember(4)]
        public Domain.TownPhotoState PhotoState { get { return this._PhotoState; } set { ((Domain.IUcPlayTown)this).PhotoState = value; } }
        // int IUcPlayTown.TownFlag
        private int _TownFlag;
        int Domain.IUcPlayTown.TownFlag
        {
            get { return this._TownFlag; }
            set 
            { 
                var tracker = Tracker;
                // The whole int is compared, so any change to TownFlag is recorded as one change
                // holding the old and new full values.
                if (tracker != null && this.TownFlag != value)
                    tracker.TrackSet(PropertyTable.TownFlag, _TownFlag, value);

                this._TownFlag = value;
            }
        }
        [ProtoMember(5)]
        public int TownFlag { get { return this._TownFlag; } set { ((Domain.IUcPlayTown)this).TownFlag = value; } }
        #endregion

        #region Trackable Poco implementation

        /// <summary>
        /// _tracker is shared by every tracking setter, by Changed and by the three Tracker views;
        /// while it is null, sets are not recorded.
        /// </summary>
        IPocoTracker<Domain.IUcPlayTown> _tracker;
        /// <summary>
        /// IgnoreDataMember keeps Tracker out of data-contract serialization, and since it has no
        /// ProtoMember it is not part of the protobuf message either. Only the five values travel.
        /// </summary>
        [IgnoreDataMember]
        public IPocoTracker<Domain.IUcPlayTown> Tracker { get { return this._tracker; } set { this._tracker = value; } }
        /// <summary>
        /// The backing fields are copied directly, so no TrackSet calls fire and the copy starts
        /// with no tracker. Changes made to the copy go unrecorded until a tracker is set on it.
        /// </summary>
        public TrackableUcPlayTown Clone()
        {
            return new TrackableUcPlayTown
            {
                _DataId = this._DataId,
                _TalkCount = this._TalkCount,
                _QuizCount = this._QuizCount,
                _PhotoState = this._PhotoState,
                _TownFlag = this._TownFlag,
            };
        }
        /// <summary>
        /// True only when a tracker is attached and reports HasChange; with no tracker it is false
        /// even after sets.
        /// </summary>
        [IgnoreDataMember]
        public bool Changed { get { var tracker = this._tracker; return tracker != null && tracker.HasChange; } }

        /// <summary>
        /// The non-generic and generic views share _tracker and their setters cast. Assigning a
        /// tracker that is not an IPocoTracker&lt;IUcPlayTown&gt; throws InvalidCastException,
        /// while null is accepted.
        /// </summary>
        ITracker ITrackable.Tracker { get { return this._tracker; } set { this._tracker = (IPocoTracker<Domain.IUcPlayTown>)value; } }
        ITracker<Domain.IUcPlayTown> ITrackable<Domain.IUcPlayTown>.Tracker { get { return this._tracker; } set { this._tracker = (IPocoTracker<Domain.IUcPlayTown>)value; } }
        /// <summary>
        /// Returns the typed Clone through the ITrackable interface, with the same untracked copy.
        /// </summary>
        ITrackable ITrackable.Clone() { return this.Clone(); }
        /// <summary>
        /// This record has no nested trackables, so the lookup returns null for every name. The
        /// cast still requires name to be a string or null.
        /// </summary>
        public ITrackable GetChildTrackable(object name) { var prop = (string)name; return null; }
        /// <summary>
        /// Yields an empty sequence whatever changedOnly is.
        /// </summary>
        public IEnumerable<KeyValuePair<object, ITrackable>> GetChildTrackables(bool changedOnly = false) { yield break; }

        #endregion

        /// <summary>
        /// PropertyInfo keys taken from the interface, not from the class. The setters pass them to
        /// TrackSet, the surrogate converter matches on their Name, and the reverse converter uses
        /// them as ChangeMap keys.
        /// </summary>
        public static class PropertyTable
        {
            /// <summary>
            /// GetProperty gives null when IUcPlayTown has no property of that name, so each string
            /// must match an interface property exactly.
            /// </summary>
            public static readonly PropertyInfo DataId = typeof(Domain.IUcPlayTown).GetProperty("DataId");
            public static readonly PropertyInfo TalkCount = typeof(Domain.IUcPlayTown).GetProperty("TalkCount");
            public static readonly PropertyInfo QuizCount = typeof(Domain.IUcPlayTown).GetProperty("QuizCount");
            public static readonly PropertyInfo PhotoState = typeof(Domain.IUcPlayTown).GetProperty("PhotoState");
            public static readonly PropertyInfo TownFlag = typeof(Domain.IUcPlayTown).GetProperty("TownFlag");
        }
    }
    /// <summary>
    /// Wire form of a TrackablePocoTracker&lt;IUcPlayTown&gt;, built like the user surrogate above.
    /// It holds one nullable envelope per property, and its tags 1 to 5 follow the same order as
    /// the play town's own ProtoMember numbers.
    /// </summary>
    [ProtoContract]
    public class TrackableUcPlayTownTrackerSurrogate
    {
        [ProtoMember(1)]
        public EnvelopedObject<System.Int32> DataId;
        [ProtoMember(2)]
        public EnvelopedObject<System.Int32> TalkCount;
        [ProtoMember(3)]
        public EnvelopedObject<System.Int32> QuizCount;
        [ProtoMember(4)]
        public EnvelopedObject<Domain.TownPhotoState> PhotoState;
        [ProtoMember(5)]
        public EnvelopedObject<System.Int32> TownFlag;
        /// <summary>
        /// Example: a tracker with TalkCount changed from 2 to 3 and TownFlag changed to 0 gives
        /// TalkCount.Value 3 and TownFlag.Value 0. DataId, QuizCount and PhotoState stay null, and
        /// the old value 2 is not carried.
        /// </summary>
        [ProtoConverter]
        public static TrackableUcPlayTownTrackerSurrogate Convert(TrackablePocoTracker<IUcPlayTown> tracker)
        {
            // A null tracker gives a null surrogate, so nothing is written for it.
            if (tracker == null) return null;

            var surrogate = new TrackableUcPlayTownTrackerSurrogate();
            foreach (var kv in tracker.ChangeMap)
            {
            // The case labels must equal the names in TrackableUcPlayTown.PropertyTable, and a key
            // with any other name is skipped.
            switch (kv.Key.Name)
            {
                case "DataId":
                    surrogate.DataId = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "TalkCount":
                    surrogate.TalkCount = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "QuizCount":
                    surrogate.QuizCount = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
                case "PhotoState":
                    // The cast unboxes NewValue, so NewValue must hold a boxed TownPhotoState.
                    surrogate.PhotoState = new EnvelopedObject<Domain.TownPhotoState> { Value = (Domain.TownPhotoState)kv.Value.NewValue };
                    break;
                case "TownFlag":
                    surrogate.TownFlag = new EnvelopedObject<System.Int32> { Value = (System.Int32)kv.Value.NewValue };
                    break;
            }
            }
            // Fields for properties that had no change stay null, and the reverse Convert reads
            // that null as unchanged.
            return surrogate;
        }

        /// <summary>
        /// Rebuilds a tracker holding one NewValue-only Change per non-null envelope, keyed by
        /// TrackableUcPlayTown.PropertyTable. The rebuilt changes carry no old values.
        /// </summary>
        [ProtoConverter]
        public static TrackablePocoTracker<IUcPlayTown> Convert(TrackableUcPlayTownTrackerSurrogate surrogate)
        {
            if (surrogate == null) return null;

            var tracker = new TrackablePocoTracker<IUcPlayTown>();
            // A null envelope means unchanged and adds nothing. An envelope holding 0 is still
            // added as a change.
            if (surrogate.DataId != null)
            {
                tracker.ChangeMap.Add(TrackableUcPlayTown.PropertyTable.DataId, new TrackablePocoTracker<IUcPlayTown>.Change
                {
                    NewValue = surrogate.DataId.Value,
                });
            }
            if (surrogate.TalkCount != null)
            {
                tracker.ChangeMap.Add(TrackableUcPlayTown.PropertyTable.TalkCount, new TrackablePocoTracker<IUcPlayTown>.Change
                {
                    NewValue = surrogate.TalkCount.Value,
                });
            }
            if (surrogate.QuizCount != null)
            {
                tracker.ChangeMap.Add(TrackableUcPlayTown.PropertyTable.QuizCount, new TrackablePocoTracker<IUcPlayTown>.Change
                {
                    NewValue = surrogate.QuizCount.Value,
                });
            }
            // An envelope holding the enum's zero value still counts as a change, because only the
            // envelope's null test is checked.
            if (surrogate.PhotoState != null)
            {
                tracker.ChangeMap.Add(TrackableUcPlayTown.PropertyTable.PhotoState, new TrackablePocoTracker<IUcPlayTown>.Change
                {
                    NewValue = surrogate.PhotoState.Value,
                });
            }
            if (surrogate.TownFlag != null)
            {
                tracker.ChangeMap.Add(TrackableUcPlayTown.PropertyTable.TownFlag, new TrackablePocoTracker<IUcPlayTown>.Change
                {
                    NewValue = surrogate.TownFlag.Value,
                });
            }
            // The returned map holds at most five entries, one for each property.
            return tracker;
        }
    }
}
