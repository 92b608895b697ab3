/*
 * Bundles 23 child change trackers, one per part of a user context, into a single tracker that
 * protobuf-net can serialize as one message. Every operation walks the same properties in
 * declaration order, skips any that is null, and forwards the call to that child. HasChange and
 * ToString read the children, and Clear resets them. ApplyTo writes recorded changes onto a live
 * IUserContext or into another container tracker, and RollbackTo takes the same two targets. The
 * container holds no state of its own besides these children, so its change status is recomputed
 * on every read. Adding a part means adding a property with an unused member number and a matching
 * line in each method.
 */
namespace Domain
{
  
  /// <summary>
  /// Marks the type as a protobuf-net contract. Only the properties tagged with a ProtoMember
  /// number below are written; HasChange and the event are computed and are not serialized.
  /// </summary>
  [ProtoBuf.ProtoContract()]
  public class TrackableUserContextTracker : TrackableData.IContainerTracker<Domain.IUserContext>
  {
    /// <summary>
    /// Numbers 1 to 23 are the protobuf field tags of the children. Changing or reusing one makes
    /// previously serialized trackers decode into the wrong child or lose data. Each property
    /// starts as a fresh, empty tracker, so a newly built container has no null children. The
    /// setters can still store null, which is why every method below checks before use.
    /// </summary>
    [ProtoBuf.ProtoMemberAttribute(1)]
    public TrackableData.TrackablePocoTracker<Domain.IUcUser> UserTracker { get; set; } = new TrackableData.TrackablePocoTracker<Domain.IUcUser>();
    [ProtoBuf.ProtoMemberAttribute(2)]
    public TrackableData.TrackablePocoTracker<Domain.IUcPlayTown> PlayTownTracker { get; set; } = new TrackableData.TrackablePocoTracker<Domain.IUcPlayTown>();
    [ProtoBuf.ProtoMemberAttribute(3)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcPlaySite> PlaySitesTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcPlaySite>();
    [ProtoBuf.ProtoMemberAttribute(4)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcPlayBuilding> PlayBuildingsTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcPlayBuilding>();
    [ProtoBuf.ProtoMemberAttribute(5)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcTownRoute> TownRoutesTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcTownRoute>();
    [ProtoBuf.ProtoMemberAttribute(6)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcTownStat> TownStatsTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcTownStat>();
    [ProtoBuf.ProtoMemberAttribute(7)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcBuildingStat> BuildingStatsTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcBuildingStat>();
    [ProtoBuf.ProtoMemberAttribute(8)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcAdviserStat> AdviserStatsTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcAdviserStat>();
    [ProtoBuf.ProtoMemberAttribute(9)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcAssignedAdviser> AssignedAdvisersTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcAssignedAdviser>();
    [ProtoBuf.ProtoMemberAttribute(10)]
    public TrackableData.TrackableDictionaryTracker<long, Domain.UcBuff> BuffsTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<long, Domain.UcBuff>();
    [ProtoBuf.ProtoMemberAttribute(11)]
    public TrackableData.TrackablePocoTracker<Domain.IUcTownQuest> TownQuestTracker { get; set; } = new TrackableData.TrackablePocoTracker<Domain.IUcTownQuest>();
    [ProtoBuf.ProtoMemberAttribute(12)]
    public TrackableData.TrackablePocoTracker<Domain.IUcQuestMission> TownQuestMissionTracker { get; set; } = new TrackableData.TrackablePocoTracker<Domain.IUcQuestMission>();
    [ProtoBuf.ProtoMemberAttribute(13)]
    public TrackableData.TrackablePocoTracker<Domain.IUcTimeQuest> TimeQuestTracker { get; set; } = new TrackableData.TrackablePocoTracker<Domain.IUcTimeQuest>();
    [ProtoBuf.ProtoMemberAttribute(14)]
    public TrackableData.TrackablePocoTracker<Domain.IUcQuestMission> TimeQuestMission0Tracker { get; set; } = new TrackableData.TrackablePocoTracker<Domain.IUcQuestMission>();
    [ProtoBuf.ProtoMemberAttribute(15)]
    public TrackableData.TrackablePocoTracker<Domain.IUcQuestMission> TimeQuestMission1Tracker { get; set; } = new TrackableData.TrackablePocoTracker<Domain.IUcQuestMission>();
    [ProtoBuf.ProtoMemberAttribute(16)]
    public TrackableData.TrackablePocoTracker<Domain.IUcQuestMission> TimeQuestMission2Tracker { get; set; } = new TrackableData.TrackablePocoTracker<Domain.IUcQuestMission>();
    [ProtoBuf.ProtoMemberAttribute(17)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcAchievement> AchievementsTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcAchievement>();
    [ProtoBuf.ProtoMemberAttribute(18)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcPurchasedShopProductCount> PurchasedShopProductCountsTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcPurchasedShopProductCount>();
    [ProtoBuf.ProtoMemberAttribute(19)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcTownAlbum> TownAlbumsTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcTownAlbum>();
    [ProtoBuf.ProtoMemberAttribute(20)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcMiniGameScore> MiniGameScoresTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcMiniGameScore>();
    [ProtoBuf.ProtoMemberAttribute(21)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcUserValue> UserValuesTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcUserValue>();
    [ProtoBuf.ProtoMemberAttribute(22)]
    public TrackableData.TrackableDictionaryTracker<long, Domain.UcGift> GiftsTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<long, Domain.UcGift>();
    [ProtoBuf.ProtoMemberAttribute(23)]
    public TrackableData.TrackableDictionaryTracker<int, Domain.UcTimeValue> TimeValuesTracker { get; set; } = new TrackableData.TrackableDictionaryTracker<int, Domain.UcTimeValue>();
  

    /// <summary>
    /// Builds a debug summary of only the children that currently report a change. Entries appear
    /// as "Name:child" pairs separated by ", " inside braces, in declaration order. For example,
    /// with only User and Gifts changed the result is "{ User:&lt;user tracker text&gt;,
    /// Gifts:&lt;gift tracker text&gt; }". With nothing changed it is "{  }", the opening and
    /// closing pieces with two spaces between them.
    /// </summary>
    public override string ToString()
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("{ ");
      // Stays true until the first entry is written, so a separator is added only before the
      // second and later entries and never leads the list.
      bool _firstField_ = true;
  
      // A null child and an unchanged child are treated alike and left out, so the output does not
      // show which children are null.
      if(this.UserTracker != null && this.UserTracker.HasChange)
      {
        // The same block is repeated for every child. A new child needs its own block here to
        // appear in the summary.
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("User:");
        // StringBuilder.Append(object) calls the child's own ToString, so the text inside each
        // entry is whatever that tracker type produces.
        sb.Append(this.UserTracker);
      }
      if(this.PlayTownTracker != null && this.PlayTownTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("PlayTown:");
        sb.Append(this.PlayTownTracker);
      }
      if(this.PlaySitesTracker != null && this.PlaySitesTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("PlaySites:");
        sb.Append(this.PlaySitesTracker);
      }
      if(this.PlayBuildingsTracker != null && this.PlayBuildingsTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("PlayBuildings:");
        sb.Append(this.PlayBuildingsTracker);
      }
      if(this.TownRoutesTracker != null && this.TownRoutesTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("TownRoutes:");
        sb.Append(this.TownRoutesTracker);
      }
      if(this.TownStatsTracker != null && this.TownStatsTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("TownStats:");
        sb.Append(this.TownStatsTracker);
      }
      if(this.BuildingStatsTracker != null && this.BuildingStatsTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("BuildingStats:");
        sb.Append(this.BuildingStatsTracker);
      }
      if(this.AdviserStatsTracker != null && this.AdviserStatsTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("AdviserStats:");
        sb.Append(this.AdviserStatsTracker);
      }
      if(this.AssignedAdvisersTracker != null && this.AssignedAdvisersTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("AssignedAdvisers:");
        sb.Append(this.AssignedAdvisersTracker);
      }
      if(this.BuffsTracker != null && this.BuffsTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("Buffs:");
        sb.Append(this.BuffsTracker);
      }
      // Single-object trackers are printed the same way as dictionary trackers; only the child's
      // own text differs.
      if(this.TownQuestTracker != null && this.TownQuestTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("TownQuest:");
        sb.Append(this.TownQuestTracker);
      }
      if(this.TownQuestMissionTracker != null && this.TownQuestMissionTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("TownQuestMission:");
        sb.Append(this.TownQuestMissionTracker);
      }
      if(this.TimeQuestTracker != null && this.TimeQuestTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("TimeQuest:");
        sb.Append(this.TimeQuestTracker);
      }
      if(this.TimeQuestMission0Tracker != null && this.TimeQuestMission0Tracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("TimeQuestMission0:");
        sb.Append(this.TimeQuestMission0Tracker);
      }
      if(this.TimeQuestMission1Tracker != null && this.TimeQuestMission1Tracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("TimeQuestMission1:");
        sb.Append(this.TimeQuestMission1Tracker);
      }
      if(this.TimeQuestMission2Tracker != null && this.TimeQuestMission2Tracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("TimeQuestMission2:");
        sb.Append(this.TimeQuestMission2Tracker);
      }
      if(this.AchievementsTracker != null && this.AchievementsTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("Achievements:");
        sb.Append(this.AchievementsTracker);
      }
      if(this.PurchasedShopProductCountsTracker != null && this.PurchasedShopProductCountsTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("PurchasedShopProductCounts:");
        sb.Append(this.PurchasedShopProductCountsTracker);
      }
      if(this.TownAlbumsTracker != null && this.TownAlbumsTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("TownAlbums:");
        sb.Append(this.TownAlbumsTracker);
      }
      if(this.MiniGameScoresTracker != null && this.MiniGameScoresTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("MiniGameScores:");
        sb.Append(this.MiniGameScoresTracker);
      }
      if(this.UserValuesTracker != null && this.UserValuesTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("UserValues:");
        sb.Append(this.UserValuesTracker);
      }
      if(this.GiftsTracker != null && this.GiftsTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("Gifts:");
        sb.Append(this.GiftsTracker);
      }
      if(this.TimeValuesTracker != null && this.TimeValuesTracker.HasChange)
      {
        if(_firstField_) { _firstField_ = false; } else { sb.Append(", "); }
        sb.Append("TimeValues:");
        sb.Append(this.TimeValuesTracker);
      }
      // Appended even when no entry was written, so the braces are always balanced.
      sb.Append(" }");
      return sb.ToString();
    }
  
    /// <summary>
    /// True as soon as any non-null child reports a change. A container whose children are all null
    /// or all unchanged reports false.
    /// </summary>
    public bool HasChange
    {
      get
      {
        // The || chain short-circuits, so children are polled in declaration order and polling
        // stops at the first changed one. The trailing false only lets every child line end the
        // same way and does not affect the result.
        return  
          (this.UserTracker != null && this.UserTracker.HasChange) ||
          (this.PlayTownTracker != null && this.PlayTownTracker.HasChange) ||
          (this.PlaySitesTracker != null && this.PlaySitesTracker.HasChange) ||
          (this.PlayBuildingsTracker != null && this.PlayBuildingsTracker.HasChange) ||
          (this.TownRoutesTracker != null && this.TownRoutesTracker.HasChange) ||
          (this.TownStatsTracker != null && this.TownStatsTracker.HasChange) ||
          (this.BuildingStatsTracker != null && this.BuildingStatsTracker.HasChange) ||
          (this.AdviserStatsTracker != null && this.AdviserStatsTracker.HasChange) ||
          (this.AssignedAdvisersTracker != null && this.AssignedAdvisersTracker.HasChange) ||
          (this.BuffsTracker != null && this.BuffsTracker.HasChange) ||
          (this.TownQuestTracker != null && this.TownQuestTracker.HasChange) ||
          (this.TownQuestMissionTracker != null && this.TownQuestMissionTracker.HasChange) ||
          (this.TimeQuestTracker != null && this.TimeQuestTracker.HasChange) ||
          (this.TimeQuestMission0Tracker != null && this.TimeQuestMission0Tracker.HasChange) ||
          (this.TimeQuestMission1Tracker != null && this.TimeQuestMission1Tracker.HasChange) ||
          (this.TimeQuestMission2Tracker != null && this.TimeQuestMission2Tracker.HasChange) ||
          (this.AchievementsTracker != null && this.AchievementsTracker.HasChange) ||
          (this.PurchasedShopProductCountsTracker != null && this.PurchasedShopProductCountsTracker.HasChange) ||
          (this.TownAlbumsTracker != null && this.TownAlbumsTracker.HasChange) ||
          (this.MiniGameScoresTracker != null && this.MiniGameScoresTracker.HasChange) ||
          (this.UserValuesTracker != null && this.UserValuesTracker.HasChange) ||
          (this.GiftsTracker != null && this.GiftsTracker.HasChange) ||
          (this.TimeValuesTracker != null && this.TimeValuesTracker.HasChange) ||
          false;
      }
    }

    /// <summary>
    /// Both accessors are empty, so subscribing stores nothing and no handler is ever called from
    /// this container. Code that needs to know about pending changes has to read HasChange instead.
    /// </summary>
    public event TrackableData.TrackerHasChangeSet HasChangeSet
    {
      // Discards the handler passed in; the remove accessor below likewise has no effect.
      add { }
      remove { }
    }

    /// <summary>
    /// Resets every non-null child in place rather than replacing it, so references held to the
    /// child trackers still point at the same objects. Null children stay null.
    /// </summary>
    public void Clear()
    {
      if(this.UserTracker != null)
        this.UserTracker.Clear();
      if(this.PlayTownTracker != null)
        this.PlayTownTracker.Clear();
      if(this.PlaySitesTracker != null)
        this.PlaySitesTracker.Clear();
      if(this.PlayBuildingsTracker != null)
        this.PlayBuildingsTracker.Clear();
      if(this.TownRoutesTracker != null)
        this.TownRoutesTracker.Clear();
      if(this.TownStatsTracker != null)
        this.TownStatsTracker.Clear();
      if(this.BuildingStatsTracker != null)
        this.BuildingStatsTracker.Clear();
      if(this.AdviserStatsTracker != null)
        this.AdviserStatsTracker.Clear();
      if(this.AssignedAdvisersTracker != null)
        this.AssignedAdvisersTracker.Clear();
      if(this.BuffsTracker != null)
        this.BuffsTracker.Clear();
      if(this.TownQuestTracker != null)
        this.TownQuestTracker.Clear();
      if(this.TownQuestMissionTracker != null)
        this.TownQuestMissionTracker.Clear();
      if(this.TimeQuestTracker != null)
        this.TimeQuestTracker.Clear();
      if(this.TimeQuestMission0Tracker != null)
        this.TimeQuestMission0Tracker.Clear();
      if(this.TimeQuestMission1Tracker != null)
        this.TimeQuestMission1Tracker.Clear();
      if(this.TimeQuestMission2Tracker != null)
        this.TimeQuestMission2Tracker.Clear();
      if(this.AchievementsTracker != null)
        this.AchievementsTracker.Clear();
      if(this.PurchasedShopProductCountsTracker != null)
        this.PurchasedShopProductCountsTracker.Clear();
      if(this.TownAlbumsTracker != null)
        this.TownAlbumsTracker.Clear();
      if(this.MiniGameScoresTracker != null)
        this.MiniGameScoresTracker.Clear();
      if(this.UserValuesTracker != null)
        this.UserValuesTracker.Clear();
      if(this.GiftsTracker != null)
        this.GiftsTracker.Clear();
      if(this.TimeValuesTracker != null)
        this.TimeValuesTracker.Clear();
    }
  
    /// <summary>
    /// Casting an object that is not an IUserContext throws InvalidCastException before anything is
    /// applied. A null argument passes the cast and then throws NullReferenceException at the first
    /// non-null child, because each step reads a member of the context.
    /// </summary>
    public void ApplyTo(object trackable) { this.ApplyTo((Domain.IUserContext)trackable); }
    /// <summary>
    /// Hands each non-null child the matching member of the context, read from the context at that
    /// step. The steps are independent and not transactional: if a child throws partway through,
    /// members before it have already been changed and those after it have not.
    /// </summary>
    public void ApplyTo(Domain.IUserContext trackable)
    {
      // User and PlayTown receive a poco tracker's property changes; the dictionary members below
      // receive per-key changes.
      if(this.UserTracker != null)
        this.UserTracker.ApplyTo(trackable.User);
      if(this.PlayTownTracker != null)
        this.PlayTownTracker.ApplyTo(trackable.PlayTown);
      if(this.PlaySitesTracker != null)
        this.PlaySitesTracker.ApplyTo(trackable.PlaySites);
      if(this.PlayBuildingsTracker != null)
        this.PlayBuildingsTracker.ApplyTo(trackable.PlayBuildings);
      if(this.TownRoutesTracker != null)
        this.TownRoutesTracker.ApplyTo(trackable.TownRoutes);
      if(this.TownStatsTracker != null)
        this.TownStatsTracker.ApplyTo(trackable.TownStats);
      if(this.BuildingStatsTracker != null)
        this.BuildingStatsTracker.ApplyTo(trackable.BuildingStats);
      if(this.AdviserStatsTracker != null)
        this.AdviserStatsTracker.ApplyTo(trackable.AdviserStats);
      if(this.AssignedAdvisersTracker != null)
        this.AssignedAdvisersTracker.ApplyTo(trackable.AssignedAdvisers);
      if(this.BuffsTracker != null)
        this.BuffsTracker.ApplyTo(trackable.Buffs);
      if(this.TownQuestTracker != null)
        this.TownQuestTracker.ApplyTo(trackable.TownQuest);
      if(this.TownQuestMissionTracker != null)
        this.TownQuestMissionTracker.ApplyTo(trackable.TownQuestMission);
      if(this.TimeQuestTracker != null)
        this.TimeQuestTracker.ApplyTo(trackable.TimeQuest);
      // Each numbered mission tracker is paired with the context member of the same number, so the
      // slot numbering in the tracker and in the context must agree.
      if(this.TimeQuestMission0Tracker != null)
        this.TimeQuestMission0Tracker.ApplyTo(trackable.TimeQuestMission0);
      if(this.TimeQuestMission1Tracker != null)
        this.TimeQuestMission1Tracker.ApplyTo(trackable.TimeQuestMission1);
      if(this.TimeQuestMission2Tracker != null)
        this.TimeQuestMission2Tracker.ApplyTo(trackable.TimeQuestMission2);
      if(this.AchievementsTracker != null)
        this.AchievementsTracker.ApplyTo(trackable.Achievements);
      if(this.PurchasedShopProductCountsTracker != null)
        this.PurchasedShopProductCountsTracker.ApplyTo(trackable.PurchasedShopProductCounts);
      if(this.TownAlbumsTracker != null)
        this.TownAlbumsTracker.ApplyTo(trackable.TownAlbums);
      if(this.MiniGameScoresTracker != null)
        this.MiniGameScoresTracker.ApplyTo(trackable.MiniGameScores);
      if(this.UserValuesTracker != null)
        this.UserValuesTracker.ApplyTo(trackable.UserValues);
      if(this.GiftsTracker != null)
        this.GiftsTracker.ApplyTo(trackable.Gifts);
      // Last pairing; it runs only when every earlier step has returned normally.
      if(this.TimeValuesTracker != null)
        this.TimeValuesTracker.ApplyTo(trackable.TimeValues);
    }
  
    /// <summary>
    /// Both interface overloads cast to this concrete type, so passing any other tracker
    /// implementation throws InvalidCastException. The generic type parameter does not widen what
    /// is accepted.
    /// </summary>
    public void ApplyTo(TrackableData.ITracker tracker) { this.ApplyTo((TrackableUserContextTracker)tracker); }
    public void ApplyTo(TrackableData.ITracker<Domain.IUserContext> tracker) { this.ApplyTo((TrackableUserContextTracker)tracker); }
    /// <summary>
    /// Forwards each non-null child to the same-named child of the target container, pairing them
    /// by property rather than by protobuf tag. What the merge does for each entry is up to each
    /// child tracker type. A null target throws NullReferenceException at the first non-null child.
    /// A target with a null child passes that null to the corresponding child call.
    /// </summary>
    public void ApplyTo(Domain.TrackableUserContextTracker tracker)
    {
      if(this.UserTracker != null)
        this.UserTracker.ApplyTo(tracker.UserTracker);
      if(this.PlayTownTracker != null)
        this.PlayTownTracker.ApplyTo(tracker.PlayTownTracker);
      if(this.PlaySitesTracker != null)
        this.PlaySitesTracker.ApplyTo(tracker.PlaySitesTracker);
      if(this.PlayBuildingsTracker != null)
        this.PlayBuildingsTracker.ApplyTo(tracker.PlayBuildingsTracker);
      if(this.TownRoutesTracker != null)
        this.TownRoutesTracker.ApplyTo(tracker.TownRoutesTracker);
      if(this.TownStatsTracker != null)
        this.TownStatsTracker.ApplyTo(tracker.TownStatsTracker);
      if(this.BuildingStatsTracker != null)
        this.BuildingStatsTracker.ApplyTo(tracker.BuildingStatsTracker);
      if(this.AdviserStatsTracker != null)
        this.AdviserStatsTracker.ApplyTo(tracker.AdviserStatsTracker);
      if(this.AssignedAdvisersTracker != null)
        this.AssignedAdvisersTracker.ApplyTo(tracker.AssignedAdvisersTracker);
      // Long-keyed trackers pair only with long-keyed trackers, Buffs here and Gifts below.
      if(this.BuffsTracker != null)
        this.BuffsTracker.ApplyTo(tracker.BuffsTracker);
      if(this.TownQuestTracker != null)
        this.TownQuestTracker.ApplyTo(tracker.TownQuestTracker);
      if(this.TownQuestMissionTracker != null)
        this.TownQuestMissionTracker.ApplyTo(tracker.TownQuestMissionTracker);
      if(this.TimeQuestTracker != null)
        this.TimeQuestTracker.ApplyTo(tracker.TimeQuestTracker);
      if(this.TimeQuestMission0Tracker != null)
        this.TimeQuestMission0Tracker.ApplyTo(tracker.TimeQuestMission0Tracker);
      if(this.TimeQuestMission1Tracker != null)
        this.TimeQuestMission1Tracker.ApplyTo(tracker.TimeQuestMission1Tracker);
      if(this.TimeQuestMission2Tracker != null)
        this.TimeQuestMission2Tracker.ApplyTo(tracker.TimeQuestMission2Tracker);
      if(this.AchievementsTracker != null)
        this.AchievementsTracker.ApplyTo(tracker.AchievementsTracker);
      if(this.PurchasedShopProductCountsTracker != null)
        this.PurchasedShopProductCountsTracker.ApplyTo(tracker.PurchasedShopProductCountsTracker);
      if(this.TownAlbumsTracker != null)
        this.TownAlbumsTracker.ApplyTo(tracker.TownAlbumsTracker);
      if(this.MiniGameScoresTracker != null)
        this.MiniGameScoresTracker.ApplyTo(tracker.MiniGameScoresTracker);
      if(this.UserValuesTracker != null)
        this.UserValuesTracker.ApplyTo(tracker.UserValuesTracker);
      if(this.GiftsTracker != null)
        this.GiftsTracker.ApplyTo(tracker.GiftsTracker);
      if(this.TimeValuesTracker != null)
        this.TimeValuesTracker.ApplyTo(tracker.TimeValuesTracker);
    }

    /// <summary>
    /// Same cast behaviour as the object overload of ApplyTo: a wrong type throws
    /// InvalidCastException, and null fails at the first member read.
    /// </summary>
    public void RollbackTo(object trackable) { this.RollbackTo((Domain.IUserContext)trackable); }
    /// <summary>
    /// Calls each child's rollback against the same context member that ApplyTo would use. The
    /// steps run in the same forward order, not reversed. As with ApplyTo, an exception partway
    /// through leaves earlier members rolled back and later ones untouched.
    /// </summary>
    public void RollbackTo(Domain.IUserContext trackable)
    {
      if(this.UserTracker != null)
        this.UserTracker.RollbackTo(trackable.User);
      if(this.PlayTownTracker != null)
        this.PlayTownTracker.RollbackTo(trackable.PlayTown);
      if(this.PlaySitesTracker != null)
        this.PlaySitesTracker.RollbackTo(trackable.PlaySites);
      if(this.PlayBuildingsTracker != null)
        this.PlayBuildingsTracker.RollbackTo(trackable.PlayBuildings);
      if(this.TownRoutesTracker != null)
        this.TownRoutesTracker.RollbackTo(trackable.TownRoutes);
      if(this.TownStatsTracker != null)
        this.TownStatsTracker.RollbackTo(trackable.TownStats);
      if(this.BuildingStatsTracker != null)
        this.BuildingStatsTracker.RollbackTo(trackable.BuildingStats);
      if(this.AdviserStatsTracker != null)
        this.AdviserStatsTracker.RollbackTo(trackable.AdviserStats);
      if(this.AssignedAdvisersTracker != null)
        this.AssignedAdvisersTracker.RollbackTo(trackable.AssignedAdvisers);
      if(this.BuffsTracker != null)
        this.BuffsTracker.RollbackTo(trackable.Buffs);
      if(this.TownQuestTracker != null)
        this.TownQuestTracker.RollbackTo(trackable.TownQuest);
      if(this.TownQuestMissionTracker != null)
        this.TownQuestMissionTracker.RollbackTo(trackable.TownQuestMission);
      if(this.TimeQuestTracker != null)
        this.TimeQuestTracker.RollbackTo(trackable.TimeQuest);
      if(this.TimeQuestMission0Tracker != null)
        this.TimeQuestMission0Tracker.RollbackTo(trackable.TimeQuestMission0);
      if(this.TimeQuestMission1Tracker != null)
        this.TimeQuestMission1Tracker.RollbackTo(trackable.TimeQuestMission1);
      if(this.TimeQuestMission2Tracker != null)
        this.TimeQuestMission2Tracker.RollbackTo(trackable.TimeQuestMission2);
      if(this.AchievementsTracker != null)
        this.AchievementsTracker.RollbackTo(trackable.Achievements);
      if(this.PurchasedShopProductCountsTracker != null)
        this.PurchasedShopProductCountsTracker.RollbackTo(trackable.PurchasedShopProductCounts);
      if(this.TownAlbumsTracker != null)
        this.TownAlbumsTracker.RollbackTo(trackable.TownAlbums);
      if(this.MiniGameScoresTracker != null)
        this.MiniGameScoresTracker.RollbackTo(trackable.MiniGameScores);
      if(this.UserValuesTracker != null)
        this.UserValuesTracker.RollbackTo(trackable.UserValues);
      if(this.GiftsTracker != null)
        this.GiftsTracker.RollbackTo(trackable.Gifts);
      // As in the matching ApplyTo step, this step is skipped when the tracker is null.
      if(this.TimeValuesTracker != null)
        this.TimeValuesTracker.RollbackTo(trackable.TimeValues);
    }
  
    /// <summary>
    /// Only this concrete type is accepted here as well; any other ITracker throws
    /// InvalidCastException at the cast.
    /// </summary>
    public void RollbackTo(TrackableData.ITracker tracker) { this.RollbackTo((TrackableUserContextTracker)tracker); }
    public void RollbackTo(TrackableData.ITracker<Domain.IUserContext> tracker) { this.RollbackTo((TrackableUserContextTracker)tracker); }
    /// <summary>
    /// Mirrors the tracker-to-tracker ApplyTo: each non-null child's RollbackTo is forwarded to the
    /// same-named child of the target. The target's children change here, not a live context.
    /// </summary>
    public void RollbackTo(Domain.TrackableUserContextTracker tracker)
    {
      if(this.UserTracker != null)
        this.UserTracker.RollbackTo(tracker.UserTracker);
      if(this.PlayTownTracker != null)
        this.PlayTownTracker.RollbackTo(tracker.PlayTownTracker);
      if(this.PlaySitesTracker != null)
        this.PlaySitesTracker.RollbackTo(tracker.PlaySitesTracker);
      if(this.PlayBuildingsTracker != null)
        this.PlayBuildingsTracker.RollbackTo(tracker.PlayBuildingsTracker);
      if(this.TownRoutesTracker != null)
        this.TownRoutesTracker.RollbackTo(tracker.TownRoutesTracker);
      if(this.TownStatsTracker != null)
        this.TownStatsTracker.RollbackTo(tracker.TownStatsTracker);
      if(this.BuildingStatsTracker != null)
        this.BuildingStatsTracker.RollbackTo(tracker.BuildingStatsTracker);
      if(this.AdviserStatsTracker != null)
        this.AdviserStatsTracker.RollbackTo(tracker.AdviserStatsTracker);
      if(this.AssignedAdvisersTracker != null)
        this.AssignedAdvisersTracker.RollbackTo(tracker.AssignedAdvisersTracker);
      if(this.BuffsTracker != null)
        this.BuffsTracker.RollbackTo(tracker.BuffsTracker);
      if(this.TownQuestTracker != null)
        this.TownQuestTracker.RollbackTo(tracker.TownQuestTracker);
      if(this.TownQuestMissionTracker != null)
        this.TownQuestMissionTracker.RollbackTo(tracker.TownQuestMissionTracker);
      if(this.TimeQuestTracker != null)
        this.TimeQuestTracker.RollbackTo(tracker.TimeQuestTracker);
      if(this.TimeQuestMission0Tracker != null)
        this.TimeQuestMission0Tracker.RollbackTo(tracker.TimeQuestMission0Tracker);
      if(this.TimeQuestMission1Tracker != null)
        this.TimeQuestMission1Tracker.RollbackTo(tracker.TimeQuestMission1Tracker);
      if(this.TimeQuestMission2Tracker != null)
        this.TimeQuestMission2Tracker.RollbackTo(tracker.TimeQuestMission2Tracker);
      if(this.AchievementsTracker != null)
        this.AchievementsTracker.RollbackTo(tracker.AchievementsTracker);
      if(this.PurchasedShopProductCountsTracker != null)
        this.PurchasedShopProductCountsTracker.RollbackTo(tracker.PurchasedShopProductCountsTracker);
      if(this.TownAlbumsTracker != null)
        this.TownAlbumsTracker.RollbackTo(tracker.TownAlbumsTracker);
      if(this.MiniGameScoresTracker != null)
        this.MiniGameScoresTracker.RollbackTo(tracker.MiniGameScoresTracker);
      if(this.UserValuesTracker != null)
        this.UserValuesTracker.RollbackTo(tracker.UserValuesTracker);
      if(this.GiftsTracker != null)
        this.GiftsTracker.RollbackTo(tracker.GiftsTracker);
      // Final step. Null children on this side are skipped here as in every other method, so a
      // container with some null children ignores those parts.
      if(this.TimeValuesTracker != null)
        this.TimeValuesTracker.RollbackTo(tracker.TimeValuesTracker);
    }
  }

}
