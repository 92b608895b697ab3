/*
 * Runs the live town scene. It builds the ground, sites, saved buildings, people, vehicles, map
 * units, totems and mini game from the user's current play town, then keeps them moving with
 * coroutines started on this component. Handlers registered in OnEnable turn game events into
 * building construction and demolition, UI mode changes, info refreshes and several presentation
 * sequences. ProcessUpdate waits for _isTownRelocateCompleted, plays the greeting and then polls
 * timed server state once a second until the town has been photographed. It then asks the server
 * to relocate and raises GeTownRelocateStarted, whose handler runs TownRelocation to tear the town
 * down and call Initialize again. The album, preview and purchase sequences hide the live town off
 * screen and build a separate viewer ground, which they destroy afterwards.
 */
using Akka;
using Domain;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TrackableData;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
	public class TownManager : MonoBehaviour
	{
		/// <summary>
		/// Chapter captured by Initialize; add and remove building events carrying any other
		/// chapter are dropped.
		/// </summary>
		int _chapter;
		/// <summary>
		/// Table row of the play town, read for bgm, leader, villager and vehicle lists, the
		/// carnival id and the talk lists.
		/// </summary>
		TownData _townData;

		TownGround _townGround;
		/// <summary>
		/// Sites in waypoint reading order, so a list index equals the site index used by events,
		/// user building lookups and GetTownSite.
		/// </summary>
		List<TownSite> _townSiteList = new List<TownSite>();
		/// <summary>
		/// Every spawned person: advisers, villagers, the leader and people placed at site
		/// entrances; the spawn loops remove and destroy the ones flagged IsWaitForExit.
		/// </summary>
		List<TownPeople> _townPeopleList = new List<TownPeople>();
		List<TownVehicle> _townVehicleList = new List<TownVehicle>();
		List<TownTotem> _townTotemList = new List<TownTotem>();
		/// <summary>
		/// Map-placed units from CreateTownUnit; they are tracked here only so
		/// SetVisibleRenderObjectAll can hide and show them.
		/// </summary>
		List<CbUnit> _townUnitList = new List<CbUnit>();
		TownMiniGame _townMiniGame;

		/// <summary>
		/// Map and path finder of the current ground, shared by every spawn call; both are replaced
		/// on each Initialize.
		/// </summary>
		MapData _mapData;
		PathFinder _pathFinder;

		/// <summary>
		/// Dimming overlay child found in Awake and driven only through SetBlackCurtain.
		/// </summary>
		GameObject _blackCurtain;
		SpriteRenderer _blackCurtainSr;

		/// <summary>
		/// Gate that ProcessUpdate waits on; TownRelocation holds it false until its fade-in ends,
		/// so the rebuilt town does not start greeting or polling behind the loading screen.
		/// </summary>
		bool _isTownRelocateCompleted;

		/// <summary>
		/// Last request times, one per timed server refresh, used to send each request at most once
		/// per second; they start at DateTime.MinValue, so the first expired check sends at once.
		/// </summary>
		DateTime _lastTimeBuffCheck;
		DateTime _lastTimeQuestUpdate;
		DateTime _lastShopAdviserUpdate;
		DateTime _lastShopBlueprintUpdate;

		void Awake()
		{
			// If the child is missing, the .gameObject access throws, and SetBlackCurtain uses
			// both references without null checks.
			_blackCurtain = transform.Find("BlackCurtain").gameObject;
			_blackCurtainSr = _blackCurtain.GetComponent<SpriteRenderer>();
		}

		void OnEnable()
		{
			// Every handler is added here and removed in OnDisable with the same method group, so
			// a new event must be added to both lists to avoid a handler outliving the component.
			G.GameEventSystem.RegisterHandler(typeof(GeGameSceneStart), OnGeGameSceneStart);
			G.GameEventSystem.RegisterHandler(typeof(GeTownSiteUnlocked), OnGeTownSiteUnlocked);
			G.GameEventSystem.RegisterHandler(typeof(GeAddPlayBuilding), OnGeAddPlayBuilding);
			G.GameEventSystem.RegisterHandler(typeof(GeRemovePlayBuilding), OnGeRemovePlayBuilding);
			G.GameEventSystem.RegisterHandler(typeof(GeGameUIModeChanged), OnGeGameUIModeChanged);

			G.GameEventSystem.RegisterHandler(typeof(GeTownRelocateStarted), OnGeTownRelocateStarted);
			G.GameEventSystem.RegisterHandler(typeof(GeBuffChanged), OnGeBuffChanged);
			G.GameEventSystem.RegisterHandler(typeof(GeBuildingUpgradeUnitTypeChanged), OnGeBuildingUpgradeUnitTypeChanged);
			G.GameEventSystem.RegisterHandler(typeof(GeLanguageChanged), OnGeLanguageChanged);
			G.GameEventSystem.RegisterHandler(typeof(GeShowEfficiencyChanged), OnGeShowEfficiencyChanged);
			G.GameEventSystem.RegisterHandler(typeof(GeGoldChanged), OnGeGoldChanged);
			G.GameEventSystem.RegisterHandler(typeof(GeAchievementUpdated), OnGeAchievementUpdated);
			G.GameEventSystem.RegisterHandler(typeof(GeBuildingStatGacha), OnGeBuildingStatGacha);
			G.GameEventSystem.RegisterHandler(typeof(GeAlbumPlay), OnGeAlbumPlay);
			G.GameEventSystem.RegisterHandler(typeof(GeTownPreviewPlay), OnGeTownPreviewPlay);
			G.GameEventSystem.RegisterHandler(typeof(GeTownBuyPlay), OnGeTownBuyPlay);
			G.GameEventSystem.RegisterHandler(typeof(GeGameTimeProductBuyPlay), OnGeGameTimeProductBuyPlay);

		}

		void OnDisable()
		{
			G.GameEventSystem.UnregisterHandler(typeof(GeGameSceneStart), OnGeGameSceneStart);
			G.GameEventSystem.UnregisterHandler(typeof(GeTownSiteUnlocked), OnGeTownSiteUnlocked);
			G.GameEventSystem.UnregisterHandler(typeof(GeAddPlayBuilding), OnGeAddPlayBuilding);
			G.GameEventSystem.UnregisterHandler(typeof(GeRemovePlayBuilding), OnGeRemovePlayBuilding);
			G.GameEventSystem.UnregisterHandler(typeof(GeGameUIModeChanged), OnGeGameUIModeChanged);

			G.GameEventSystem.UnregisterHandler(typeof(GeTownRelocateStarted), OnGeTownRelocateStarted);
			G.GameEventSystem.UnregisterHandler(typeof(GeBuffChanged), OnGeBuffChanged);
			G.GameEventSystem.UnregisterHandler(typeof(GeBuildingUpgradeUnitTypeChanged), OnGeBuildingUpgradeUnitTypeChanged);
			G.GameEventSystem.UnregisterHandler(typeof(GeLanguageChanged), OnGeLanguageChanged);
			G.GameEventSystem.UnregisterHandler(typeof(GeShowEfficiencyChanged), OnGeShowEfficiencyChanged);
			G.GameEventSystem.UnregisterHandler(typeof(GeGoldChanged), OnGeGoldChanged);
			G.GameEventSystem.UnregisterHandler(typeof(GeAchievementUpdated), OnGeAchievementUpdated);
			G.GameEventSystem.UnregisterHandler(typeof(GeBuildingStatGacha), OnGeBuildingStatGacha);
			G.GameEventSystem.UnregisterHandler(typeof(GeAlbumPlay), OnGeAlbumPlay);
			G.GameEventSystem.UnregisterHandler(typeof(GeTownPreviewPlay), OnGeTownPreviewPlay);
			G.GameEventSystem.UnregisterHandler(typeof(GeTownBuyPlay), OnGeTownBuyPlay);
			G.GameEventSystem.UnregisterHandler(typeof(GeGameTimeProductBuyPlay), OnGeGameTimeProductBuyPlay);
		}

		void OnGeGameSceneStart(IGameEvent arg)
		{
			// The scene start is the first build, so the gate is opened before Initialize and the
			// new ProcessUpdate passes its wait at once.
			_isTownRelocateCompleted = true;
			Initialize();
		}

		void OnGeTownSiteUnlocked(IGameEvent arg)
		{
			GeTownSiteUnlocked e = arg as GeTownSiteUnlocked;
			// An index outside the site list is ignored, e.g. site 7 in a town with 5 sites.
			if (e.SiteIndex < 0 || e.SiteIndex >= _townSiteList.Count)
				return;

			TownSite townSite = _townSiteList[e.SiteIndex];
			townSite.UpdateSiteIconAndBoard();
		}

		void OnGeAddPlayBuilding(IGameEvent arg)
		{
			GeAddPlayBuilding e = arg as GeAddPlayBuilding;
			// Events for another chapter are dropped; a failed build, from a bad index or a
			// refusal by TownSite, shows the building name in an error box.
			if (_chapter != e.Chapter)
				return;

			if (ConstructBuilding(e.SiteIndex, e.BuildingDataId, true) == false) {
				TownBuildingData buildingData = TownBuildingData.Table.TryGet(e.BuildingDataId);
				IfMsgBox.ShowMsgBox(ResultCode.Unknown, buildingData.Name);
			}
		}

		void OnGeRemovePlayBuilding(IGameEvent arg)
		{
			GeRemovePlayBuilding e = arg as GeRemovePlayBuilding;
			if (_chapter != e.Chapter)
				return;

			if (DemolishBuilding(e.SiteIndex) == false) {
				// The placeholder name stays when the index is out of range or the site holds no
				// building (DataId 0).
				string buildingName = "???";
				if (e.SiteIndex >= 0 && e.SiteIndex < _townSiteList.Count) {
					TownSite townSite = _townSiteList[e.SiteIndex];
					int dataId = townSite.TownBuilding != null ? townSite.TownBuilding.DataId : 0;
					if (dataId != 0) {
						TownBuildingData buildingData = TownBuildingData.Table.TryGet(dataId);
						buildingName = buildingData.Name;
					}
				}

				IfMsgBox.ShowMsgBox(ResultCode.Unknown, buildingName);
			}
		}

		void OnGeGameUIModeChanged(IGameEvent arg)
		{
			GeGameUIModeChanged e = arg as GeGameUIModeChanged;
			ChangeUIMode(e.Mode);
		}
		
		void OnGeTownRelocateStarted(IGameEvent arg)
		{
			// StopAllCoroutines ends every coroutine started on this component, including
			// ProcessUpdate, the spawn loops, the carnival and any presentation, so none of them
			// run against the town being destroyed; coroutines on the site and people objects are
			// stopped separately.
			StopAllCoroutines();
			StartCoroutine(TownRelocation());
		}

		void OnGeBuffChanged(IGameEvent arg)
		{
			// Buff, upgrade type and gold changes all funnel into one refresh of every built
			// building's info.
			AllBuildingUpdateInfo();
		}

		void OnGeBuildingUpgradeUnitTypeChanged(IGameEvent arg)
		{
			AllBuildingUpdateInfo();
		}

		void OnGeLanguageChanged(IGameEvent arg)
		{
			// Clears cached UI data for every buff row so it can be rebuilt in the new language.
			foreach (BuffData v in BuffData.Table.Values) {
				GameDataExtension.ClearUiCache(v);
			}
		}

		void OnGeShowEfficiencyChanged(IGameEvent arg)
		{
			// Copies the global show-information flag onto every built building; empty sites are
			// skipped.
			foreach (TownSite townSite in _townSiteList) {
				if (townSite.TownBuilding != null)
					townSite.TownBuilding.IsShowEfficiency = G.IsShowInformation;
			}
		}

		void OnGeGoldChanged(IGameEvent arg)
		{
			AllBuildingUpdateInfo();
		}

		void OnGeAchievementUpdated(IGameEvent arg)
		{
		}

		void OnGeBuildingStatGacha(IGameEvent arg)
		{
			GeBuildingStatGacha e = arg as GeBuildingStatGacha;
			// Accumulates per-building flags in the shared BuildingUIUpdates map for UI to read;
			// two results for the same building give UpdateCount 2, and IsNew comes from the later
			// one.
			Dictionary<int, MainContext.BuildingUIUpdate> updates = G.MainContext.BuildingUIUpdates;
			foreach (BlueprintGachaResult v in e.ResultList) {
				int buildingDataId = v.DataId;
				if (updates.ContainsKey(buildingDataId) == false)
					updates.Add(buildingDataId, new MainContext.BuildingUIUpdate());

				updates[buildingDataId].IsUpdate = true;
				updates[buildingDataId].IsNew = v.IsNew();
				updates[buildingDataId].UpdateCount++;
			}
		}

		void OnGeAlbumPlay(IGameEvent arg)
		{
			// 타운 지도 인게임 제조 카메라 연출.
			GeAlbumPlay e = arg as GeAlbumPlay;
			// Presentation coroutines start on this component, so a relocation that begins
			// meanwhile stops them too.
			StartCoroutine(ProcessAlbumPlay(e.Chapter));
		}

		void OnGeTownPreviewPlay(IGameEvent arg)
		{
			// 분양 타운 제조 카메라 연출.
			GeTownPreviewPlay e = arg as GeTownPreviewPlay;
			StartCoroutine(ProcessTownPreviewPlay(e));
		}

		void OnGeTownBuyPlay(IGameEvent arg)
		{
			// 타운 분양 연출.
			GeTownBuyPlay e = arg as GeTownBuyPlay;
			StartCoroutine(ProcessTownBuyPlay(e.TownDataId));
		}

		void OnGeGameTimeProductBuyPlay(IGameEvent arg)
		{
			// 게임 시간 상품 구입 연출.
			GeGameTimeProductBuyPlay e = arg as GeGameTimeProductBuyPlay;
			StartCoroutine(ProcessGameTimeProductBuyPlay(e.DataId));
		}
		
		void AllBuildingUpdateInfo()
		{
			// Empty sites have no building and are skipped.
			foreach (TownSite townSite in _townSiteList) {
				if (townSite.TownBuilding != null) {
					townSite.TownBuilding.UpdateInfo();
				}
			}
		}

		/// <summary>
		/// Swaps the whole town behind a loading screen: it blocks input, fades to black, destroys
		/// the old ground and mini game, empties the lists and runs Initialize between two
		/// GeTownRelocating events. It keeps the screen up for at least five seconds, fades back,
		/// and only then reopens the gate and raises GeTownRelocateCompleted.
		/// </summary>
		IEnumerator TownRelocation()
		{
			G.UiManager.ShowBlock(true);

			// Closed before Initialize, so the ProcessUpdate that Initialize starts waits until
			// the fade-in has finished.
			_isTownRelocateCompleted = false;

			DateTime loadingStartTime = DateTime.Now;
			
			GameObject loadingGo = G.ResourceManager.Instantiate("Prefab/Ui/Loading", G.UiManager.GuiCanvas.transform);
			IfLoading ifLoading = loadingGo.GetComponent<IfLoading>();
			ifLoading.Setup(
				"Prefab/Etc/NighttimeGetaway",
				"Sound/Bgm/HorseCart",
				new Color(0.15f, 0.15f, 0.15f)
			);

			// Black
			yield return ifLoading.Fadeout(2);

			// 기존 타운 정리
			if (_townGround != null) {
				// Sites, people, vehicles, units and totems were created under the ground's
				// transform, so destroying the ground takes them along; the lists are emptied
				// afterwards so no stale references remain.
				Destroy(_townGround.gameObject);
			}
			if (_townMiniGame != null) {
				Destroy(_townMiniGame.gameObject);
			}
			_townSiteList.Clear();
			_townPeopleList.Clear();
			_townVehicleList.Clear();
			_townTotemList.Clear();
			_townUnitList.Clear();

			// Raised twice, once before Initialize with IsInitialized left unset and once after
			// with it true, so listeners can tell the teardown phase from the rebuilt phase.
			G.GameEventSystem.TriggerEvent(new GeTownRelocating());

			// 새로운 타운 초기화
			Initialize();

			G.GameEventSystem.TriggerEvent(new GeTownRelocating() { IsInitialized = true });

			TimeSpan elapsedTime = DateTime.Now - loadingStartTime;
			// Example: if teardown and Initialize took 1.2 seconds, the coroutine waits another
			// 3.8 seconds before fading in.
			if (elapsedTime.TotalSeconds < 5.0f) {	// 로딩 시간을 최소 5초로 한다.
				yield return new WaitForSeconds(5.0f - (float)elapsedTime.TotalSeconds);
			}

			// Unblack
			yield return ifLoading.Fadein(2);
			Destroy(loadingGo);

			G.UiManager.HideBlock(true);

			_isTownRelocateCompleted = true;

			G.GameEventSystem.TriggerEvent(new GeTownRelocateCompleted());
		}

		/// <summary>
		/// Builds the town from user context in a fixed order: chapter and town row, then ground,
		/// camera bounds, map and path finder, which every later placement needs, then sites with
		/// their saved buildings, and finally the coroutines and static objects. The lists must be
		/// empty beforehand, as TownRelocation leaves them, because site indices count from the
		/// current list size.
		/// </summary>
		public void Initialize()
		{
			// The town starts dimmed; a later SetBlackCurtain(false) or a UI mode change to Normal
			// or Photo lifts the curtain.
			SetBlackCurtain(true);

			// 기본 정보 얻기
			_chapter = G.UserContext.User.Chapter;
			TrackableUcPlayTown playTown = G.UserContext.PlayTown;
			TrackableDictionary<int, UcPlaySite> playSites = G.UserContext.PlaySites;
			TrackableDictionary<int, UcPlayBuilding> playBuildings = G.UserContext.PlayBuildings;
			_townData = TownData.Table.TryGet(playTown.DataId);

			// 타운 생성
			GameObject townGroundGo = TownFactory.CreateGround(transform, _townData, true);
			_townGround = townGroundGo.GetComponent<TownGround>();

			// 카메라 설정.
			CameraController cameraController = Camera.main.GetComponent<CameraController>();
			// Camera scrolling is limited to the map's view size, starting at the origin.
			cameraController.ContentRect = new Rect(Vector2.zero, _townGround.MapData.ViewSize);

			// 맵 설정
			_mapData = _townGround.MapData;
			_pathFinder = new PathFinder(_mapData.Path);

			// 타운 시설 배치
			foreach (WayPoint wayPoint in _mapData.Object.WayPoints) {
				// Only waypoints of type Site whose object is also a site create a site and
				// advance the index, so other waypoints never shift site numbering.
				if (wayPoint.Type != WayPointType.Site)
					continue;

				if (wayPoint.Object.Type == WayPointObjectType.Site) {
					int siteIndex = _townSiteList.Count;	// 사이트는 웨이포인트 읽는 순서대로 증가한다.
					GameObject townSiteGo = TownFactory.CreateSite(_townGround.transform, false, wayPoint.Position, wayPoint.Object.DataId, siteIndex, wayPoint.Object.EntrancePathKey, true);
					_townSiteList.Add(townSiteGo.GetComponent<TownSite>());

					UcPlayBuilding playBuilding = G.UserContext.GetPlayBuildingFromSiteIndex(siteIndex);
					if (playBuilding != null) {
						// The row is looked up only to name the building in the error box; saved
						// buildings are restored with isNewBuilding false.
						TownBuildingData buildingData = TownBuildingData.Table.TryGet(playBuilding.DataId);
						if (ConstructBuilding(siteIndex, playBuilding.DataId, false) == false) {
							IfMsgBox.ShowMsgBox(ResultCode.Unknown, buildingData.Name);
						}
					}
				}
			}

			// All five loops run on this component, which is why TownRelocation's
			// StopAllCoroutines ends them along with ProcessUpdate.
			StartCoroutine(ProcessUpdate());
			StartCoroutine(ProcessAdviser());
			StartCoroutine(ProcessLeaderAndVillager());
			StartCoroutine(ProcessVehicle());
			StartCoroutine(ProcessCarnival());
			CreateTownUnit();
			CreateTownTotem();
			CreateTownMiniGame();
		}

		/// <summary>
		/// Main flow of one town visit: greeting, nickname, tutorial or double-chance dialog, mini
		/// game result, then once-a-second polling until the photo state leaves Vacant. After that
		/// come the photo dialog, farewell, stopping every child coroutine, the server relocation
		/// and the thank-you dialog. Any failed server call ends the coroutine early, leaving the
		/// town in place.
		/// </summary>
		IEnumerator ProcessUpdate()
		{
			// Waits for TownRelocation to finish its fade-in when this town was built during a
			// relocation.
			yield return new WaitUntil(() => _isTownRelocateCompleted);

			// The town bgm is not started while the mini game lobby bgm plays; otherwise it starts
			// at zero volume and is then set to full.
			if (G.SoundManager.IsPlaying(GameConst.Data.MiniGameLobbyBgm) == false) {
				G.SoundManager.PlayBgm(_townData.TownBgm, true);
				G.SoundManager.SetVolume(_townData.TownBgm, 0f, 0f);
				G.SoundManager.SetVolume(_townData.TownBgm, 1f, 1f);
			}

			// 타운 Hello
			if ((G.UserContext.PlayTown.TownFlag & (int)TownFlag.Hello) == 0) {	// not flag 체크
				UcTownStat townStat = G.UserContext.GetTownStat(G.UserContext.PlayTown.DataId);
				TownData townData = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
				List<TownTalkData> helloTalkList = (townStat.PlayCount == 0 ? townData.HelloTalkList : townData.RevisitHelloTalkList);
				if (helloTalkList != null) {
					G.MainContext.GameUIMode = GameUIMode.Busy;
					IfTalkDialog.Param param = new IfTalkDialog.Param { TalkList = helloTalkList };
					UiDialogHandle handle = G.UiManager.ShowModalPrefab("Prefab/Ui/TalkDialog",
						UiManager.ModalOption.NoShowEffect | UiManager.ModalOption.NoSoundEffect, param);
					yield return handle.WaitForHide();
				}

				UiManager.ShowWaitDialog();
				var t = G.User.AddTownFlag(TownFlag.Hello);
				yield return t.WaitHandle;
				UiManager.HideWaitDialog();
				// A failed flag update ends this whole coroutine, so polling and relocation do not
				// run for this town until it is rebuilt; only ResultException failures show a
				// message.
				if (t.Exception != null) {
					ResultException re = t.Exception as ResultException;
					if (re != null) {
						yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
					}
					yield break;
				}
			}

			// 닉네임 설정
			if (string.IsNullOrEmpty(G.UserContext.User.UserName)) {
				// No extra curtain is requested when the town's own curtain is already active.
				UiManager.ModalOption modalOption = _blackCurtain.activeSelf ? UiManager.ModalOption.None : UiManager.ModalOption.BlackCurtain;
				yield return G.UiManager.ShowModalPrefab("Prefab/Ui/NicknameDialog", modalOption, null).WaitForHide();
			}

			G.MainContext.GameUIMode = GameUIMode.Normal;

			// 튜토리얼 다이얼로그 오픈
			if (G.UserContext.IsTutorial() && G.UiManager.GuiCanvas.transform.GetComponentInChildren<IfTutorial>() == null) {
				G.ResourceManager.Instantiate("Prefab/Ui/Tutorial", G.UiManager.GuiCanvas.transform);
			}
			else {
				// 착공두배 기회 다이얼로그 오픈
				if (G.UserContext.PlayTown.PhotoState == TownPhotoState.Vacant) {
					// The double-chance dialog needs a Vacant photo state, a recorded logout, a
					// login after the chapter started, offline minutes in server time above the
					// configured threshold and no earlier showing; e.g. a logout 150 minutes
					// before the current server time passes if the threshold is below 150.
					if (G.UserContext.User.LastLogoutTime != DateTime.MinValue &&
						G.UserContext.User.LastLoginTime > G.UserContext.User.ChapterStartTime) {
						DateTime serverTime = G.MainContext.C2S(DateTime.UtcNow);
						double offlineTime = (serverTime - G.UserContext.User.LastLogoutTime).TotalMinutes;

						if (GameConst.Data.ProceedsDoubleChanceOfflineTime < offlineTime &&
							G.MainContext.IsShowedDoubleChance == false)
							G.UiManager.ShowModalPrefab("Prefab/Ui/DoubleChanceDialog", UiManager.ModalOption.BlackCurtain, null);
					}
				}

				// 착공 두배 기회 출력 체크 완료.
				G.MainContext.IsShowedDoubleChance = true;
			}
			
			// 미니 게임 정보가 있으면 처리.
			if (G.MainContext.CurrentMiniGameContext != null) {
				// The context is cleared after opening the dialog so the result is shown once.
				int dataId = G.MainContext.CurrentMiniGameContext.DataId;
				G.UiManager.ShowModalPrefab("Prefab/Ui/MiniGameDialog", UiManager.ModalOption.BlackCurtain, dataId);
				G.MainContext.CurrentMiniGameContext = null;
				PelvarelEsExt.DoShowAnnouncement(G.PelvarelEsManager, "minigamefinish", null);
			}

			// 상점 광고 및 한정 블루프린트 갱신 여부 확인
			WaitForSeconds wait = new WaitForSeconds(1.0f);
			// The four refresh checks run before the photo state test, so the pass that sees the
			// state change still sends any expired refresh; the loop never ends while the state
			// stays Vacant.
			while (true) {
				CheckTimeBuff();
				UpdateTimeQuest();

				UpdateShopAdviser();
				UpdateShopBlueprint();
				if (G.UserContext.PlayTown.PhotoState != TownPhotoState.Vacant)	// 촬영전에만 체크한다.
					break;

				yield return wait;
			}

			G.MainContext.GameUIMode = GameUIMode.Busy;

			string albumMessage = string.Empty;
			// In the Shot state the curtain is lifted for the photo dialog; a non-null return
			// becomes the album message sent with RelocateTown, otherwise the message stays empty.
			if (G.UserContext.PlayTown.PhotoState == TownPhotoState.Shot) {
				SetBlackCurtain(false);
				IfPhotoShootDialog.Param param = new IfPhotoShootDialog.Param { Chapter = G.UserContext.User.Chapter };
				UiDialogHandle handle = G.UiManager.ShowModalPrefab("Prefab/Ui/PhotoShootDialog", UiManager.ModalOption.NoShowEffect, param);
				yield return handle.WaitForHide();
				if (handle.ReturnValue != null)
					albumMessage = (string)handle.ReturnValue;

				SetBlackCurtain(true);
			}

			// 타운 Bye
			if ((G.UserContext.PlayTown.TownFlag & (int)TownFlag.Bye) == 0) {	// not flag 체크
				UcTownStat townStat = G.UserContext.GetTownStat(G.UserContext.PlayTown.DataId);
				TownData townData = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
				List<TownTalkData> byeTalkList = (townStat.PlayCount == 0 ? townData.ByeTalkList : townData.RevisitByeTalkList);
				if (byeTalkList != null) {
					IfTalkDialog.Param talkParam = new IfTalkDialog.Param { TalkList = byeTalkList };
					UiDialogHandle handle = G.UiManager.ShowModalPrefab("Prefab/Ui/TalkDialog",
						UiManager.ModalOption.NoShowEffect | UiManager.ModalOption.NoSoundEffect, talkParam);
					yield return handle.WaitForHide();
				}

				UiManager.ShowWaitDialog();
				var t = G.User.AddTownFlag(TownFlag.Bye);
				yield return t.WaitHandle;
				UiManager.HideWaitDialog();
				if (t.Exception != null) {
					ResultException re = t.Exception as ResultException;
					if (re != null) {
						yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
					}
					yield break;
				}
			}

			// 프로세스 중단
			foreach (TownSite townSite in _townSiteList) {
				townSite.StopAllCoroutines();
			}
			foreach (TownPeople townPeople in _townPeopleList) {
				townPeople.StopAllCoroutines();
			}
			foreach (TownVehicle townVehicle in _townVehicleList) {
				townVehicle.StopAllCoroutines();
			}
			foreach (TownTotem townTotem in _townTotemList) {
				townTotem.StopAllCoroutines();
			}
			if (_townMiniGame != null) {
				_townMiniGame.StopAllCoroutines();
			}

			// Captured before RelocateTown, so the thank-you dialog receives the town just
			// finished even if the reply updates PlayTown.
			int townDataId = G.UserContext.PlayTown.DataId;

			UiManager.ShowWaitDialog();
			{
				var t = G.User.RelocateTown(DateTime.Now, albumMessage);
				yield return t.WaitHandle;
				UiManager.HideWaitDialog();
				if (t.Exception != null) {
					ResultException re = t.Exception as ResultException;
					if (re != null) {
						yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
					}
					yield break;
				}
			}

			// Sets the bgm volume to zero with a second argument of 1, waits one second, then
			// stops the track.
			G.SoundManager.SetVolume(_townData.TownBgm, 0f, 1f);
			yield return new WaitForSeconds(1f);
			G.SoundManager.Stop(_townData.TownBgm);

			// 감사 다이얼로그
			yield return G.UiManager.ShowModalPrefab("Prefab/Ui/ThankYouDialog",
				UiManager.ModalOption.None, townDataId).WaitForHide();

			// This event is handled by this same manager, which stops this coroutine and starts
			// TownRelocation.
			G.GameEventSystem.TriggerEvent(new GeTownRelocateStarted());
		}

		void CheckTimeBuff()
		{
			DateTime now = DateTime.UtcNow;
			// Any non-persistent buff whose end time, converted from server to client time, lies
			// before now counts as expired.
			bool isExpired = G.UserContext.Buffs.Values.Any(buff => (buff.Data.IsPersistent == false) && (G.MainContext.S2C(buff.EndTime) < now));
			if (isExpired) {
				// One request per second at most, even while the expired buff remains in user
				// context waiting for the reply.
				if (now - _lastTimeBuffCheck > TimeSpan.FromSeconds(1.0f)) {
					G.User.WithNoReply().CheckTimeBuff();
					_lastTimeBuffCheck = now;
				}
			}
		}

		void UpdateTimeQuest()
		{
			DateTime now = DateTime.UtcNow;
			TrackableUcTimeQuest timeQuest = G.UserContext.TimeQuest;
			// DateTime.MinValue as EndTime means there is no timed quest, so nothing is sent.
			if (timeQuest.EndTime != DateTime.MinValue && G.MainContext.S2C(timeQuest.EndTime) < now) {
				if (now - _lastTimeQuestUpdate > TimeSpan.FromSeconds(1.0f)) {
					G.User.WithNoReply().UpdateTimeQuest();
					_lastTimeQuestUpdate = now;
				}
			}
		}

		void UpdateShopAdviser()
		{
			DateTime now = DateTime.UtcNow;
			// Unlike the buff and quest checks, this comparison runs in server time by converting
			// now with C2S; the throttle still uses client UTC.
			bool isExpired = G.UserContext.GetShopAdviserNextTime(G.UserContext.GetShopAdviserLastRefreshTime()) < G.MainContext.C2S(now);
			if (isExpired) {
				if (now - _lastShopAdviserUpdate > TimeSpan.FromSeconds(1.0f)) {
					G.User.WithNoReply().UpdateShopAdviser();
					_lastShopAdviserUpdate = now;
				}
			}
		}

		void UpdateShopBlueprint()
		{
			DateTime now = DateTime.UtcNow;
			// Same expiry and one-second throttle as the adviser check, applied to the blueprint
			// shop refresh time.
			bool isExpired = G.UserContext.GetShopBlueprintNextTime(G.UserContext.GetShopBlueprintLastRefreshTime()) < G.MainContext.C2S(now);
			if (isExpired) {
				if (now - _lastShopBlueprintUpdate > TimeSpan.FromSeconds(1.0f)) {
					G.User.WithNoReply().UpdateShopBlueprint();
					_lastShopBlueprintUpdate = now;
				}
			}
		}

		/// <summary>
		/// Once a second, spawns one person at a random Gate waypoint for each assigned adviser
		/// whose people id is not yet among _townPeopleList, then removes adviser-role people
		/// flagged for exit. The map needs at least one Gate waypoint, since the random index is
		/// used on that list.
		/// </summary>
		IEnumerator ProcessAdviser()
		{
			List<WayPoint> gateWayPoints = _mapData.GetWayPointsByPathType(WayPointPathType.Gate);
			while (true) {
				using (IEnumerator<UcAssignedAdviser> it = G.UserContext.AssignedAdvisers.Values.GetEnumerator()) {
					while (it.MoveNext()) {
						UcAssignedAdviser assignedAdviser = it.Current;
						// The match is on DataId across all tracked people, whatever their role.
						if (_townPeopleList.Exists(p => p.DataId == assignedAdviser.PeopleDataId))
							continue;

						TownPeopleData peopleData = TownPeopleData.Table.TryGet(assignedAdviser.PeopleDataId);
						WayPoint wayPoint = gateWayPoints[UnityEngine.Random.Range(0, gateWayPoints.Count)];
						GameObject peopleGo = TownFactory.SpawnPeople(_townGround.transform, peopleData, _mapData, _pathFinder, wayPoint, true);
						_townPeopleList.Add(peopleGo.GetComponent<TownPeople>());
					}
				}

				// 퇴장 피플 정리.
				List<TownPeople> exitPeople = _townPeopleList.FindAll(p => TownPeopleData.Table.TryGet(p.DataId).Role == TownPeopleRole.Adviser && p.IsWaitForExit);
				foreach (TownPeople v in exitPeople) {
					_townPeopleList.Remove(v);
					v.StopAllCoroutines();
					Destroy(v.gameObject);
				}

				yield return new WaitForSeconds(1.0f);
			}
		}

		/// <summary>
		/// Spawns the town leader first at a random Leader waypoint, then one villager every 30
		/// seconds at a random Gate waypoint, cycling through TownPeopleList. After each villager
		/// spawn it removes villager-role people flagged for exit.
		/// </summary>
		IEnumerator ProcessLeaderAndVillager()
		{
			List<WayPoint> leaderWayPoints = _mapData.GetWayPointsByPathType(WayPointPathType.Leader);
			List<WayPoint> gateWayPoints = _mapData.GetWayPointsByPathType(WayPointPathType.Gate);

			int leaderId = _townData.TownLeaderDataId;
			int peopleIndex = 0;

			while (true) {
				// peopleIndex also advances for the leader, so with a leader and three villager
				// ids the order is leader, list[1], list[2], list[0]; without a leader it begins
				// at list[0].
				int peopleDataId = leaderId > 0 ? leaderId : _townData.TownPeopleList[peopleIndex % _townData.TownPeopleList.Count];
				TownPeopleData peopleData = TownPeopleData.Table.TryGet(peopleDataId);
				WayPoint wayPoint = leaderId > 0 ? leaderWayPoints[UnityEngine.Random.Range(0, leaderWayPoints.Count)] : gateWayPoints[UnityEngine.Random.Range(0, gateWayPoints.Count)];

				GameObject peopleGo = TownFactory.SpawnPeople(_townGround.transform, peopleData, _mapData, _pathFinder, wayPoint, false);
				TownPeople townPeople = peopleGo.GetComponent<TownPeople>();
				townPeople.Setup();
				peopleIndex++;

				_townPeopleList.Add(townPeople);

				// 지도자는 처음에만 나온다.
				if (leaderId > 0) {
					leaderId = 0;
					// continue skips the cleanup and the 30-second wait, so the first villager
					// appears in the same frame as the leader.
					continue;
				}

				// 퇴장 피플 정리.
				List<TownPeople> exitPeople = _townPeopleList.FindAll(p => TownPeopleData.Table.TryGet(p.DataId).Role == TownPeopleRole.Villager && p.IsWaitForExit);
				foreach (TownPeople v in exitPeople) {
					_townPeopleList.Remove(v);
					v.StopAllCoroutines();
					Destroy(v.gameObject);
				}

				yield return new WaitForSeconds(30.0f);
			}
		}

		/// <summary>
		/// Every 60 seconds spawns one vehicle while fewer than TownVehicleMax are tracked, cycling
		/// through TownVehicleList, then removes vehicles flagged for exit; a town with no vehicle
		/// list ends at once.
		/// </summary>
		IEnumerator ProcessVehicle()
		{
			if (_townData.TownVehicleList == null || _townData.TownVehicleList.Count == 0)
				yield break;

			// Despite its name, this list holds waypoints of the Vehicle path type.
			List<WayPoint> gateWayPoints = _mapData.GetWayPointsByPathType(WayPointPathType.Vehicle);

			int vehicleIndex = 0;
			while (true) {
				if (_townVehicleList.Count < _townData.TownVehicleMax) {
					// The index advances only when a vehicle is spawned, so round-robin order
					// survives cycles at the cap.
					int vehicleId = _townData.TownVehicleList[vehicleIndex % _townData.TownVehicleList.Count];
					TownVehicleData vehicleData = TownVehicleData.Table.TryGet(vehicleId);
					int gateWayPointIndex = UnityEngine.Random.Range(0, gateWayPoints.Count);
					WayPoint wayPoint = gateWayPoints[gateWayPointIndex];
					GameObject vehicleGo = TownFactory.SpawnVehicle(_townGround.transform, vehicleData, _mapData, _pathFinder, wayPoint, true);
					_townVehicleList.Add(vehicleGo.GetComponent<TownVehicle>());
					vehicleIndex++;
				}

				// 퇴장 탈것 정리.
				List<TownVehicle> exitVehicle = _townVehicleList.FindAll(v => v.IsWaitForExit);
				foreach (TownVehicle v in exitVehicle) {
					_townVehicleList.Remove(v);
					v.StopAllCoroutines();
					Destroy(v.gameObject);
				}


				yield return new WaitForSeconds(60.0f);
			}
		}
		/// <summary>
		/// Repeats one carnival per pass: wait for the start, spawn the promoter, wait until the UI
		/// mode becomes Carnival, start the carnival through MainContext, spawn the parade, wait
		/// out the remaining time, stop, wait for every parader to leave and for the reward. A town
		/// whose CarnivalDataId has no row ends at once.
		/// </summary>
		IEnumerator ProcessCarnival()
		{
			TownCarnivalData carnivalData = TownCarnivalData.Table.TryGet(_townData.CarnivalDataId);
			if (carnivalData == null)
				yield break;

			// The first Carnival-path waypoint is the start point for the promoter and every
			// parader.
			WayPoint startWayPoint = _mapData.GetWayPointsByPathType(WayPointPathType.Carnival)[0];

			List<CbUnit> paraderList = new List<CbUnit>();
			while (true) {
				G.MainContext.Carnival = null;

				// While TutorialStep is at or below _18 the pass only waits until the step is at
				// least _17 and skips the schedule.
				if (G.UserContext.User.TutorialStep <= TutorialStep._18) {
					yield return new WaitUntil(() => G.UserContext.User.TutorialStep >= TutorialStep._17);
				}
				else {
					// The next start comes from carnivalData in server time and is rechecked each
					// second; a Distributor-level user with the GM dialog open and IsCarnivalStart
					// set starts it early.
					DateTime nextTime = carnivalData.GetNextTime(G.MainContext.C2S(DateTime.UtcNow));
					while (true) {
						if (G.MainContext.C2S(DateTime.UtcNow) >= nextTime)
							break;

						if (G.MainContext.HasPermission(GmLevel.Distributor)) {
							IfGmDialog ifGmDialog = G.UiManager.GetAlreadyOpenDialog<IfGmDialog>();
							if (ifGmDialog != null && ifGmDialog.IsCarnivalStart)
								break;
						}

						yield return new WaitForSeconds(1f);
					}
				}

				// 홍보원 출현
				TownPeopleData peopleData = TownPeopleData.Table.TryGet(carnivalData.PromoterPeopleDataId);
				GameObject peopleGo = TownFactory.SpawnPeople(_townGround.transform, peopleData, _mapData, _pathFinder, startWayPoint, true);
				peopleGo.name = "CarnivalPromoter";
				TownPeople promoter = peopleGo.GetComponent<TownPeople>();

				// 홍보원이 부스까지 이동을 완료 할 때 까지 기다린다.
				while (true) {
					// Checked every frame: the carnival goes ahead only once the UI mode is
					// Carnival; a promoter that flags exit first ends the wait.
					if (G.MainContext.GameUIMode == GameUIMode.Carnival || promoter.IsWaitForExit)
						break;

					yield return null;
				}

				// 진행 도중 다른 UI로 이동한 경우
				if (G.MainContext.GameUIMode != GameUIMode.Carnival) {
					promoter.StopAllCoroutines();
					Destroy(promoter.gameObject);
					continue;
				}

				// 카니발 시작
				G.MainContext.Carnival = new Carnival();
				yield return G.MainContext.Carnival.ProcessStartCarnival();

				// 서버 오류등의 이유로 Carnival 시작하지 못한 경우
				if (G.MainContext.Carnival.State != CarnivalState.Play) {
					G.MainContext.Carnival = null;
					continue;
				}

				// Effects sit under this transform at fixed local offsets and are destroyed once
				// the remaining time reaches zero.
				GameObject confettiBlowerGo = G.ResourceManager.Instantiate("Prefab/Fx/SU Fun Confetti Blower", this.transform, false, Vector3.left * 800);
				GameObject spotLightLRGo = G.ResourceManager.Instantiate("Prefab/Fx/SpotLightLR", this.transform, false, new Vector3(-100, -480, 0));
				GameObject spotLightRLGo = G.ResourceManager.Instantiate("Prefab/Fx/SpotLightRL", this.transform, false, new Vector3(100, -480, 0));
				GameObject confettiBurstLRGo = G.ResourceManager.Instantiate("Prefab/Fx/SU Fun Confetti Burst LR Fast", this.transform, false, Vector3.left * 600);
				GameObject confettiBurstRLGo = G.ResourceManager.Instantiate("Prefab/Fx/SU Fun Confetti Burst RL Fast", this.transform, false, Vector3.right * 600);

				// 카니발 퍼레이더 리스트 초기화
				foreach (MeshRenderer meshRenderer in promoter.GetComponentsInChildren<MeshRenderer>(true)) {
					meshRenderer.sortingLayerName = SortingLayerName.OverDefault;
				}

				paraderList.Add(promoter);
				// The speed coroutine ends by itself once IsCarnivalPlay turns false.
				StartCoroutine(ProcessCarnivalParaderMoveSpeed());

				GameObject unitGo = null;
				CbUnit townUnit = null;
				// Paraders appear one by one, each after its AppearInterval; the type is chosen by
				// which table accepts the id, checked in the order people, vehicle, animal.
				foreach (CarnivalParadeData paradeData in carnivalData.ParadeList) {
					yield return new WaitForSeconds(paradeData.AppearInterval);

					if (TownPeopleData.IsValid(paradeData.DataId)) {
						TownPeopleData townPeopleData = TownPeopleData.Table.TryGet(paradeData.DataId);
						if (townPeopleData != null) {
							unitGo = TownFactory.SpawnPeople(_townGround.transform, townPeopleData, _mapData, _pathFinder, startWayPoint, true);
							townUnit = unitGo.GetComponent<TownPeople>();
						}
					}
					else if (TownVehicleData.IsValid(paradeData.DataId)) {
						TownVehicleData townVehicleData = TownVehicleData.Table.TryGet(paradeData.DataId);
						if (townVehicleData != null) {
							unitGo = TownFactory.SpawnVehicle(_townGround.transform, townVehicleData, _mapData, _pathFinder, startWayPoint, true);
							townUnit = unitGo.GetComponent<TownVehicle>();
						}
					}
					else if (TownAnimalData.IsValid(paradeData.DataId)) {
						TownAnimalData townAnimalData = TownAnimalData.Table.TryGet(paradeData.DataId);
						if (townAnimalData != null) {
							unitGo = TownFactory.SpawnAnimal(_townGround.transform, townAnimalData, _mapData, _pathFinder, startWayPoint, true);
							townUnit = unitGo.GetComponent<TownAnimal>();
						}
					}

					if (unitGo == null)
						continue;

					// A zero scale on the start waypoint means the prefab scale is kept; a
					// non-zero X offset shifts the unit sideways within the parade.
					if (startWayPoint.Scale != Vector3.zero) {
						unitGo.transform.localScale = startWayPoint.Scale;
					}
					if (paradeData.PosOffsetX != 0) {
						townUnit.SetPositionOffsetX(paradeData.PosOffsetX);
					}

					paraderList.Add(townUnit);
				}

				while (true) {
					// Polled every frame; the parade runs until RemainTime reaches zero.
					double remainTime = G.MainContext.Carnival.RemainTime;
					if (remainTime <= 0)
						break;

					yield return null;
				}

				Destroy(confettiBlowerGo);
				Destroy(confettiBurstLRGo);
				Destroy(confettiBurstRLGo);
				Destroy(spotLightLRGo);
				Destroy(spotLightRLGo);

				yield return G.MainContext.Carnival.ProcessStopCarnival();

				// Each second removes the paraders that have flagged exit, until the list is
				// empty, so the list starts empty on the next pass.
				while (paraderList.Count > 0) {
					List<CbUnit> exitParader = paraderList.FindAll(v => v.IsWaitForExit);
					foreach (CbUnit v in exitParader) {
						paraderList.Remove(v);
						v.StopAllCoroutines();
						Destroy(v.gameObject);
					}
					yield return new WaitForSeconds(1.0f);
				}

				// The pass ends only after the carnival state becomes Rewarded; then Carnival is
				// cleared and the loop waits for the next one.
				yield return new WaitUntil(() => (G.MainContext.Carnival.State == CarnivalState.Rewarded));	// 보상을 받을 때 까지만 대기

				G.MainContext.Carnival = null;
			}
		}

		/// <summary>
		/// Sets the parade speed from taps counted over each one-second window: 10 or more taps
		/// give 1.25, 2 to 9 give 1, fewer give 0.75. Example: TappingCount moving from 14 to 20 in
		/// a window gives 6 taps and a scale of 1. The timer resets to zero, so any time past one
		/// second is dropped.
		/// </summary>
		IEnumerator ProcessCarnivalParaderMoveSpeed()
		{
			int prevTappingCount = 0;
			float elapsedTime = 0;

			while (true) {
				if (G.MainContext.IsCarnivalPlay == false)
					break;

				elapsedTime += Time.deltaTime;
				if (elapsedTime >= 1.0f) {
					int inputCount = G.MainContext.Carnival.TappingCount - prevTappingCount;
					G.MainContext.Carnival.ParaderMoveSpeedScale =
						inputCount >= 10 ? 1.25f : inputCount >= 2 ? 1 : 0.75f;
					elapsedTime = 0;
					prevTappingCount = G.MainContext.Carnival.TappingCount;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Spawns one unit for each Person-object waypoint, choosing people, vehicle or animal by
		/// whichever table accepts the id.
		/// </summary>
		void CreateTownUnit()
		{
			List<WayPoint> unitList = _mapData.GetWayPointsByObjectType(WayPointObjectType.Person);
			GameObject unitGo = null;
			CbUnit townUnit = null;

			foreach (WayPoint wayPoint in unitList) {
				WayPoint wayPointForEntrance = _pathFinder.GetWayPoint(wayPoint.Object.EntrancePathKey);
				// A key with no waypoint gets a new WayPoint, so the spawn call always receives a
				// non-null start.
				if (wayPointForEntrance == null)
					wayPointForEntrance = new WayPoint();

				if (TownPeopleData.IsValid(wayPoint.Object.DataId)) {
					TownPeopleData townPeopleData = TownPeopleData.Table.TryGet(wayPoint.Object.DataId);
					if (townPeopleData != null) {
						unitGo = TownFactory.SpawnPeople(_townGround.transform, townPeopleData, _mapData, _pathFinder, wayPointForEntrance, true);
						townUnit = unitGo.GetComponent<TownPeople>();
					}
				}
				else if (TownVehicleData.IsValid(wayPoint.Object.DataId)) {
					TownVehicleData townVehicleData = TownVehicleData.Table.TryGet(wayPoint.Object.DataId);
					if (townVehicleData != null) {
						unitGo = TownFactory.SpawnVehicle(_townGround.transform, townVehicleData, _mapData, _pathFinder, wayPointForEntrance, true);
						townUnit = unitGo.GetComponent<TownVehicle>();
					}
				}
				else if (TownAnimalData.IsValid(wayPoint.Object.DataId)) {
					TownAnimalData townAnimalData = TownAnimalData.Table.TryGet(wayPoint.Object.DataId);
					if (townAnimalData != null) {
						unitGo = TownFactory.SpawnAnimal(_townGround.transform, townAnimalData, _mapData, _pathFinder, wayPointForEntrance, true);
						townUnit = unitGo.GetComponent<TownAnimal>();
					}
				}

				if (unitGo == null)
					continue;

				// A zero waypoint scale keeps the prefab scale; a set direction other than None
				// turns the unit before it is tracked.
				if (wayPoint.Scale != Vector3.zero) {
					unitGo.transform.localScale = wayPoint.Scale;
				}

				if (wayPointForEntrance == null) { // 고정 유닛의 경우.
					unitGo.transform.localPosition = wayPoint.Position;
				}
				else {
					if (wayPoint.Object.UnitDirection != Direction.T.None) {
						townUnit.Dir = wayPoint.Object.UnitDirection;
					}
					_townUnitList.Add(townUnit);
				}
			}
		}

		void CreateTownTotem()
		{
			List<WayPoint> totemList = _mapData.GetWayPointsByObjectType(WayPointObjectType.Totem);

			foreach (WayPoint wayPoint in totemList) {
				// Totem waypoints whose id has no table row are skipped.
				TownTotemData townTotemData = TownTotemData.Table.TryGet(wayPoint.Object.DataId);
				if (townTotemData == null)
					continue;

				GameObject totemGo = TownFactory.CreateTotem(_townGround.transform, townTotemData, wayPoint, true);
				_townTotemList.Add(totemGo.GetComponent<TownTotem>());
			}
		}

		void CreateTownMiniGame()
		{
			List<WayPoint> miniGameList = _mapData.GetWayPointsByObjectType(WayPointObjectType.MiniGame);
			// Only the first MiniGame waypoint is used; a missing row leaves _townMiniGame null,
			// which the other methods check for.
			if (miniGameList.Count > 0) {
				WayPoint wayPoint = miniGameList[0];
				TownMiniGameData townMiniGameData = TownMiniGameData.Table.TryGet(wayPoint.Object.DataId);
				if (townMiniGameData == null)
					return;

				GameObject totemGo = TownFactory.CreateMiniGame(_townGround.transform, townMiniGameData, wayPoint, true);
				_townMiniGame = totemGo.GetComponent<TownMiniGame>();
			}
		}

		/// <summary>
		/// 건물 생성
		/// </summary>
		bool ConstructBuilding(int siteIndex, int buildingDataId, bool isNewBuilding)
		{
			if (siteIndex < 0 || siteIndex >= _townSiteList.Count)
				return false;

			TownSite townSite = _townSiteList[siteIndex];
			if (townSite.ConstructBuilding(buildingDataId, isNewBuilding) == false)
				return false;

			// 사람을 스폰
			WayPoint wayPoint = _pathFinder.GetWayPoint(townSite.EntrancePathKey);
			if (wayPoint != null) {
				TownPeopleData peopleData = TownPeopleData.Table.TryGet(_townData.TownPeopleList[UnityEngine.Random.Range(0, _townData.TownPeopleList.Count)]);
				GameObject peopleGo = TownFactory.SpawnPeople(_townGround.transform, peopleData, _mapData, _pathFinder, wayPoint, true);
				_townPeopleList.Add(peopleGo.GetComponent<TownPeople>());
			}

			return true;
		}

		/// <summary>
		/// Returns false for an out-of-range index, otherwise TownSite's own result; no people are
		/// removed.
		/// </summary>
		bool DemolishBuilding(int index)
		{
			if (index < 0 || index >= _townSiteList.Count)
				return false;

			TownSite townSite = _townSiteList[index];
			return townSite.DemolishBuilding();
		}

		void ChangeUIMode(GameUIMode mode)
		{
			// 튜토리얼중에는 끊기지 않도록 한다.
			if (G.UserContext.User.TutorialStep != TutorialStep._5 && G.UserContext.User.TutorialStep != TutorialStep._8) {
				// The curtain shows for every mode except Normal and Photo; at tutorial steps _5
				// and _8 it is left as it is, while sites still receive the mode.
				SetBlackCurtain(mode != GameUIMode.Normal && mode != GameUIMode.Photo);
			}

			_townSiteList.ForEach(townSite => townSite.ChangeMode(mode));
		}

		/// <summary>
		/// Showing activates the overlay at once and fades it to half alpha over 0.5 seconds;
		/// hiding fades to zero and deactivates only when the fade completes. DOKill cancels a
		/// running fade without firing its OnComplete, so a hide followed quickly by a show cannot
		/// end with the overlay deactivated.
		/// </summary>
		void SetBlackCurtain(bool isShow)
		{
			if (isShow)
				_blackCurtain.SetActive(true);	// 보일 때는 즉시

			_blackCurtainSr.DOKill();
			_blackCurtainSr.DOFade(isShow ? 0.5f : 0f, 0.5f).OnComplete(() => {
				_blackCurtain.SetActive(isShow);	// 숨길 때에는 에니메이션이 끝난 후
			});
		}

		/// <summary>
		/// Shows a stored album town in the photo dialog with previous and next browsing. It ends
		/// at once if the chapter has no album; otherwise it switches to Photo mode, hides the live
		/// town and open dialogs, and builds a viewer ground from the album's building string.
		/// </summary>
		IEnumerator ProcessAlbumPlay(int chapter)
		{
			if (G.UserContext.TownAlbums.ContainsKey(chapter) == false)
				yield break;

			UcTownAlbum townAlbum = G.UserContext.TownAlbums[chapter];
			// Browsing steps through the album keys in dictionary order.
			List<int> chapterList = G.UserContext.TownAlbums.Keys.ToList();
			List<int> buildingList;
			List<int> evGradeList;
			GetBuildingDataIdAndEvGradeList(townAlbum.BuildingIds, out buildingList, out evGradeList);
			G.MainContext.GameUIMode = GameUIMode.Photo;
			yield return new WaitForSeconds(0.5f);

			// 타운 배치
			SetVisibleRenderObjectAll(false);
			GameObject townGroundGo = CreateTownView(townAlbum.Id, buildingList, evGradeList);

			// 기존 UI 비활성화
			G.UiManager.MoveAllDialogToHidden();

			// 정해진 테마 연출.
			IfPhotoShootDialog.Param param = new IfPhotoShootDialog.Param {
				Chapter = chapter,
				PrevTown = (int curChapter) => {
					// Clamped at the ends: on the first chapter the index stays 0, the same
					// chapter comes back and the view is kept; an unknown chapter also maps to
					// index 0.
					int index = Math.Max(chapterList.FindIndex(c => c == curChapter) - 1, 0);
					int nextChapter = chapterList[index];
					if (nextChapter != curChapter) {
						// townGroundGo is captured by the lambdas, so after browsing the final
						// Destroy removes whichever view is current.
						Destroy(townGroundGo);
						UcTownAlbum nextTownAlbum = G.UserContext.TownAlbums[nextChapter];
						GetBuildingDataIdAndEvGradeList(nextTownAlbum.BuildingIds, out buildingList, out evGradeList);
						townGroundGo = CreateTownView(nextTownAlbum.Id, buildingList, evGradeList);
					}
					return nextChapter;
				},
				NextTown = (int curChapter) => {
					int index = Math.Min(chapterList.FindIndex(c => c == curChapter) + 1, chapterList.Count - 1);
					int nextChapter = chapterList[index];
					if (nextChapter != curChapter) {
						Destroy(townGroundGo);
						UcTownAlbum nextTownAlbum = G.UserContext.TownAlbums[nextChapter];
						GetBuildingDataIdAndEvGradeList(nextTownAlbum.BuildingIds, out buildingList, out evGradeList);
						townGroundGo = CreateTownView(nextTownAlbum.Id, buildingList, evGradeList);
					}
					return nextChapter;
				}
			};
			UiDialogHandle handle = G.UiManager.ShowModalPrefab("Prefab/Ui/PhotoShootDialog", UiManager.ModalOption.NoShowEffect, param);
			yield return handle.WaitForHide();

			// 타운 정리
			Destroy(townGroundGo);
			// The live town is restored before the mode returns to Normal; dialogs come back after
			// a further half second.
			SetVisibleRenderObjectAll(true);

			G.MainContext.GameUIMode = GameUIMode.Normal;
			yield return new WaitForSeconds(0.5f);

			// 기존 UI 활성화.
			G.UiManager.RestoreAllHiddenDialog();
		}

		/// <summary>
		/// Same flow as the album view, but for a town for sale: Chapter -1 with PreviewTownDataId
		/// and no browsing.
		/// </summary>
		IEnumerator ProcessTownPreviewPlay(GeTownPreviewPlay e)
		{
			TownData townData = TownData.Table.TryGet(e.TownDataId);

			List<int> buildingList;
			List<int> evGradeList;
			// Joining with ';' turns the preview list into the same "id_grade" string format as
			// album BuildingIds.
			GetBuildingDataIdAndEvGradeList(String.Join(";", townData.PreviewBuildingList.ToArray()), out buildingList, out evGradeList);

			G.MainContext.GameUIMode = GameUIMode.Photo;
			yield return new WaitForSeconds(0.5f);

			// 판매될 타운 데이터.
			SetVisibleRenderObjectAll(false);
			GameObject townGroundGo = CreateTownView(e.TownDataId, buildingList, evGradeList);

			// 기존 UI 비활성화
			G.UiManager.MoveAllDialogToHidden();

			// 정해진 테마 연출.
			IfPhotoShootDialog.Param param = new IfPhotoShootDialog.Param { Chapter = -1, PreviewTownDataId = e.TownDataId };
			UiDialogHandle handle = G.UiManager.ShowModalPrefab("Prefab/Ui/PhotoShootDialog", UiManager.ModalOption.NoShowEffect, param);
			yield return handle.WaitForHide();

			// 타운 정리
			Destroy(townGroundGo);
			SetVisibleRenderObjectAll(true);

			G.MainContext.GameUIMode = GameUIMode.Normal;
			yield return new WaitForSeconds(0.5f);

			// 기존 UI 활성화.
			G.UiManager.RestoreAllHiddenDialog();
		}

		/// <summary>
		/// Purchase presentation: a spot circle set to scale 15 shrinks to zero over one second,
		/// the live town is swapped for the preview while closed, and the circle opens again.
		/// Cheers and a five-second twinkle follow, then the circle closes, the live town and
		/// hidden dialogs return, and it opens and is destroyed.
		/// </summary>
		IEnumerator ProcessTownBuyPlay(int townDataId)
		{
			// 타운 데이터 찾기.
			TownData townData = TownData.Table.TryGet(townDataId);

			List<int> buildingList;
			List<int> evGradeList;
			GetBuildingDataIdAndEvGradeList(String.Join(";", townData.PreviewBuildingList.ToArray()), out buildingList, out evGradeList);
			
			G.MainContext.GameUIMode = GameUIMode.Photo;
			yield return new WaitForSeconds(0.5f);
			GameObject spotGo = G.ResourceManager.Instantiate("Prefab/Fx/Spot", this.transform);
			Transform circleTf = spotGo.transform.Find("Circle");
			circleTf.localScale = Vector3.one * 15;
			
			// 기존 UI 비활성화
			G.UiManager.MoveAllDialogToHidden();

			yield return circleTf.DOScale(Vector3.zero, 1.0f).WaitForCompletion();
			SetVisibleRenderObjectAll(false);
			GameObject townGroundGo = CreateTownView(townDataId, buildingList, evGradeList);
			// One frame passes so the new viewer ground is set up before the circle opens.
			yield return null;
			yield return circleTf.DOScale(Vector3.one * 15, 1.0f).WaitForCompletion();

			G.SoundManager.PlaySfx("Sound/Sfx/KidsYeah");
			yield return new WaitForSeconds(1f);

			G.SoundManager.PlaySfx("Sound/Sfx/ChildrenCheeringYeah");
			GameObject twinkleFxGo = G.ResourceManager.Instantiate("Prefab/Fx/SU Fun Twinkles Loop", G.UiManager.GuiRoot.transform);
			yield return new WaitForSeconds(5f);
			Destroy(twinkleFxGo);
			yield return circleTf.DOScale(Vector3.zero, 1.0f).WaitForCompletion();

			// 타운 정리
			Destroy(townGroundGo);
			SetVisibleRenderObjectAll(true);

			G.MainContext.GameUIMode = GameUIMode.Normal;
			G.UiManager.RestoreAllHiddenDialog();
			yield return circleTf.DOScale(Vector3.one * 15, 1.0f).WaitForCompletion();
			Destroy(spotGo);
			
		}

		/// <summary>
		/// Game-time purchase presentation: closes a spot circle, types the translated message one
		/// character every 0.2 seconds, clears it, reopens the circle and plays twinkles for five
		/// seconds. A 12-character message takes 2.4 seconds to type.
		/// </summary>
		IEnumerator ProcessGameTimeProductBuyPlay(int dataId)
		{
			// 상품 데이터 찾기.
			ShopProductData productData = ShopProductData.Table.TryGet(dataId);

			G.MainContext.GameUIMode = GameUIMode.Photo;
			yield return new WaitForSeconds(0.5f);
			GameObject spotGo = G.ResourceManager.Instantiate("Prefab/Fx/SpotForGameTime", this.transform);
			Transform circleTf = spotGo.transform.Find("Circle");
			circleTf.localScale = Vector3.one * 15;
			Text text = spotGo.transform.Find("Canvas/Text").GetComponent<Text>();
			// GameTime and the translated minute unit are joined first, then passed into the
			// GameTimeAfter template.
			string fullText = (productData.GameTime.ToString() + StringBagHelper.Translate("#sb(TimeMinute)"));
			fullText = StringBagHelper.Translate("#sb(GameTimeAfter)", fullText);
			text.text = string.Empty;

			// 기존 UI 비활성화
			G.UiManager.MoveAllDialogToHidden();

			yield return circleTf.DOScale(Vector3.zero, 1.0f).WaitForCompletion();
			for (int i = 0; i < fullText.Length; i++) {
				text.text = fullText.Substring(0, i + 1);
				yield return new WaitForSeconds(0.2f);
			}
			yield return new WaitForSeconds(1f);
			// The mode returns to Normal while the circle is still closed; dialogs are restored
			// before it reopens.
			G.MainContext.GameUIMode = GameUIMode.Normal;
			text.text = string.Empty;

			G.UiManager.RestoreAllHiddenDialog();
			yield return circleTf.DOScale(Vector3.one * 15, 1.0f).WaitForCompletion();
			Destroy(spotGo);
			GameObject twinkleFxGo = G.ResourceManager.Instantiate("Prefab/Fx/SU Fun Twinkles Loop", G.UiManager.GuiRoot.transform);
			yield return new WaitForSeconds(5f);
			Destroy(twinkleFxGo);
			
		}

		/// <summary>
		/// Parses "id_grade" tokens separated by ';' into two parallel lists whose positions match
		/// site indices in CreateTownView. The id is the token minus its last two characters and
		/// the grade is everything after the first underscore; e.g. "1203_2" has length 6 and
		/// underscore at 4, giving id 1203 and grade 2. An empty token throws.
		/// </summary>
		void GetBuildingDataIdAndEvGradeList(string buildingIds, out List<int> idList, out List<int> evList)
		{
			idList = new List<int>();
			evList = new List<int>();

			string[] buildingIdSplit = buildingIds.Split(';');
			for (int tokenIndex = 0; tokenIndex < buildingIdSplit.Length; tokenIndex++) {
				int strLen = buildingIdSplit[tokenIndex].Length;
				int index = buildingIdSplit[tokenIndex].IndexOf("_");
				idList.Add(int.Parse(buildingIdSplit[tokenIndex].Substring(0, strLen - 2)));
				evList.Add(int.Parse(buildingIdSplit[tokenIndex].Substring(index + 1, strLen - (index + 1))));
			}
		}

		void SetVisibleRenderObjectAll(bool isVisible)
		{
			// Hiding also moves the ground left by twice Screen.width in local units, so it sits
			// clear of the viewer ground placed under this transform.
			_townGround.transform.localPosition = isVisible ? Vector3.zero : (Vector3.left * (float)Screen.width * 2f);
			_townGround.SetVisibleRenderObject(isVisible);
			if (_townMiniGame != null) {
				_townMiniGame.SetVisibleRenderObject(isVisible);
			}

			foreach (TownSite v in _townSiteList) {
				v.SetVisibleRenderObject(isVisible);
			}
			foreach (TownPeople v in _townPeopleList) {
				v.SetVisibleRenderObject(isVisible);
			}
			foreach (TownVehicle v in _townVehicleList) {
				v.SetVisibleRenderObject(isVisible);
			}
			foreach (CbUnit v in _townUnitList) {
				v.SetVisibleRenderObject(isVisible);
			}
			foreach (TownTotem v in _townTotemList) {
				v.SetVisibleRenderObject(isVisible);
			}
		}


		/// <summary>
		/// Builds a non-interactive copy of a town under this transform and returns its ground for
		/// the caller to destroy. None of its objects are added to the manager's lists, so they go
		/// away with the ground.
		/// </summary>
		GameObject CreateTownView(int townDataId, List<int> buildingDataIdList, List<int> buildingEvGradeList)
		{
			// 타운 생성
			TownData townData = TownData.Table.TryGet(townDataId);

			GameObject townGroundGo = TownFactory.CreateGroundForViewer(this.transform, townData, true);
			TownGround townGround = townGroundGo.GetComponent<TownGround>();

			// 맵 설정
			MapData mapData = townGround.MapData;
			PathFinder pathFinder = new PathFinder(mapData.Path);

			// 타운 시설 배치
			int wayPointIndex = 0;
			foreach (WayPoint wayPoint in mapData.Object.WayPoints) {
				if (wayPoint.Type != WayPointType.Site)
					continue;

				if (wayPoint.Object.Type == WayPointObjectType.Site) {
					GameObject townSiteGo = TownFactory.CreateSiteForViewer(townGround.transform, false, wayPoint.Position, wayPoint.Object.DataId, wayPointIndex, false);
					TownSiteForViewer townSite = townSiteGo.GetComponent<TownSiteForViewer>();

					// 건물은 배치된 부분만
					if (wayPointIndex == 0) {	// first
						townSite.BuildingDataId = townData.StartBuildingDataId;
						townSite.BuildingEvGrade = 1;
					}
					else {
						if (wayPointIndex < buildingDataIdList.Count && buildingDataIdList[wayPointIndex] != 0) {
							townSite.BuildingDataId = buildingDataIdList[wayPointIndex];
							townSite.BuildingEvGrade = buildingEvGradeList[wayPointIndex];
						}
					}

					townSite.Setup();

					// Each site also gets a random villager at its entrance, so TownPeopleList
					// must not be empty.
					TownPeopleData peopleData = TownPeopleData.Table.TryGet(townData.TownPeopleList[UnityEngine.Random.Range(0, townData.TownPeopleList.Count)]);
					TownFactory.SpawnPeopleForViewer(townGround.transform, peopleData, mapData, pathFinder, pathFinder.GetWayPoint(wayPoint.Object.EntrancePathKey), true);
				}
				wayPointIndex++;
			}

			// Unit 설정.
			List<WayPoint> unitList = mapData.GetWayPointsByObjectType(WayPointObjectType.Person);

			foreach (WayPoint wayPoint in unitList) {
				GameObject unitGo = null;
				CbUnit townUnit = null;
				// Units follow the same rules as CreateTownUnit but are not tracked.
				WayPoint wayPointForEntrance = pathFinder.GetWayPoint(wayPoint.Object.EntrancePathKey);
				if (wayPointForEntrance == null)
					wayPointForEntrance = new WayPoint();

				if (TownPeopleData.IsValid(wayPoint.Object.DataId)) {
					TownPeopleData townPeopleData = TownPeopleData.Table.TryGet(wayPoint.Object.DataId);
					if (townPeopleData != null) {
						unitGo = TownFactory.SpawnPeople(townGround.transform, townPeopleData, mapData, pathFinder, wayPointForEntrance, true);
						townUnit = unitGo.GetComponent<TownPeople>();
					}
				}
				else if (TownVehicleData.IsValid(wayPoint.Object.DataId)) {
					TownVehicleData townVehicleData = TownVehicleData.Table.TryGet(wayPoint.Object.DataId);
					if (townVehicleData != null) {
						unitGo = TownFactory.SpawnVehicle(townGround.transform, townVehicleData, mapData, pathFinder, wayPointForEntrance, true);
						townUnit = unitGo.GetComponent<TownVehicle>();
					}
				}
				else if (TownAnimalData.IsValid(wayPoint.Object.DataId)) {
					TownAnimalData townAnimalData = TownAnimalData.Table.TryGet(wayPoint.Object.DataId);
					if (townAnimalData != null) {
						unitGo = TownFactory.SpawnAnimal(townGround.transform, townAnimalData, mapData, pathFinder, wayPointForEntrance, true);
						townUnit = unitGo.GetComponent<TownAnimal>();
					}
				}

				if (unitGo == null)
					continue;

				if (wayPoint.Scale != Vector3.zero) {
					unitGo.transform.localScale = wayPoint.Scale;
				}

				if (wayPointForEntrance == null) {   // 고정 유닛의 경우.
					unitGo.transform.localPosition = wayPoint.Position;
				}
				else {
					if (wayPoint.Object.UnitDirection != Direction.T.None) {
						townUnit.Dir = wayPoint.Object.UnitDirection;
					}
				}
			}

			// Totem 설정.
			List<WayPoint> totemList = mapData.GetWayPointsByObjectType(WayPointObjectType.Totem);

			foreach (WayPoint wayPoint in totemList) {
				TownTotemData townTotemData = TownTotemData.Table.TryGet(wayPoint.Object.DataId);
				if (townTotemData == null)
					continue;

				TownFactory.CreateTotemForViewer(townGround.transform, townTotemData, wayPoint, true);
			}

			// MiniGame 설정.
			List<WayPoint> miniGameList = mapData.GetWayPointsByObjectType(WayPointObjectType.MiniGame);
			// Only the first MiniGame waypoint is used, as in CreateTownMiniGame.
			if (miniGameList.Count > 0) {
				WayPoint wayPoint = miniGameList[0];
				TownMiniGameData townMiniGameData = TownMiniGameData.Table.TryGet(wayPoint.Object.DataId);
				if (townMiniGameData != null) {
					TownFactory.CreateMiniGameForViewer(townGround.transform, townMiniGameData, wayPoint, true);
				}
			}

			return townGroundGo;
		}

		public TownSite GetTownSite(int siteIndex)
		{
			// Returns null outside the site list instead of throwing.
			if (siteIndex < 0 || siteIndex >= _townSiteList.Count)
				return null;

			return _townSiteList[siteIndex];
		}

		public TownMiniGame GetTownMiniGame()
		{
			return _townMiniGame;
		}

		public TownBuilding GetTownBuilding(int dataId)
		{
			// Returns the first building with this data id in site order, or null.
			foreach (TownSite townSite in _townSiteList) {
				if (townSite.TownBuilding != null && townSite.TownBuilding.DataId == dataId) {
					return townSite.TownBuilding;
				}
			}

			return null;
		}

		public TownPeople GetTownPeople(int dataId)
		{
			// Returns the first matching person in spawn order, or null.
			foreach (TownPeople townPeople in _townPeopleList) {
				if (townPeople.DataId == dataId) {
					return townPeople;
				}
			}

			return null;
		}

		public TownTotem GetTownTotem()
		{
			// Returns the first totem created, or null when the map has none.
			if (_townTotemList.Count > 0)
				return _townTotemList[0];

			return null;
		}

		/// <summary>
		/// Computes from table data alone without touching the scene: it generates map data for the
		/// town's ground, counts site objects and collects one building group image path per site
		/// from the first buff in its BuffDataIdList. Sites with no buff list are counted but add
		/// no path, so pathList can be shorter than siteCount.
		/// </summary>
		public void GetAllBuildingGroupImagePathListAndSiteCount(int townDataId, out int siteCount, out List<string> pathList)
		{
			TownData townData = TownData.Table.TryGet(townDataId);
			TownGroundData townGroundData = TownGroundData.Table.TryGet(townData.GroundDataId);
			MapData mapData = GameDataExtension.GenerateMapData(townGroundData);

			siteCount = 0;
			pathList = new List<string>();

			foreach (WayPoint wayPoint in mapData.Object.WayPoints) {
				if (wayPoint.Type != WayPointType.Site)
					continue;

				if (wayPoint.Object.Type == WayPointObjectType.Site) {
					siteCount++;

					TownSiteData townSiteData = TownSiteData.Table.TryGet(wayPoint.Object.DataId);
					if (townSiteData.BuffDataIdList != null) {
						BuffData buffData = BuffData.Table.TryGet(townSiteData.BuffDataIdList[0]);
						pathList.Add(GameDataExtension.GetBuildingGroupImagePath(buffData, 0));
					}
				}
			}
		}
	}
}
