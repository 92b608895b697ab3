/*
 * Drives one placed town building's prefab, its overhead panels and the player's upgrade, harvest
 * and demolish actions. Setup caches child UI found by name under Canvas, hides the efficiency and
 * manage panels, then starts Construct. Construct may play the fence sequence, instantiates the
 * prefab for the current EvGrade, wires the button listeners and starts ProcessWork. ProcessWork
 * runs about once per frame: it recomputes the harvestable amount, refreshes the panels, swaps the
 * prefab when the grade's prefab changes and asks the server to check the proceeds cap. Server
 * calls run as coroutines that share the _isUpgrading and _isHarvesting flags with these checks.
 */
using DG.Tweening;
using Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mivorio
{
    public class TownBuilding : TownObject
    {
        // Variables    
        GameObject _buildingGo;
        GameObject _efficiencyGo;
        Slider _workProgressBar;
        Image _workGroupImage;
        Text _workProceedsText;
        Text _workTimeText;
        Text _proceedsText;

        GameObject _manageGo;
        Image _manageGroupImage;
        Text _levelText;
        Text _tarGetLevelText;
        Text _proceedsPerSecText;
        Button _upgradeButton;
        Image _upgradeButtonImage;
        GameObject _upgradeCostGo;
        Image _upgradeCostImage;
        Text _upgradeCostText;

        Outline _upgradeCostTextOutline;
        Color _upgradeCostTextOutlineOriginColor;

        GameObject _demolishGo;
        GameObject _refundGo;
        Text _refundText;
        Button _demolishButton;

        Button _button;
        ButtonEx _buttonEx;

        /// <summary>
        /// Starts true. ShowConstruction sets it false only while the fence plays, and ChangeUIMode
        /// ignores every call during that time.
        /// </summary>
        bool _isCompletedConstruction = true;
        /// <summary>
        /// Axis flag passed to every TweenHelper axis call on the efficiency panel; nothing shown
        /// here changes it.
        /// </summary>
        bool _isEfficiencyShowHideAxisHor = true;

        /// <summary>
        /// Despite the name, holds the amount a harvest would collect: sale price plus bonus, or 0
        /// while a harvest is running. ProcessWork writes it each pass, and OnButtonClick and
        /// ProcessHarvestPlayBuilding read it.
        /// </summary>
        BigInteger _isHarvestProceeds;

        Animation _harvestAnimation;

        /// <summary>
        /// Set for the whole harvest request. It blocks a second harvest and makes ProcessWork zero
        /// the amount and hide the sign board.
        /// </summary>
        bool _isHarvesting = false;

        /// <summary>
        /// Set for the length of the upgrade request so that TryUpgrade ignores repeated clicks.
        /// </summary>
        bool _isUpgrading = false;


        public TownBuilding()
        {

        }

        public TownSite TownSite
        {
            get;
            set;
        }

        public int SiteIndex
        {
            get;
            set;
        }

        public GameObject SignBoardIconGo
        {
            get;
            set;
        }

        public Canvas Canvas
        {
            get;
            set;
        }

        public bool IsNewBuilding
        {
            get;
            set;
        }

        /// <summary>
        /// Written by ChangeUIMode and applied by ProcessWork, which shows or hides the efficiency
        /// panel only in Game mode.
        /// </summary>
        public bool IsShowEfficiency
        {
            get;
            set;
        }

        // Funtions
        protected override void Awake()
        {
            base.Awake();
                        
        }

        public override void Setup()
        {
            // Stops a Construct or ProcessWork left from an earlier Setup so that two loops don't
            // run on this component.
            StopAllCoroutines();
            base.Setup();


            // The lookups depend on the exact child names under Canvas. A missing child makes Find
            // return null, and the next member access throws.
            _efficiencyGo = Canvas.transform.Find("Efficiency").gameObject;
            _workProgressBar = _efficiencyGo.transform.Find("WorkProgressBar").GetComponent<Slider>();
            _workGroupImage = _workProgressBar.transform.Find("GroupImage").GetComponent<Image>();
            _workProceedsText = _workProgressBar.transform.Find("WorkProceedsText").GetComponent<Text>();
            _workTimeText = _workProgressBar.transform.Find("WorkTimeText").GetComponent<Text>();
            _proceedsText = _efficiencyGo.transform.Find("ProceedsText").GetComponent<Text>();

            _manageGo = Canvas.transform.Find("Manage").gameObject;
            _manageGroupImage = _manageGo.transform.Find("GroupImage").GetComponent<Image>();
            _levelText = _manageGo.transform.Find("LevelText").GetComponent<Text>();
            _tarGetLevelText = _manageGo.transform.Find("TargetLevelText").GetComponent<Text>();
            _proceedsPerSecText = _manageGo.transform.Find("ProceedsPerSecText").GetComponent<Text>();
            _upgradeButton = _manageGo.transform.Find("UpgradeButton").GetComponent<Button>();
            _upgradeButtonImage = _upgradeButton.transform.Find("ButtonImage").GetComponent<Image>();
            _upgradeCostGo = _upgradeButtonImage.transform.Find("Cost").gameObject;
            _upgradeCostImage = _upgradeCostGo.transform.Find("Image").GetComponent<Image>();
            _upgradeCostText = _upgradeCostGo.transform.Find("Text").GetComponent<Text>();

            _upgradeCostTextOutline = _upgradeCostText.GetComponent<Outline>();
            // Keeps the authored outline colour so that UpdateInfo can restore it after greying
            // the cost out.
            _upgradeCostTextOutlineOriginColor = _upgradeCostTextOutline.effectColor;

            _demolishGo = Canvas.transform.Find("Demolish").gameObject;
            _refundGo = _demolishGo.transform.Find("Refund").gameObject;
            _refundText = _demolishGo.transform.Find("Refund/Text").GetComponent<Text>();
            _demolishButton = _demolishGo.transform.Find("Button").GetComponent<Button>();

            _button = Canvas.transform.Find("Button").GetComponent<Button>();
            _buttonEx = Canvas.transform.Find("Button").GetComponent<ButtonEx>();

            _harvestAnimation = GetComponent<Animation>();

            // 초기화.
            _efficiencyGo.SetActive(true);
            // The efficiency panel starts active but hidden along its axis. ProcessWork later
            // plays the show when IsShowEfficiency is set in Game mode.
            TweenHelper.PlayHideAxis(_efficiencyGo.transform, _isEfficiencyShowHideAxisHor, true);

            _manageGo.SetActive(false);
            TweenHelper.PlayHide(_manageGo.transform, true);

            StartCoroutine(Construct());
        }

        /// <summary>
        /// Any 2D trigger entering counts as a click, subject to the same mode and harvest checks.
        /// </summary>
        void OnTriggerEnter2D(Collider2D other)
        {
            OnButtonClick();
        }

        IEnumerator Construct()
        {
            // Only new buildings wait through the fence sequence, about 3.5 seconds, before the
            // prefab appears.
            if (IsNewBuilding)
                yield return ShowConstruction();

            TownBuildingData buildingData = TownBuildingData.Table.TryGet(DataId);
            UcBuildingStat buildingStat = G.UserContext.GetBuildingStat(DataId);

            // The prefab path depends on EvGrade. ProcessWork replaces this object when a later
            // grade maps to a different path.
            _buildingGo = G.ResourceManager.Instantiate(
                buildingData.GetPrefabPath(buildingStat.EvGrade), transform);

            Sprite groupSprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/BuildingGroup_{0}", buildingData.GroupType));
            _workGroupImage.sprite = groupSprite;
            _manageGroupImage.sprite = groupSprite;

            _button.onClick.AddListener(OnButtonClick);
            // Acts only in Game mode, so the toggle always switches from Game to Demolish.
            _buttonEx.onLongClick.AddListener(() => {

                if (G.MainContext.GameUIMode != GameUIMode.Game)
                    return;

                G.MainContext.GameUIMode = G.MainContext.GameUIMode == GameUIMode.Demolish ? GameUIMode.Game : GameUIMode.Demolish;
            });

            // Runs before the upgrade listener is added so that the button's interactable state
            // and cost text already match current gold.
            UpdateInfo();

            _upgradeButton.onClick.AddListener(() => 
            {
                if (!_upgradeButton.interactable)
                    return;

                TryUpgrade(SiteIndex);
            });

            // Site 0 never shows a refund, and ChangeUIMode never opens the demolish panel for it.
            _refundGo.SetActive(SiteIndex != 0);
            _demolishButton.onClick.AddListener(() =>
            {
                // Started on TownSite so that it isn't stopped by this component's
                // StopAllCoroutines or by destroying this object.
                TownSite.StartCoroutine(ProcessRemovePlayBuilding(SiteIndex, buildingData));
            });

            StartCoroutine(ProcessWork(SiteIndex));
        }

        void OnButtonClick()
        {
            if (G.MainContext.GameUIMode != GameUIMode.Game)
                return;

            // Harvest needs no harvest already running and a nonzero amount, as last computed by
            // ProcessWork.
            if (!_isHarvesting && !_isHarvestProceeds.IsZero)
                StartCoroutine(ProcessHarvestPlayBuilding(SiteIndex));
        }

        IEnumerator ShowConstruction()
        {
            GameObject fenceGo = G.ResourceManager.Instantiate("Prefab/Game/BuildFence", transform);

            Spine.Unity.SkeletonAnimation fenceBackAni = fenceGo.transform.Find("FenceBack").GetComponent<Spine.Unity.SkeletonAnimation>();
            Spine.Unity.SkeletonAnimation fenceFrontAni = fenceGo.transform.Find("FenceFront").GetComponent<Spine.Unity.SkeletonAnimation>();

            // While this is false, ChangeUIMode calls are dropped; the end of this method
            // reapplies Manage mode.
            _isCompletedConstruction = false;

            G.SoundManager.PlaySfx("Sound/Sfx/Construct");

            // Three seconds of sawing, then the fence end animations get 0.5 s before the dust
            // effect and removal.
            yield return new WaitForSeconds(3f);

            Destroy(fenceGo.transform.Find("Sawing").gameObject);

            fenceBackAni.AnimationName = "end_b";
            fenceFrontAni.AnimationName = "end_f";

            yield return new WaitForSeconds(0.5f);

            Pooled.SpawnFx("Dust", transform, Vector3.down * 50);

            Destroy(fenceGo);

            _isCompletedConstruction = true;

            // Mode changes made during construction were ignored, so the manage panel is opened
            // here if Manage is current. Other modes are not reapplied.
            if(G.MainContext.GameUIMode == GameUIMode.Manage)
                ChangeUIMode(GameUIMode.Manage);
        }

        void TryUpgrade(int siteIndex)
        {
            if (_isUpgrading)
                return;

            // Looks the building up by the SiteIndex property but sends siteIndex to the server.
            // Construct passes SiteIndex, so both match.
            UcPlayBuilding playBuilding = G.UserContext.GetPlayBuildingFromSiteIndex(SiteIndex);
            BigInteger upgradeCost = GetUpgradeCost(playBuilding).Item1;

            // Client-side gold check only. When gold is short, the cost pops instead of sending a
            // request; the server can still answer NotEnoughMoney.
            if (upgradeCost <= G.UserContext.User.Gold)
            {
                StartCoroutine(ProcessUpgradePlayBuilding(playBuilding, siteIndex));
            }
            else
            {
                TweenHelper.PlayMagPunch(_upgradeCostGo.transform);
            }
        }

        IEnumerator ProcessUpgradePlayBuilding(UcPlayBuilding playBuilding, int siteIndex)
        {
            // The +N gain message is computed optimistically from Level against the level being
            // bought, before the server has replied.
            int prevEvGrade = G.UserContext.GetBuildingStat(DataId).EvGrade;
            int upgradeInfoLevel = GetUpgradeCost(playBuilding).Item2;
            // In Upgrade mode Item2 is the absolute next level. In TargetLevel mode it is a count
            // of levels added to Level. Example: Level 10 and Item2 5 give nextLevel 15.
            int nextLevel = G.MainContext.BuildingUpgradeUnit == BuildingUpgradeUnitType.Upgrade ? upgradeInfoLevel : playBuilding.Level + upgradeInfoLevel;
            // Both values use the same prevEvGrade, so the shown gain reflects only the level
            // change.
            BigInteger prevProceeds = G.UserContext.Calculator.GetTownBuildingProceeds(playBuilding.Data, playBuilding.Level, prevEvGrade);
            BigInteger curProceeds = G.UserContext.Calculator.GetTownBuildingProceeds(playBuilding.Data, nextLevel, prevEvGrade);

            GameObject rmGo = Pooled.SpawnUi("RollUpMessage", _upgradeButton.transform).gameObject;
            IfRollUpMessage ifRm = rmGo.GetComponent<IfRollUpMessage>();
            string msg = string.Format("+{0}", StringHelper.ConvertUnitNumberToString(curProceeds - prevProceeds));
            ifRm.Show(null, msg, new Color(0, 0.91f, 1), new Color(0, 0.56f, 0.61f), new Color(0, 0.56f, 0.61f));

            Pooled.SpawnFx("Upgrade", transform);

            G.SoundManager.PlaySfx("Sound/Sfx/Button");
            TweenHelper.PlayPunch(_upgradeButtonImage.transform, -0.1f, 0.3f);

            _isUpgrading = true;

            var t = G.User.UpgradePlayBuilding(siteIndex, G.MainContext.BuildingUpgradeUnit);
            yield return t.WaitHandle;

            // On failure, AlreadyProcessedRequest and unrecognised exceptions show nothing,
            // NotEnoughMoney shows a message box and any other result code is dropped. The flag is
            // cleared in every case.
            if (t.Exception != null)
            {
                ResultException re = t.Exception as ResultException;
                if (re != null && re.ResultCode != ResultCode.AlreadyProcessedRequest)
                {
                    if (re.ResultCode == ResultCode.NotEnoughMoney)
                    {
                        yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                    }
                }

                _isUpgrading = false;

                yield break;
            }

            // Waits until the user context holds the server result so that UpdateInfo reads the
            // new level and gold.
            yield return G.WaitForUserContextChanged(t.Result);

            UpdateInfo();

            _isUpgrading = false;
        }

        /// <summary>
        /// Returns (cost, level). In Upgrade mode these are the cost and number of the next level.
        /// In TargetLevel mode the calculator is given current gold and returns a cost and a level
        /// count. When that cost is 0, the result falls back to one level at next-level cost,
        /// except in the tutorial case.
        /// </summary>
        Tuple<BigInteger, int> GetUpgradeCost(UcPlayBuilding playBuilding)
        {
            BigInteger upgradeCost = 0;
            int upgradeLevel = 0;

            if (G.MainContext.BuildingUpgradeUnit == BuildingUpgradeUnitType.Upgrade)
            {
                upgradeLevel = playBuilding.GetNextLevel();
                upgradeCost = G.UserContext.Calculator.GetTownBuildingUpgradeCost(playBuilding.Data, upgradeLevel);
            }
            else
            {
                upgradeLevel = G.UserContext.GetUpgradeTargetLevel(playBuilding.Level, BuildingUpgradeUnitType.TargetLevel);

                Tuple<BigInteger, int> t = G.UserContext.Calculator.GetTownBuildingUpgradeCostToLevel(
                    playBuilding.Data,
                    playBuilding.Level,
                    upgradeLevel,
                    G.UserContext.User.Gold);

                if (t.Item1 == 0)
                {
                    // In this tutorial step with target 25, the cost stays 0. UpdateInfo then
                    // treats it as affordable and TryUpgrade sends the request.
                    if (G.UserContext.User.TutorialStep == TutorialStep.UpgradePlayBuilding &&
                        upgradeLevel == 25)
                    {
                        upgradeLevel = t.Item2;
                    }
                    else
                    {
                        upgradeCost = G.UserContext.Calculator.GetTownBuildingUpgradeCost(playBuilding.Data, playBuilding.GetNextLevel());
                        upgradeLevel = 1;
                    }
                }
                else
                {
                    upgradeCost = t.Item1;
                    upgradeLevel = t.Item2;
                }
            }

            return new Tuple<BigInteger, int>(upgradeCost, upgradeLevel);
        }

        public void UpdateInfo()
        {
            UcPlayBuilding playBuilding = G.UserContext.GetPlayBuildingFromSiteIndex(SiteIndex);
            if (playBuilding == null)
                return;

            // At max level the button is disabled, the cost icon is hidden and the text reads Max.
            bool isMax = playBuilding.IsMaxUpgradeLevel();

            _upgradeButton.interactable = !isMax;
            _upgradeCostImage.gameObject.SetActive(!isMax);
            // The "+LV" text appears only in TargetLevel mode; further down it is hidden again
            // when gold is short.
            _tarGetLevelText.gameObject.SetActive(!isMax && G.MainContext.BuildingUpgradeUnit == BuildingUpgradeUnitType.TargetLevel);

            if (!isMax)
            {
                Tuple<BigInteger, int> upgradeInfo = GetUpgradeCost(playBuilding);
                BigInteger upgradeCost = upgradeInfo.Item1;
                int upgradeLevel = upgradeInfo.Item2;

                // Affordability drives the button state, the icon tint and the outline colour
                // together.
                bool isShow = upgradeCost <= G.UserContext.User.Gold;

                string costText = StringHelper.ConvertUnitNumberToString(upgradeCost);
                // A nonzero extra cost is appended in small magenta text as "(-N)". It uses plain
                // BigInteger formatting rather than the unit conversion used for the main cost.
                BigInteger upgradeCostPlus = G.UserContext.Calculator.GetTownBuildingUpgradeCostPlus(playBuilding.Data, playBuilding.GetNextLevel());
                if (upgradeCostPlus > 0)
                {
                    string costTextPlus = string.Format(" <size=14><color=magenta>(-{0})</color></size>", upgradeCostPlus);
                    costText += costTextPlus;
                }

                _upgradeCostText.text = costText;

                // Overrides the earlier !isMax assignment, so a non-max building is clickable only
                // when affordable.
                _upgradeButton.interactable = isShow;
                _upgradeCostImage.color = isShow ? Color.white : new Color(0.85f, 0.85f, 0.85f, 1);
                _upgradeCostTextOutline.effectColor = isShow ? _upgradeCostTextOutlineOriginColor : Color.gray;

                if (_tarGetLevelText.gameObject.activeSelf)
                {
                    _tarGetLevelText.gameObject.SetActive(isShow);

                    if (isShow)
                        _tarGetLevelText.text = string.Format("+LV.{0}", upgradeLevel);
                }
            }
            else
            {
                _upgradeCostText.text = StringBagHelper.Translate("#sb(Max)");
                _upgradeCostTextOutline.effectColor = Color.gray;
            }
        }

        /// <summary>
        /// Per-frame loop for one site. It ends when the user context or the site's building is
        /// gone, or after a failed proceeds-cap check. After that, only another Setup restarts it.
        /// </summary>
        IEnumerator ProcessWork(int siteIndex)
        {
            bool isShowBonus = false;
            // The last grade whose prefab is shown. The swap check below compares against it.
            int prevEvGrade = G.UserContext.GetBuildingStat(DataId).EvGrade;
            int prevSeconds = 0;

            while (true)
            {
                if (G.UserContext == null)
                    break;

                UcPlayBuilding playBuilding = G.UserContext.GetPlayBuildingFromSiteIndex(siteIndex);
                if (playBuilding == null)
                    break;

                UcBuildingStat buildingStat = G.UserContext.GetBuildingStat(DataId);

                BigInteger salePrice = G.UserContext.GetPlayBuildingSalePrice(siteIndex, G.MainContext.C2S(DateTime.UtcNow));
                // Zero while harvesting, so the panel shows 0 and OnButtonClick can't start a
                // second harvest.
                _isHarvestProceeds = _isHarvesting ? 0 : salePrice + playBuilding.BonusAmount;

                // The sign board follows the sale price alone, not the bonus, and stays hidden
                // while harvesting.
                if (_isHarvesting || (salePrice.IsZero && SignBoardIconGo.activeSelf))
                    SignBoardIconGo.SetActive(false);
                else if (!salePrice.IsZero && !SignBoardIconGo.activeSelf)
                    SignBoardIconGo.SetActive(true);

                if (_manageGo.activeSelf)   // 관리 UI모드.
                {
                    _levelText.text = string.Format("LV.{0}", playBuilding.IsMaxUpgradeLevel() ? StringBagHelper.Translate("Max") : playBuilding.Level.ToString());

                    float productTime = G.UserContext.Calculator.GetTownBuildingProductTime(playBuilding.Data, buildingStat.EvGrade);
                    BigInteger proceeds = G.UserContext.Calculator.GetTownBuildingProceeds(playBuilding.Data, playBuilding.Level, buildingStat.EvGrade);
                    // productTime is scaled by 100 to keep two decimals in integer division.
                    // Example: proceeds 500 and productTime 2.5 give 50000 / 250 = 200 per second.
                    // productTime must be at least 0.005, or the divisor rounds to 0 and the
                    // division throws.
                    BigInteger proceedsPerSec = (proceeds * 100) / Mathf.RoundToInt(productTime * 100);

                    _proceedsPerSecText.text = string.Format("{0}/{1}",
                        StringHelper.ConvertUnitNumberToString(proceedsPerSec),
                        StringBagHelper.Translate("TimeS"));
                }

                // In Game mode, visibility follows IsShowEfficiency. Every other mode hides the
                // panel if it is showing.
                if (G.MainContext.GameUIMode == GameUIMode.Game)
                {
                    if (IsShowEfficiency && TweenHelper.IsHideAxis(_efficiencyGo.transform, _isEfficiencyShowHideAxisHor))
                        TweenHelper.PlayShowAxis(_efficiencyGo.transform, _isEfficiencyShowHideAxisHor, false);

                    else if (!IsShowEfficiency && TweenHelper.IsShowAxis(_efficiencyGo.transform))
                        TweenHelper.PlayHideAxis(_efficiencyGo.transform, _isEfficiencyShowHideAxisHor, false);
                }
                else if (TweenHelper.IsShowAxis(_efficiencyGo.transform))
                {
                    TweenHelper.PlayHideAxis(_efficiencyGo.transform, _isEfficiencyShowHideAxisHor, false);
                }

                if (TweenHelper.IsShowAxis(_efficiencyGo.transform))   // 작업 진척도 표시.
                {
                    float productTime = G.UserContext.Calculator.GetTownBuildingProductTime(playBuilding.Data, buildingStat.EvGrade);
                    float productTimePlus = G.UserContext.Calculator.GetTownBuildingProductTimePlus(playBuilding.Data, buildingStat.EvGrade);

                    BigInteger proceeds = G.UserContext.Calculator.GetTownBuildingProceeds(playBuilding.Data, playBuilding.Level, buildingStat.EvGrade);
                    BigInteger proceedsPlus = G.UserContext.Calculator.GetTownBuildingProceedsPlus(playBuilding.Data, playBuilding.Level, buildingStat.EvGrade);

                    // A full building counts zero work time, so the bar stays empty and a full
                    // cycle is shown as remaining. A negative gap between server and local time is
                    // clamped to zero.
                    TimeSpan workTime = playBuilding.IsFull ? TimeSpan.Zero : DateTime.UtcNow - G.MainContext.S2C(playBuilding.WorkStartTime);
                    if (workTime < TimeSpan.Zero)
                        workTime = TimeSpan.Zero;

                    // Progress within the current cycle. Example: productTime 10 and workTime 23.4
                    // give 3.4 / 10 = 0.34, and leftTime = ceil(10 − 3.4) = 7, shown as "00:07".
                    _workProgressBar.value = (float)((workTime.TotalSeconds % productTime) / productTime);

                    if (proceedsPlus == 0 || !isShowBonus)
                        _workProceedsText.text = StringHelper.ConvertUnitNumberToString(proceeds);
                    else
                        _workProceedsText.text = string.Format("<color=magenta>(+{0})</color>", StringHelper.ConvertUnitNumberToString(proceedsPlus));

                    int leftTime = (int)Math.Ceiling((productTime) - (workTime.TotalSeconds % productTime));

                    if (productTimePlus == 0 || !isShowBonus)
                        _workTimeText.text = string.Format("{0:D2}:{1:D2}", leftTime / 60, leftTime % 60);
                    else
                        _workTimeText.text = string.Format("<color=magenta>(-{0})</color>", StringHelper.ConvertTimeSpanToString(TimeSpan.FromSeconds(productTimePlus), true, false, false));

                    _proceedsText.text = StringHelper.ConvertUnitNumberToString(_isHarvestProceeds);

                    // Flips whenever the whole-second part of workTime changes, so base values and
                    // nonzero bonus texts alternate about once a second. With zero work time the
                    // flag never flips.
                    if (prevSeconds != workTime.Seconds)
                        isShowBonus = !isShowBonus;

                    prevSeconds = workTime.Seconds;
                }

                // The prefab swap waits while either blueprint dialog is open. prevEvGrade is not
                // updated meanwhile, so the check repeats every pass.
                if (prevEvGrade != buildingStat.EvGrade)    // 레벨 변경상태 체크.
                {
                    if (!G.UiManager.GetAlreadyOpenDialog<IfBlueprintDialog>() && !G.UiManager.GetAlreadyOpenDialog<IfBlueprintGachaDialog>())
                    {
                        string prevPrefabPath = playBuilding.Data.GetPrefabPath(prevEvGrade);
                        string currPrefabPath = playBuilding.Data.GetPrefabPath(buildingStat.EvGrade);
                        // A grade change whose prefab path is unchanged only updates prevEvGrade.
                        // Otherwise the old prefab is destroyed, the construction sequence plays
                        // and the loop pauses until the new prefab is created.
                        if (prevPrefabPath != currPrefabPath)       // 프리팹 변경 여부 판단하여 갱신.
                        {
                            Destroy(_buildingGo);
                            yield return ShowConstruction();

                            _buildingGo = G.ResourceManager.Instantiate(
                                playBuilding.Data.GetPrefabPath(buildingStat.EvGrade), transform);
                        }

                        prevEvGrade = buildingStat.EvGrade;
                    }
                }

                // cycle counts how many full productions the sale price covers. Example: sale
                // price 1200 and proceeds 100 give 12. At or above the cap the server is asked to
                // check. proceeds must be nonzero here.
                if (!salePrice.IsZero && !playBuilding.IsFull)     // 최대 횟수 제한 체크.
                {
                    BigInteger proceeds = G.UserContext.Calculator.GetTownBuildingProceeds(playBuilding.Data, playBuilding.Level, buildingStat.EvGrade);
                    BigInteger cycle = salePrice / proceeds;

                    if (cycle >= G.UserContext.GetMaxProceedsCycle())
                    {
                        var t = G.User.CheckMaxProceeds(siteIndex);
                        yield return t.WaitHandle;

                        if (t.Exception != null)
                        {
                            ResultException re = t.Exception as ResultException;
                            if (re != null)
                            {
                                yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                            }

                            // A failed check shows the result and ends the loop for good.
                            yield break;
                        }
                    }
                }

                // Yields one frame before the next pass.
                yield return null;
            }
        }

        public void Demolish()
        {
            // Stops ProcessWork first so it can't touch UI that is being torn down. The dust
            // effect is parented to TownSite because this object is destroyed.
            StopAllCoroutines();

            _button.onClick.RemoveListener(OnButtonClick);
            _buttonEx.onLongClick.RemoveAllListeners();
            
            _upgradeButton.onClick.RemoveAllListeners();

            _demolishGo.SetActive(false);
            _demolishButton.onClick.RemoveAllListeners();

            Pooled.SpawnFx("Dust", TownSite.transform, Vector3.down * 50);

            G.SoundManager.PlaySfx("Sound/Sfx/Demolish");

            Destroy(gameObject);
        }

        public void ChangeUIMode(GameUIMode mode)
        {
            if(!_isCompletedConstruction)
                return;

            // Efficiency visibility is only recorded here; ProcessWork applies it on its next
            // pass.
            if (mode == GameUIMode.Game)
                IsShowEfficiency = G.IsShowInformation;
            else
                IsShowEfficiency = false;

            if (mode == GameUIMode.Manage)
            {
                _manageGo.SetActive(true);
                TweenHelper.PlayShow(_manageGo.transform);
            }
            else
            {
                // The manage panel is deactivated only when the hide tween completes, so the
                // animation stays visible.
                TweenHelper.PlayHide(_manageGo.transform).OnComplete(() =>
                {
                    _manageGo.SetActive(false);
                });
            }

            // The refund is read again each time the demolish panel opens, and the panel never
            // opens for site 0.
            if (SiteIndex != 0 && mode == GameUIMode.Demolish)
            {
                _refundText.text = StringHelper.ConvertUnitNumberToString(G.UserContext.GetPlayBuildingRefund(SiteIndex));
                _demolishGo.SetActive(true);
                TweenHelper.PlayShow(_demolishGo.transform);
            }
            else
            {
                TweenHelper.PlayHide(_demolishGo.transform).OnComplete(() =>
                {
                    _demolishGo.SetActive(false);
                });
            }
        }

        public void SetVisibleRenderObject(bool isVisible)
        {
            // Toggles every direct child, which includes the building prefab and the fence while
            // it exists.
            foreach (Transform t in transform)
            {
                t.gameObject.SetActive(isVisible);
            }
        }

        IEnumerator ProcessHarvestPlayBuilding(int siteIndex)
        {
            // The gain message, gold effect and animation play before the server replies, using
            // the amount ProcessWork last computed.
            GameObject rmGo = Pooled.SpawnUi("RollUpMessage", Canvas.transform).gameObject;
            IfRollUpMessage ifRm = rmGo.GetComponent<IfRollUpMessage>();
            ifRm.Show(null, string.Format("+{0}", StringHelper.ConvertUnitNumberToString(_isHarvestProceeds)), new Color(1f, 0.87f, 0f), 
                new Color(0.62f, 0.5f, 0.02f), new Color(0.62f, 0.5f, 0.02f), 20f);

            // The sum is the gold total expected after the harvest.
            int fxCount = IfAsset.CalcGoldFxCount(G.UserContext.User.Gold + _isHarvestProceeds, _isHarvestProceeds, 20);
            IfAsset.PlayGoldFx(transform, fxCount);

            _harvestAnimation.Play();

            // Set after the feedback starts. From then on ProcessWork reports 0 and hides the sign
            // board until the request settles.
            _isHarvesting = true;

            var t = G.User.HarvestPlayBuilding(siteIndex);
            yield return t.WaitHandle;

            if (t.Exception != null)
            {
                ResultException re = t.Exception as ResultException;
                if (re != null)
                {
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                }

                _isHarvesting = false;

                yield break;
            }

            // Waits for the user context to take the result before clearing the flag, so the next
            // ProcessWork pass computes the amount from updated data.
            yield return G.WaitForUserContextChanged(t.Result.Item1);

            _isHarvesting = false;
        }

        IEnumerator ProcessRemovePlayBuilding(int siteIndex, TownBuildingData buildingData)
        {
            // Example: a RefundPercent of 70 gives a loss of 30, and both numbers are shown in the
            // confirmation.
            int lossPercent = 100 - GameConst.Data.RefundPercent;

            
            var handle = IfMsgBox.ShowQuestionBox(StringBagHelper.Translate("#sb(ConfirmDemolishBuilding_sdd)", StringBagHelper.Translate(buildingData.Name), lossPercent, GameConst.Data.RefundPercent), "#sb(Alert)", null, UiManager.ModalOption.BlackCurtain);
            yield return handle.WaitForHide();
            // Choosing No ends the flow without contacting the server.
            if ((IfMsgBox.QuestionResult)handle.ReturnValue == IfMsgBox.QuestionResult.No)
                yield break;

            UiManager.ShowWaitDialog(); 

            var t = G.User.RemovePlayBuilding(siteIndex);
            yield return t.WaitHandle;

            // The wait dialog is hidden before any error box so that the two don't overlap.
            UiManager.HideWaitDialog();

            if (t.Exception != null)
            {
                ResultException re = t.Exception as ResultException;
                if (re != null)
                {
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                }

                yield break;
            }

            // Only a successful removal returns the UI to Game mode.
            G.MainContext.GameUIMode = GameUIMode.Game;
        }
    }
}
