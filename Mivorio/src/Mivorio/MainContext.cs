/*
 * Holds the client's session state for the signed-in user and turns server pushes into game
 * events. When the server sends a user-context delta, the observer method snapshots a few currency
 * values and the play-site map, applies the tracker to G.UserContext, then checks each sub-tracker
 * and raises typed Ge events, with deltas computed against the snapshot. Fun-event pushes update
 * FunEventEntries, and after each push the affector lookup keyed by handler type is rebuilt from
 * that list. Other members cover the server clock offset, social-id matching, GM permission
 * checks, a mini-game rank cache and a local purchase lock set.
 */
using UnityEngine;
using System;
using System.Numerics;
using System.Collections.Generic;
using System.Linq;
using Domain;
using TrackableData;

namespace Mivorio
{
	/// <summary>
	/// Raised by the user-context handler when BasicTicket changes; Delta is the new value minus
	/// the value captured before the tracker was applied, and Reason and DataId carry the push's
	/// reason and tag.
	/// </summary>
	public class GeBasicTicketChanged : IGameEvent
	{
		public long Delta { get; set; }
		public UserContextChangeReason Reason { get; set; }
		public int DataId { get; set; }
	}

	/// <summary>
	/// Built the same way as the basic-ticket event, from the SpecialTicket property.
	/// </summary>
	public class GeSpecialTicketChanged : IGameEvent
	{
		public long Delta { get; set; }
		public UserContextChangeReason Reason { get; set; }
		public int DataId { get; set; }
	}

	public class GeGameUIModeChanged : IGameEvent
	{
		public GameUIMode Mode { get; set; }
	}

	public class GeTownRelocateStarted : IGameEvent
	{
	}

	public class GeTownRelocating : IGameEvent
	{
		public bool IsInitialized { get; set; }
	}

	public class GeTownRelocateCompleted : IGameEvent
	{
	}

	public class GeBuffChanged : IGameEvent
	{
	}

	public class GeTownRouteChanged : IGameEvent
	{
		public int Index { get; set; }
	}

	public class GeCarnivalStarted : IGameEvent
	{
	}

	public class GeCarnivalStopped : IGameEvent
	{
	}

	public class GeLanguageChanged : IGameEvent
	{
	}

	public class GeShowEfficiencyChanged : IGameEvent
	{
	}

	/// <summary>
	/// Raised once for each changed achievement whose new value is not null; IsCompleted is true
	/// when Progress is 100 or more.
	/// </summary>
	public class GeAchievementUpdated : IGameEvent
	{
		public int DataId { get; set; }
		public int Progress { get; set; }
		public bool IsCompleted { get; set; }
	}

	/// <summary>
	/// Raised for each adviser stat entry that was added or modified; removals raise nothing.
	/// </summary>
	public class GeAdviserAddedOrModified : IGameEvent
	{
		public int DataId { get; set; }
	}

	public class GeBuildingStatGacha : IGameEvent
	{
		public List<BlueprintGachaResult> ResultList { get; set; }
	}

    public class GeBuildingUpgradeUnitTypeChanged : IGameEvent
    {
    }

	public class GeAlbumPlay : IGameEvent
	{
		public int Chapter { get; set; }
	}

	public class GeTownPreviewPlay : IGameEvent
	{
		public int TownDataId { get; set; }
	}

	public class GeTownBuyPlay : IGameEvent
	{
		public int TownDataId { get; set; }
	}

	public class GeGameTimeProductBuyPlay : IGameEvent
	{
		public int DataId { get; set; }
	}

	public class GeSocialLoggedIn : IGameEvent
	{
		public bool IsFacebook { get; set; }
		public string SocialId { get; set; }
	}

	public class GeGiftChanged : IGameEvent
	{
	}
	public class GeFunEventChanged : IGameEvent
	{
	}
	public class GeSeenFePromotionsChanged : IGameEvent
	{
	}

	public class GeShopProductPurchaseCompleted : IGameEvent
	{
		public int ShopProductDataId { get; set; }
	}

    public class GeTutorialStepChanged : IGameEvent
    {
        public TutorialStep Step { get; set; }
    }

	/// <summary>
	/// Carries the flag passed to SetTutorialStart.
	/// </summary>
	public class GeTutorialStarted : IGameEvent
	{
		public bool IsStarted { get; set; }
	}
	
	public class GeUserValueChanged : IGameEvent
	{
	}

	public class MainContext : IUserEventObserver
	{
		public class BuildingUIUpdate
		{
			public bool IsUpdate { get; set; }
			public bool IsNew { get; set; }
			public int UpdateCount { get; set; }
			public bool IsBlink { get; set; }
		}

		public class MiniGameContext
		{
			public int GameId;
			public int DataId;
			public bool IsStop;
			public bool IsContinue;
		}

		public int Uid { get; set; }

		public TrackableUserServerConfig UserServerConfig { get; set; }
		public TrackableUserContext UserContext { get; set; }
		public UserRef User { get; set; }
		public GmUserRef GmUser { get; set; }
		public SocialBindingRef SocialBinding { get; set; }

		public GmLevel DefaultGmLevel { get; set; }
		/// <summary>
		/// Grants a level when it is at or below either DefaultGmLevel or the user's own GmLevel,
		/// so the higher of the two decides. For example, with default 1 and user 3, every level up
		/// to 3 passes. UserContext.User must be set before this is called.
		/// </summary>
		public bool HasPermission(GmLevel level)
		{
			return level <= DefaultGmLevel || level <= UserContext.User.GmLevel;
		}

		/// <summary>
		/// These social-id properties pass straight through to UserServerConfig, so it must be
		/// assigned before they are read or written; IsLoggedInAndMatchWithUserSocial compares
		/// against them.
		/// </summary>
		public string SocialGg
		{
			get { return UserServerConfig.SocialGg; }
			set { UserServerConfig.SocialGg = value; }
		}

		public string SocialGc
		{
			get { return UserServerConfig.SocialGc; }
			set { UserServerConfig.SocialGc = value; }
		}
		public string SocialFb
		{
			get { return UserServerConfig.SocialFb; }
			set { UserServerConfig.SocialFb = value; }
		}

		private GameUIMode _gameUIMode;

		public long MinRtt { get; set; }
		/// <summary>
		/// Offset added to server time to get client time. S2C and C2S are exact inverses: with +3
		/// s, server time T maps to T+3s and back to T.
		/// </summary>
		public TimeSpan S2CInterval { get; set; }

		public DateTime S2C(DateTime serverTime)
		{
			return serverTime + S2CInterval;
		}

		public DateTime C2S(DateTime clientTime)
		{
			return clientTime - S2CInterval;
		}
		public bool IsShowedDoubleChance { get; set; }
		public GameUIMode GameUIMode
		{
			get { return _gameUIMode; }
			// Raises GeGameUIModeChanged on every assignment, even when the value is unchanged.
			set
			{
				_gameUIMode = value;
				G.GameEventSystem.TriggerEvent(new GeGameUIModeChanged
				{
					Mode = value,
				});
			}
		}

        /// <summary>
        /// The starting value is read from local custom config under the same key the setter
        /// writes, so the choice carries across sessions.
        /// </summary>
        private BuildingUpgradeUnitType _buildingUpgradeUnit = (BuildingUpgradeUnitType)G.LoadCustomConfig("BuildingUpgradeUnitType");
        public BuildingUpgradeUnitType BuildingUpgradeUnit
        {
            get { return _buildingUpgradeUnit; }
            set
            {
                // The early return skips the config write and the event when the value is
                // unchanged.
                if (_buildingUpgradeUnit == value)
                    return;

                _buildingUpgradeUnit = value;
                G.SaveCustomConfig("BuildingUpgradeUnitType", (int)_buildingUpgradeUnit);

                G.GameEventSystem.TriggerEvent(new GeBuildingUpgradeUnitTypeChanged());
            }
        }
		
		public bool IsCarnivalPlay
		{
			// False when no Carnival is set.
			get { return Carnival != null && Carnival.State == CarnivalState.Play; }
		}

		public Carnival Carnival { get; set; }
		public TownPeople TownQuestAcceptor { get; set; }
		public TownPeople TimeQuestAcceptor { get; set; }
		public MiniGameContext CurrentMiniGameContext { get; set; }

		public Dictionary<int, BuildingUIUpdate> BuildingUIUpdates = new Dictionary<int, BuildingUIUpdate>();
		public List<int> AdviserUIUpdates = new List<int>();
		/// <summary>
		/// Rank data cached by data id and updated only through TrySetMiniGameRankData.
		/// </summary>
		public Dictionary<int, MiniGameRankData> MiniGameRankDataCache = new Dictionary<int, MiniGameRankData>();
		/// <summary>
		/// Keeps the newest rank data for each id. A new entry is stored when none exists;
		/// otherwise it replaces the old one only when its Version is strictly greater. For
		/// example, with Version 5 cached, an incoming 5 is ignored and an incoming 6 replaces it.
		/// </summary>
		public void TrySetMiniGameRankData(int dataId, MiniGameRankData rankData)
		{
			MiniGameRankData oldRankData;
			if (MiniGameRankDataCache.TryGetValue(dataId, out oldRankData))
			{
				if (oldRankData.Version < rankData.Version)
				{
					MiniGameRankDataCache[dataId] = rankData;
				}
			}
			else
			{
				MiniGameRankDataCache[dataId] = rankData;
			}
		}

		private bool _isTutorialStarted;

		public bool IsTutorialStarted()
		{
			return _isTutorialStarted;
		}

		public void SetTutorialStart(bool isStarted)
		{
			_isTutorialStarted = true;
			G.GameEventSystem.TriggerEvent(new GeTutorialStarted
			{
				IsStarted = isStarted
			});
		}

		/// <summary>
		/// Entry point for server user-context pushes. Order matters here. Old values must be
		/// captured before ApplyTo changes G.UserContext, because the event deltas and the
		/// site-unlock check compare against them. Version and context listeners are updated before
		/// any Ge event is raised, so event handlers read the already-updated state.
		/// </summary>
		void IUserEventObserver.UserContextChange(int version, TrackableUserContextTracker tracker, UserContextChangeReason reason, int tag)
		{
			// Serialized only for the log line.
			var src = GameDataJsonSerializer.Serialize(tracker);
			Debug.Log("-> OnUserContextChange(" + version + ", " + reason + ", " + tag + "): " + src);

			var oldGold = G.UserContext.User.Gold;
			var oldGem = G.UserContext.User.Gem;
			var oldPoint = G.UserContext.User.Point;
			var oldBasicTicket = G.UserContext.User.BasicTicket;
			var oldSpecialTicket = G.UserContext.User.SpecialTicket;

			// Copies the site map's pairs into a new dictionary so its contents from before
			// ApplyTo survive; the dictionary is created on first entry and stays null when there
			// are no sites.
			Dictionary<int, UcPlaySite> oldPlaySites = null;
			foreach (var x in G.UserContext.PlaySites)
			{
				if (oldPlaySites == null)
					oldPlaySites = new Dictionary<int, UcPlaySite>();

				oldPlaySites.Add(x.Key, x.Value);
			}

			tracker.ApplyTo(G.UserContext);
			G.UserContext.SetVersion(version);
			G.UserContext.NotifyContextChanged(tracker, reason, tag);

			// Achievement events fire for each changed key; entries whose new value is null are
			// skipped.
			if (tracker.AchievementsTracker.HasChange)
			{
				foreach (var pair in tracker.AchievementsTracker.ChangeMap)
				{
					var achievementDataId = pair.Key;
					var achievementData = AchievementData.Table.TryGet(achievementDataId);

					var newValue = pair.Value.NewValue;
					if (newValue == null)
						continue;

					var progress = newValue.GetProgress(achievementData);

					G.GameEventSystem.TriggerEvent(new GeAchievementUpdated
					{
						DataId = pair.Key,
						Progress = progress,
						IsCompleted = (progress >= 100),
					});
					
					// Social achievement progress is pushed only when the signed-in platform
					// account matches the id stored in the user's server config.
					if (IsLoggedInAndMatchWithUserSocial)
					{
						var socialId = achievementData.SocialId;
						if (achievementData == null || string.IsNullOrEmpty(socialId))
							continue;

						G.PelvarelSocial.TryUpdateAchievement(socialId, progress);
					}
				}
			}
            
			// One event per push, however many assignments changed.
			if (tracker.AssignedAdvisersTracker.HasChange)
			{
				G.GameEventSystem.TriggerEvent(new GeAssignAdviserChanged());
			}

			if (tracker.AdviserStatsTracker.HasChange)
			{
				foreach (var pair in tracker.AdviserStatsTracker.ChangeMap)
				{
					// Only Add and Modify operations produce events.
					if (pair.Value.Operation != TrackableDictionaryOperation.Add &&
					             pair.Value.Operation != TrackableDictionaryOperation.Modify)
						continue;

					G.GameEventSystem.TriggerEvent(new GeAdviserAddedOrModified
					{
						DataId = pair.Key
					});
				}
			}

            if (tracker.BuffsTracker.HasChange)
            {
                G.GameEventSystem.TriggerEvent(new GeBuffChanged());
            }

			// An unlock event fires when a site is added already unlocked, or when a modified site
			// goes from locked in the snapshot to unlocked. A site that stays unlocked raises
			// nothing.
			if (tracker.PlaySitesTracker.HasChange)
			{
				foreach (var pair in tracker.PlaySitesTracker.ChangeMap)
				{
					if (pair.Value.Operation == TrackableDictionaryOperation.Add)
					{
						if (pair.Value.NewValue.IsUnlocked)
						{
							G.GameEventSystem.TriggerEvent(new GeTownSiteUnlocked
							{
								SiteIndex = pair.Key
							});
						}
					}

					if (pair.Value.Operation == TrackableDictionaryOperation.Modify)
					{
						var oldSite = oldPlaySites[pair.Key];
						if (!oldSite.IsUnlocked)
						{
							if (pair.Value.NewValue.IsUnlocked)
							{
								G.GameEventSystem.TriggerEvent(new GeTownSiteUnlocked
								{
									SiteIndex = pair.Key
								});
							}
						}
					}
				}
			}
			
			// Add and remove events use the user's Chapter as it stands after the tracker was
			// applied.
			if (tracker.PlayBuildingsTracker.HasChange)
			{
				foreach (var pair in tracker.PlayBuildingsTracker.AddItems)
				{
					G.GameEventSystem.TriggerEvent(new GeAddPlayBuilding
					{
						Chapter = UserContext.User.Chapter,
						SiteIndex = pair.Key,
						BuildingDataId = pair.Value.DataId,
					});
				}

				foreach (var pair in tracker.PlayBuildingsTracker.RemoveItems)
				{
					G.GameEventSystem.TriggerEvent(new GeRemovePlayBuilding
					{
						Chapter = UserContext.User.Chapter,
						SiteIndex = pair.Key,
					});
				}
			}
			
			// For each watched user property, the new value comes from the tracker and the old
			// value from the snapshot taken before ApplyTo. For example, gold of 1000 before and
			// 1250 after gives Delta 250, and spending gives a negative delta.
			if (tracker.UserTracker.HasChange)
			{
				TrackablePocoTracker<IUcUser>.Change value;
				if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.Gold, out value))
				{
					// Gold is unboxed as BigInteger, while gem, point and tickets are unboxed as
					// long. An unboxing cast must name the exact stored type or it throws
					// InvalidCastException.
					var newGold = (BigInteger)value.NewValue;
					G.GameEventSystem.TriggerEvent(new GeGoldChanged
					{
						Delta = newGold - oldGold,
						Reason = reason,
						DataId = tag,
					});
				}
				if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.Gem, out value))
				{
					var newGem = (long)value.NewValue;
					G.GameEventSystem.TriggerEvent(new GeGemChanged
					{
						Delta = newGem - oldGem,
						Reason = reason,
						DataId = tag,
					});

					// Tracking receives the new absolute gem amount, not the delta.
					G.PelvarelEsManager.TrackGemAmount(newGem);
				}
				if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.Point, out value))
				{
					var newPoint = (long)value.NewValue;
					G.GameEventSystem.TriggerEvent(new GePointChanged
					{
						Delta = newPoint - oldPoint,
						Reason = reason,
						DataId = tag,
					});
				}
				if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.BasicTicket, out value))
				{
					var newBasicTicket = (long)value.NewValue;
					G.GameEventSystem.TriggerEvent(new GeBasicTicketChanged
					{
						Delta = newBasicTicket - oldBasicTicket,
						Reason = reason,
						DataId = tag,
					});
				}
				if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.SpecialTicket, out value))
				{
					var newSpecialTicket = (long)value.NewValue;
					G.GameEventSystem.TriggerEvent(new GeSpecialTicketChanged
					{
						Delta = newSpecialTicket - oldSpecialTicket,
						Reason = reason,
						DataId = tag,
					});
				}
				// The leaderboard is sent G.UserContext.User.Chapter, which after ApplyTo holds
				// the same new chapter value.
				if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.Chapter, out value))
				{
					var chapter = (int)value.NewValue;
					
					if (IsLoggedInAndMatchWithUserSocial)
					{
						G.PelvarelSocial.TryUpdateLeaderboard(LeaderBoardData.Table.GetSocialId(LeaderBoardType.Chapter), G.UserContext.User.Chapter);
					}

					G.PelvarelEsManager.TrackEvent_Chapter(chapter);
				}
                // These totals are forwarded as absolute running counts; each int or long cast
                // must match the stored type for the unboxing to succeed.
                if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.TotalGemUse, out value))
                {
                    var totalGemUse = (long)value.NewValue;
                    G.PelvarelEsManager.TrackGemUse(totalGemUse);
                }
                if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.TotalSpecialTicketUse, out value))
                {
                    var totalSpecialTicketUse = (int)value.NewValue;
                    G.PelvarelEsManager.TrackSpecialTicketUse(totalSpecialTicketUse);
                }
                if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.TotalShopPromotionBuy, out value))
                {
                    var totalShopPromotionBuy = (int)value.NewValue;
                    G.PelvarelEsManager.TrackShopPromotionBuy(totalShopPromotionBuy);
                }
                if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.TotalShopBlueprintBuy, out value))
                {
                    var totalShopBlueprintBuy = (int)value.NewValue;
                    G.PelvarelEsManager.TrackShopBlueprintBuy(totalShopBlueprintBuy);
                }

                if (tracker.UserTracker.ChangeMap.TryGetValue(TrackableUcUser.PropertyTable.TutorialStep, out value))
                {
                    G.GameEventSystem.TriggerEvent(new GeTutorialStepChanged
                    {
                        Step = (TutorialStep)value.NewValue
                    });
                }
			}

			// Only modified routes raise events; added or removed routes do not.
			if (tracker.TownRoutesTracker.HasChange)
			{
				foreach (var pair in tracker.TownRoutesTracker.ModifyItems)
				{
					G.GameEventSystem.TriggerEvent(new GeTownRouteChanged
					{
						Index = pair.Key
					});
				}
			}

			if (tracker.GiftsTracker.HasChange)
			{
				G.GameEventSystem.TriggerEvent(new GeGiftChanged());
			}

			if (tracker.UserValuesTracker.HasChange)
			{
				G.GameEventSystem.TriggerEvent(new GeUserValueChanged());
			}
		}

		/// <summary>
		/// Applies added, then modified, then removed fun events, and any of the lists may be null.
		/// Added events get a handler, are started and are stored. Modified ones are matched by Id
		/// and notified. Removed ones are stopped and dropped. Affectors are then rebuilt from the
		/// resulting list before GeFunEventChanged is raised, so listeners see the refreshed
		/// lookup.
		/// </summary>
		void IUserEventObserver.FunEventChange(List<TrackableFunEvent> added, List<TrackableFunEvent> modified, List<int> removed)
		{
			// A null list logs as an empty string.
			var addStr = added != null ? string.Join(",", added.Select(e => e.Id.ToString()).ToArray()) : string.Empty;
			var modifyStr = modified != null ? string.Join(",", modified.Select(e => e.Id.ToString()).ToArray()) : string.Empty;
			var remStr = removed != null ? string.Join(",", removed.Select(e => e.ToString()).ToArray()) : string.Empty;
			Debug.LogFormat("added={0} modified={1} removed={2}", addStr, modifyStr, remStr);
			
			if (added != null)
			{
				foreach (var t in added)
				{
					// The handler is created and started before the entry is stored, so lookups
					// only ever see started handlers from this path.
					var funEvent = FunEventEntry.CreateFrom(t);
					funEvent.CreateHandler(null);
					funEvent.Handler.OnStart();

					FunEventEntries.Add(funEvent);
					Debug.LogFormat("FunEvent Start id={0} type={1} tag={2}", funEvent.Id, funEvent.Data.Type, funEvent.Data.Tag);
				}
			}

			if (modified != null)
			{
				foreach (var te in modified)
				{
					// Matches the first entry with the same Id; an unknown id logs an error and is
					// skipped.
					var entry = FunEventEntries.Find(ee => ee.Id == te.Id);
					if (entry != null)
					{
						entry.Handler.OnParamChanged();
					}
					else
					{
						Debug.LogErrorFormat("Cannot find funevent for modify id={0}", te.Id);
						continue;
					}
					Debug.LogFormat("FunEvent ParamChanged id={0} type={1} tag={2}", entry.Id, entry.Data.Type, entry.Data.Tag);
				}
			}
			
			if (removed != null)
			{
				foreach (var id in removed)
				{
					// An unknown id on removal only logs a warning, so a duplicate stop is
					// harmless.
					var entry = FunEventEntries.Find(ee => ee.Id == id);
					if (entry != null)
					{
						entry.Handler.OnStop();
						FunEventEntries.Remove(entry);
						Debug.LogFormat("FunEvent Stop id={0} type={1} tag={2}", entry.Id, entry.Data.Type, entry.Data.Tag);
					}
					else
					{
						Debug.LogWarningFormat("Cannot find funevent for remove id={0}", id);
					}
				}
			}
			RefreshHandlers();

			G.GameEventSystem.TriggerEvent(new GeFunEventChanged());
		}

		public List<FunEventEntry> FunEventEntries = new List<FunEventEntry>();
		/// <summary>
		/// Lookup from HandlerType to affectors, derived from FunEventEntries by RefreshHandlers;
		/// it is stale until the next refresh whenever entries change.
		/// </summary>
		public Dictionary<Type, List<IFunEventAffector>> FunEventAffectors = new Dictionary<Type, List<IFunEventAffector>>();

		/// <summary>
		/// Rebuilds from scratch, with one list per HandlerType and one affector per entry, in
		/// entry order. For example, two entries of type A and one of type B give A with two
		/// affectors and B with one.
		/// </summary>
		private void RefreshHandlers()
		{
			FunEventAffectors.Clear();
			foreach (var e in FunEventEntries)
			{
				List<IFunEventAffector> affectors;
				if (FunEventAffectors.TryGetValue(e.HandlerType, out affectors))
				{
					affectors.Add(e.Handler.GetAffector());
				}
				else
				{
					affectors = new List<IFunEventAffector>();
					affectors.Add(e.Handler.GetAffector());
					FunEventAffectors.Add(e.HandlerType, affectors);
				}
			}
		}

		/// <summary>
		/// Returns the cached list itself when present, so a caller that changes it alters the
		/// lookup until the next rebuild; otherwise it returns a new empty list.
		/// </summary>
		public List<IFunEventAffector> GetFunEventAffectors(Type handlerType)
		{
			List<IFunEventAffector> affectors;
			if (FunEventAffectors.TryGetValue(handlerType, out affectors))
			{
				return affectors;
			}
			return new List<IFunEventAffector>();
		}

		/// <summary>
		/// Filters by the handler's runtime type with an exact match, so subclasses are excluded,
		/// and sorts the results by Id in ascending order.
		/// </summary>
		public List<FunEventEntry> GetFunEventEntry(Type handlerType)
		{
			return FunEventEntries.Where(e => e.Handler.GetType() == handlerType).OrderBy(e => e.Id).ToList();
		}

		public List<int> SeenPromotionIdList = new List<int>();
		
		/// <summary>
		/// Adds the ids of the current FePromotion entries to the seen list. Union drops
		/// duplicates, so repeated calls do not grow the list.
		/// </summary>
		public void SetCurrentFePromotionSeen()
		{
			var list = GetFunEventEntry(typeof(FePromotion)).Select(e => e.Id).ToList();
			SeenPromotionIdList = SeenPromotionIdList.Union(list).ToList();
			G.GameEventSystem.TriggerEvent(new GeSeenFePromotionsChanged());
		}
		

		/// <summary>
		/// Forwards the kick reason to the application component.
		/// </summary>
		void IUserEventObserver.Kicked(KickReason reason)
		{
			G.ApplicationComponent.SetKickReason(reason);
		}

		/// <summary>
		/// True only when signed in with Gg or Gc, the platform user id is non-empty, and it equals
		/// SocialGg on Android or SocialGc on iOS. Any other platform returns false.
		/// </summary>
		public bool IsLoggedInAndMatchWithUserSocial
		{
			get
			{
				if (!G.PelvarelSocial.IsLoggedInGgOrGc)
					return false;

				var userId = G.PelvarelSocial.UserId;
				if (String.IsNullOrEmpty(userId))
					return false;

				if (G.IsAndroid)
					return (userId == SocialGg);
				else if (G.IsIOS)
					return (userId == SocialGc);
				return false;
			}
		}

		/// <summary>
		/// The same check for Facebook: the Facebook user id must be non-empty and equal
		/// G.SocialFb.
		/// </summary>
		public bool IsFacebookLoggedInAndMatchWithUserSocial
		{
			get
			{
				if (!G.PelvarelSocial.IsLoggedInFacebook)
					return false;
				
				var userId = G.PelvarelSocial.FacebookUserId;
				if (String.IsNullOrEmpty(userId))
					return false;
				
				return (userId == G.SocialFb);
			}
		}
		
		/// <summary>
		/// Product ids whose purchase is locked locally. The Contains checks keep each id at most
		/// once, so locking or unlocking twice has the same effect as once.
		/// </summary>
		private List<int> _lockedPurchaseProducts = new List<int>();

		/// <summary>
		/// The ShopProductData overloads delegate by Id to the int versions.
		/// </summary>
		public bool IsPurchaseLocked(ShopProductData data)
		{
			return IsPurchaseLocked(data.Id);
		}

		public bool IsPurchaseLocked(int id)
		{
			return _lockedPurchaseProducts.Contains(id);
		}

		public void LockPurchase(ShopProductData data)
		{
			LockPurchase(data.Id);
		}
		
		public void LockPurchase(int id)
		{
			if (!_lockedPurchaseProducts.Contains(id))
			{
				_lockedPurchaseProducts.Add(id);
			}
		}
		
		public void UnlockPurchase(ShopProductData data)
		{
			UnlockPurchase(data.Id);
		}

		public void UnlockPurchase(int id)
		{
			if (_lockedPurchaseProducts.Contains(id))
			{
				_lockedPurchaseProducts.Remove(id);
			}
		}
	}
}
