/*
 * Holds a user's server-side configuration values and, when a tracker is attached, reports each
 * real change to it. Each setter compares the incoming value with the current one. If they differ
 * and Tracker is set, it passes the PropertyTable key with the old and new values to TrackSet,
 * then stores the value. The PropertyTable entries are the keys the tracker surrogate uses when
 * rebuilding changes. The protobuf-net tags on the properties serialize the full state. The object
 * has no child trackables.
 */
namespace Domain
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Serialization;
    using TrackableData;

    [ProtoBuf.ProtoContract]
    public class TrackableUserServerConfig : IUserServerConfig
    {
        /// <summary>
        /// Each PropertyInfo is looked up once, from the interface and by name. A name with no
        /// matching interface property leaves its entry null. The surrogate's switch matches on
        /// these same names.
        /// </summary>
        public static class PropertyTable {
            public static readonly PropertyInfo Uid = typeof(IUserServerConfig).GetProperty("Uid");
            public static readonly PropertyInfo Pid = typeof(IUserServerConfig).GetProperty("Pid");
            public static readonly PropertyInfo UserName = typeof(IUserServerConfig).GetProperty("UserName");
            public static readonly PropertyInfo UserDbIndex = typeof(IUserServerConfig).GetProperty("UserDbIndex");
            public static readonly PropertyInfo RegDate = typeof(IUserServerConfig).GetProperty("RegDate");
            public static readonly PropertyInfo SocialGg = typeof(IUserServerConfig).GetProperty("SocialGg");
            public static readonly PropertyInfo SocialGc = typeof(IUserServerConfig).GetProperty("SocialGc");
            public static readonly PropertyInfo SocialFb = typeof(IUserServerConfig).GetProperty("SocialFb");
        }
 
        #region Tracking
        [IgnoreDataMember]
        public IPocoTracker<IUserServerConfig> Tracker { get; set; }
 
        /// <summary>
        /// Copies backing fields directly, so no TrackSet calls occur. The copy starts with no
        /// tracker, and Changed is false for it.
        /// </summary>
        public TrackableUserServerConfig Clone()
        {
            return new TrackableUserServerConfig()
            {
                _Uid = this._Uid,
                _Pid = this._Pid,
                _UserName = this._UserName,
                _UserDbIndex = this._UserDbIndex,
                _RegDate = this._RegDate,
                _SocialGg = this._SocialGg,
                _SocialGc = this._SocialGc,
                _SocialFb = this._SocialFb,
            };
        }
 
        [IgnoreDataMember]
        public bool Changed
        {
            // False both when no tracker is attached and when the tracker has recorded nothing.
            get { return Tracker != null && Tracker.HasChange; }
        }
 
        ITracker ITrackable.Tracker
        {
            get { return Tracker; }
            // The cast throws InvalidCastException for a tracker that is not an IPocoTracker of
            // this interface; null passes through.
            set { Tracker = (IPocoTracker<IUserServerConfig>)value; }
        }
 
        ITracker<IUserServerConfig> ITrackable<IUserServerConfig>.Tracker
        {
            get { return Tracker; }
            set { Tracker = (IPocoTracker<IUserServerConfig>)value; }
        }
 
        ITrackable ITrackable.Clone()
        {
            return Clone();
        }
        /// <summary>
        /// This type has no nested trackables, so the lookup yields null and the enumeration below
        /// yields nothing.
        /// </summary>
        public ITrackable GetChildTrackable(object name)
        {
            string key = (string)name;
            return null;
        }
 
        public IEnumerable<KeyValuePair<object, ITrackable>> GetChildTrackables(bool changedOnly = false)
        {
            yield break;
        }
 
        #endregion
 
        #region Accessor
        [ProtoBuf.ProtoMember(1)]
        public int Uid
        {
            get { return this._Uid; }
            set
            {
                // The comparison reads the current value, so assigning the same value records
                // nothing. Setting Uid to 5 while it holds 5 skips TrackSet, while setting 5 while
                // it holds 7 records old 7, new 5.
                if (Tracker != null && Uid != value)
                        Tracker.TrackSet(PropertyTable.Uid, _Uid, value);
                this._Uid = value;
            }
        }
        
        [ProtoBuf.ProtoMember(2)]
        public string Pid
        {
            get { return this._Pid; }
            set
            {
                // String != compares contents, so an equal but separate string instance is not
                // tracked. A change from null to empty does count as a change.
                if (Tracker != null && Pid != value)
                        Tracker.TrackSet(PropertyTable.Pid, _Pid, value);
                this._Pid = value;
            }
        }
        
        [ProtoBuf.ProtoMember(3)]
        public string UserName
        {
            get { return this._UserName; }
            set
            {
                if (Tracker != null && UserName != value)
                        Tracker.TrackSet(PropertyTable.UserName, _UserName, value);
                this._UserName = value;
            }
        }
        
        [ProtoBuf.ProtoMember(4)]
        public int UserDbIndex
        {
            get { return this._UserDbIndex; }
            set
            {
                if (Tracker != null && UserDbIndex != value)
                        Tracker.TrackSet(PropertyTable.UserDbIndex, _UserDbIndex, value);
                this._UserDbIndex = value;
            }
        }
        
        [ProtoBuf.ProtoMember(5)]
        public DateTime RegDate
        {
            get { return this._RegDate; }
            set
            {
                if (Tracker != null)
                {
                    // DateTime equality compares ticks only, so the Kind check is needed. Without
                    // it, a switch from Local to Utc at the same tick count would be stored but
                    // never recorded.
                    if (RegDate != value || RegDate.Kind != value.Kind)
                        Tracker.TrackSet(PropertyTable.RegDate, _RegDate, value);
                }
                // The field is assigned whether or not a tracker exists or the value changed.
                this._RegDate = value;
            }
        }
        
        [ProtoBuf.ProtoMember(6)]
        public string SocialGg
        {
            get { return this._SocialGg; }
            set
            {
                if (Tracker != null && SocialGg != value)
                        Tracker.TrackSet(PropertyTable.SocialGg, _SocialGg, value);
                this._SocialGg = value;
            }
        }
        
        [ProtoBuf.ProtoMember(7)]
        public string SocialGc
        {
            get { return this._SocialGc; }
            set
            {
                if (Tracker != null && SocialGc != value)
                        Tracker.TrackSet(PropertyTable.SocialGc, _SocialGc, value);
                this._SocialGc = value;
            }
        }
        
        [ProtoBuf.ProtoMember(8)]
        public string SocialFb
        {
            get { return this._SocialFb; }
            set
            {
                if (Tracker != null && SocialFb != value)
                        Tracker.TrackSet(PropertyTable.SocialFb, _SocialFb, value);
                this._SocialFb = value;
            }
        }
        #endregion
 
        #region Fields
        /// <summary>
        /// Backing fields start at their defaults: 0 for ints, null for strings, and
        /// default(DateTime) with Unspecified Kind.
        /// </summary>
        private int _Uid;
        private string _Pid;
        private string _UserName;
        private int _UserDbIndex;
        private DateTime _RegDate;
        private string _SocialGg;
        private string _SocialGc;
        private string _SocialFb;
        #endregion
    }
}
