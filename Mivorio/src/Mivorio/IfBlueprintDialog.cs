/*
 * Shows a scrollable grid of building blueprints in one of two modes. With a Param, it lists owned
 * buildings not yet placed, for a chosen site, and offers ability and group sorting. Without one,
 * it lists every picker building and shows the basic and special gacha buttons. OnShow picks the
 * mode, fills _listData and the special-site and adviser fields, then builds a fresh
 * PooledScrollRect before Refresh draws ticket or gem costs. Sort clicks swap the pooled list
 * between _listData and sorted copies built on first use, while a gacha purchase runs as a
 * coroutine that confirms, calls the server, shows results and raises GeBuildingStatGacha, whose
 * handler refreshes or, during the gacha tutorial step, animates the scroll to each result.
 */
using Domain;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfBlueprintDialog : UiDialog
    {
        /// <summary>
        /// Passed to OnShow; a non-null instance switches the dialog into site mode for the site at
        /// SiteIndex.
        /// </summary>
        public class Param
        {
            public int SiteIndex { get; set; }
        }

        /// <summary>
        /// Template item handed to PooledScrollRect in OnShow for the rows of the list.
        /// </summary>
        public IfBlueprintDialogItem ChildItem;

        private TextLocalizer _titleText;
        private GameObject _sortingGo;
        private Image _sortAbilityButtonImage;
        private Image _sortGroupButtonImage;
        private ScrollRectEx _scrollRect;
        private PooledScrollRect _pooledScrollRect;
        private TableLayoutGroup _tableLayoutGroup;

        private GameObject _gachaGo;
        private Transform _basicCostTf;
        private TextLocalizer _basicTicketText;
        private Transform _specialCostTf;
        private TextLocalizer _specialTicketText;

        /// <summary>
        /// Ids in display order when no sort is active; both sort caches are built as copies of
        /// this list.
        /// </summary>
        private List<int> _listData;
        /// <summary>
        /// Error means the current site has no group buff; every special-site check in the group
        /// sort tests against this value first.
        /// </summary>
        private TownBuildingGroupType _specialSiteGroupType = TownBuildingGroupType.Error;
        private BuffType _specialSiteBuffType = BuffType.Proceeds;
        /// <summary>
        /// Group types targeted by buffs of assigned advisers, de-duplicated in OnShow and read by
        /// IsExistAdviserBuffGroupType.
        /// </summary>
        private List<TownBuildingGroupType> _adviserBuffGroupTypeList = new List<TownBuildingGroupType>();
        /// <summary>
        /// Sorted copies built on the first click of each sort button and reused afterwards; the
        /// two flags below say which one, if either, is on screen.
        /// </summary>
        private List<int> _sortedAbility;
        private List<int> _sortedGroup;
        private bool _isSortedAbility;
        private bool _isSortedGroup;
        private int _specialSiteValue;

        /// <summary>
        /// Row pitch, viewport height in rows, and total rows of the full picker list, used only by
        /// the tutorial scroll animation in OnGeBuildingStatGacha.
        /// </summary>
        private float _itemHeight;
        private float _visibleItemCount;
        private float _totalLineCount;

        /// <summary>
        /// Escape cannot close the dialog during any of the three blueprint gacha tutorial steps.
        /// </summary>
        public override bool IsHidableByEscapeInput { get { return !IsOnTutorial; } }

        public bool IsOnTutorial
        {
            get { return G.UserContext.User.TutorialStep == TutorialStep.BlueprintGachaReady || G.UserContext.User.TutorialStep == TutorialStep.BlueprintGachaIng || G.UserContext.User.TutorialStep == TutorialStep.BlueprintGachaComplete; }
        }

        public override UiDialogAnchor ShowAndHideAnchor { get { return UiDialogAnchor.LeftBottom; } }

        public Param ParamData { get; private set; }

        /// <summary>
        /// Expose the site buff found in OnShow; the group is Error when the site has no
        /// BuildingGroup condition.
        /// </summary>
        public TownBuildingGroupType SpecialSiteGroupType { get { return _specialSiteGroupType; } }
        public int SpecialSiteValue { get { return _specialSiteValue; } }
        public BuffType SpecialSiteBuffType { get { return _specialSiteBuffType; } }

        /// <summary>
        /// Set to false in Awake; other code may change it through the public setter.
        /// </summary>
        public bool IsContructDisabledByTutorial { get; set; }

        /// <summary>
        /// Caches child references by fixed hierarchy paths and wires every button listener once;
        /// if a path is not found, Find yields null and the following GetComponent throws, so
        /// renaming a child in the prefab needs the matching string changed here.
        /// </summary>
        private void Awake()
        {
            transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);

            _titleText = transform.Find("Title/Text").GetComponent<TextLocalizer>();

            _sortingGo = transform.Find("Sorting").gameObject;

            var abilityButton = _sortingGo.transform.Find("AbilityButton").GetComponent<Button>();
            abilityButton.onClick.AddListener(OnAbilityButtonClick);
            _sortAbilityButtonImage = abilityButton.GetComponent<Image>();

            var groupButton = _sortingGo.transform.Find("GroupButton").GetComponent<Button>();
            groupButton.onClick.AddListener(OnGroupButtonClick);
            _sortGroupButtonImage = groupButton.GetComponent<Image>();

            _scrollRect = transform.Find("BlueprintList").GetComponent<ScrollRectEx>();
            _tableLayoutGroup = _scrollRect.content.GetComponent<TableLayoutGroup>();

            // Count and gem price labels come from the gacha table and are written only here;
            // Refresh later just toggles between cost and ticket display.
            var basicBlueprintGachaData = BlueprintGachaData.Table.GetByType(BlueprintGachaType.Basic);
            var specialBlueprintGachaData = BlueprintGachaData.Table.GetByType(BlueprintGachaType.Special);

            _gachaGo = _scrollRect.content.Find("Gacha").gameObject;

            var basicButton = _gachaGo.transform.Find("BasicButton").GetComponent<Button>();
            basicButton.onClick.AddListener(OnGachaBasicButtonClick);

            var basicCount = basicButton.transform.Find("CountText").GetComponent<Text>();
            // A count of 10 shows as X10.
            basicCount.text = string.Format("X{0}", basicBlueprintGachaData.Count);

            _basicCostTf = basicButton.transform.Find("Cost");

            var basicCost = _basicCostTf.Find("Text").GetComponent<Text>();
            basicCost.text = basicBlueprintGachaData.Gem.ToString();

            _basicTicketText = basicButton.transform.Find("TicketText").GetComponent<TextLocalizer>();

            var specialButton = _gachaGo.transform.Find("SpecialButton").GetComponent<Button>();
            specialButton.onClick.AddListener(OnGachaSpecialButtonClick);

            var specialCount = specialButton.transform.Find("CountText").GetComponent<Text>();
            specialCount.text = string.Format("X{0}", specialBlueprintGachaData.Count);

            _specialCostTf = specialButton.transform.Find("Cost");

            var specialCost = _specialCostTf.Find("Text").GetComponent<Text>();
            specialCost.text = specialBlueprintGachaData.Gem.ToString();

            _specialTicketText = specialButton.transform.Find("TicketText").GetComponent<TextLocalizer>();

            IsContructDisabledByTutorial = false;
        }

        /// <summary>
        /// The same delegates registered here are removed in OnDisable, so these events reach the
        /// dialog only while it is active.
        /// </summary>
        private void OnEnable()
        {
            G.GameEventSystem.RegisterHandler(typeof(GeBuildingStatGacha), OnGeBuildingStatGacha);
            G.GameEventSystem.RegisterHandler(typeof(GeTutorialStepChanged), OnGeTutorialStepChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeTutorialStarted), OnGeTutorialStarted);
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeBuildingStatGacha), OnGeBuildingStatGacha);
            G.GameEventSystem.UnregisterHandler(typeof(GeTutorialStepChanged), OnGeTutorialStepChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeTutorialStarted), OnGeTutorialStarted);
        }

        /// <summary>
        /// Runs on every show; the mode, the list data, the site and adviser fields and a new
        /// PooledScrollRect are all set up here before Refresh.
        /// </summary>
        public override void OnShow(object param)
        {
            // Param is taken with as, so an object of any other type counts as null and selects
            // the plain blueprint list mode.
            ParamData = param as Param;
            _titleText.Text = ParamData != null ? "#sb(SelectBuilding)" : "#sb(Blueprint)";

            bool isSiteMode = !(ParamData == null);
            if (isSiteMode)
            {
                // Site mode hides the gacha block, which lives inside the scroll content, and
                // zeroes the table's top padding.
                _tableLayoutGroup.padding.top = 0;
                _gachaGo.SetActive(false);

                // Candidates are buildings the user holds a stat for, minus start buildings and
                // any data id already placed as a play building, in ascending id order.
                _listData = G.UserContext.BuildingStats.Keys
                    .Where(id => !TownBuildingData.IsStartBuildingId(id))
                    .Where(id => !G.UserContext.PlayBuildings.Values.Any(b => b.DataId == id))
                    .OrderBy(id => id)
                    .ToList();

                var playSite = G.UserContext.GetPlaySite(ParamData.SiteIndex);
                // Only a site that exists and has a positive BuffId carries a special buff.
                if (!(playSite == null || playSite.BuffId <= 0))
                {
                    var buffData = BuffData.Table.TryGet(playSite.BuffId);
                    // The first BuildingGroup condition decides the favoured group and its value;
                    // with no such condition the group stays Error while the buff type is still
                    // taken, so no custom calculation applies in the group sort.
                    foreach (var c in buffData.Conditions)
                    {
                        if (c.Type == BuffConditionType.BuildingGroup)
                        {
                            _specialSiteGroupType = c.BuildingGroupType;
                            _specialSiteValue = buffData.GetValue(0);
                            break;
                        }
                    }
                    _specialSiteBuffType = buffData.Type;
                }

                // Collects the building group of every buff granted at each assigned adviser's
                // current grade; advisers without an entry in AdviserStats are skipped.
                foreach (var ucAssignedAdviser in G.UserContext.AssignedAdvisers.Values)
                {
                    var townPeopleData = TownPeopleData.Table.TryGet(ucAssignedAdviser.PeopleDataId);
                    UcAdviserStat ucAdviserStat;
                    if (G.UserContext.AdviserStats.TryGetValue(ucAssignedAdviser.PeopleDataId, out ucAdviserStat))
                    {
                        var buffList = townPeopleData.GetBuffsByGradeType(ucAdviserStat.GradeType);
                        foreach (var buffId in buffList)
                        {
                            var buffData = BuffData.Table.TryGet(buffId);
                            TownBuildingGroupType group = buffData.GetTownBuildingGroupTypeByCondition();
                            _adviserBuffGroupTypeList.Add(group);
                        }
                    }
                }
                // Several advisers or buffs can name the same group, and Distinct keeps each group
                // once.
                _adviserBuffGroupTypeList = _adviserBuffGroupTypeList.Distinct().ToList();
            }
            else
            {
                // Without a site, sorting is hidden and the list is every picker building in
                // picker order.
                _sortingGo.SetActive(false);

                _listData = TownBuildingData.Table.Picker.BuildingDataList.Select(d => d.Id).ToList();
            }

            // Setup is called only after ListData, ElementSize (first column height), Spacing and
            // Template are assigned.
            _pooledScrollRect = new PooledScrollRect(this, _scrollRect, _tableLayoutGroup);
            _pooledScrollRect.ListData = _listData;
            _pooledScrollRect.ElementSize = _tableLayoutGroup.ColumnHeights[0];
            _pooledScrollRect.Spacing = _tableLayoutGroup.RowSpacing;
            _pooledScrollRect.Template = ChildItem;
            _pooledScrollRect.Setup();

            // One row plus its gap, so viewport height divided by this gives the number of rows in
            // view.
            _itemHeight = _tableLayoutGroup.MinimumRowHeight + _tableLayoutGroup.RowSpacing;
            // Counts rows of the full picker list, not _listData, matching the picker indexes used
            // by the tutorial animation; 12 buildings in 3 columns gives 4.0, and a remainder adds
            // 1 to the quotient.
            _totalLineCount = (float)TownBuildingData.Table.Picker.BuildingDataList.Count / _tableLayoutGroup.ColumnWidths.Length;
            if (TownBuildingData.Table.Picker.BuildingDataList.Count % _tableLayoutGroup.ColumnWidths.Length != 0)
            {
                _totalLineCount++;
            }

            Refresh();
        }

        /// <summary>
        /// Every building update marker is reset when the dialog hides.
        /// </summary>
        public override void OnHide()
        {
            ClearUpdateTag();
        }

        /// <summary>
        /// Ranks by proceeds per production time, highest first, without the special-site
        /// adjustments that the group sort applies.
        /// </summary>
        private void OnAbilityButtonClick()
        {
            if (_sortedAbility == null)
            {
                _sortedAbility = new List<int>(_listData);
                _sortedAbility.Sort((id0, id1) =>
                {
                    TownBuildingData bd0 = TownBuildingData.Table.TryGet(id0);
                    TownBuildingData bd1 = TownBuildingData.Table.TryGet(id1);

                    UcBuildingStat stat0 = G.UserContext.GetBuildingStat(id0);
                    UcBuildingStat stat1 = G.UserContext.GetBuildingStat(id1);

                    UcPlayBuilding pb0 = G.UserContext.GetPlayBuildingFromDataId(id0);
                    UcPlayBuilding pb1 = G.UserContext.GetPlayBuildingFromDataId(id1);

                    // A building that is not placed yet is rated at level 1.
                    var pTime0 = G.UserContext.Calculator.GetTownBuildingProductTime(bd0, stat0.EvGrade);
                    var p0 = G.UserContext.Calculator.GetTownBuildingProceeds(bd0, pb0 != null ? pb0.Level : 1, stat0.EvGrade);

                    var pTime1 = G.UserContext.Calculator.GetTownBuildingProductTime(bd1, stat1.EvGrade);
                    var p1 = G.UserContext.Calculator.GetTownBuildingProceeds(bd1, pb1 != null ? pb1.Level : 1, stat1.EvGrade);

                    // Scaling both sides by 100 keeps two decimals of time in integer math:
                    // proceeds 50 over 2.5 seconds gives 5000 / 250 = 20.
                    var ability0 = p0 * 100 / Mathf.RoundToInt(pTime0 * 100);
                    var ability1 = p1 * 100 / Mathf.RoundToInt(pTime1 * 100);

                    // Comparing ability1 to ability0 reverses the order, so the higher ability
                    // comes first.
                    return ability1.CompareTo(ability0);
                });
            }

            // Each click toggles this sort and turns the group sort off, so at most one sort is
            // active; a second click restores _listData order.
            _isSortedAbility = !_isSortedAbility;
            _isSortedGroup = false;

            UpdateSortIcon();

            _pooledScrollRect.ListData = _isSortedAbility ? _sortedAbility : _listData;

            _pooledScrollRect.Refresh();
        }

        /// <summary>
        /// Orders by ability with special-site bonuses, then gathers buildings group by group,
        /// taking groups in the order their best member appears.
        /// </summary>
        private void OnGroupButtonClick()
        {
            if (_sortedGroup == null)
            {
                // Scratch list taken from ListPool and released at the end together with
                // tempDataList.
                var sortedAbilityList = ListPool<int>.Get();
                sortedAbilityList.AddRange(_listData);
                sortedAbilityList.Sort((id0, id1) =>
                {
                    TownBuildingData bd0 = TownBuildingData.Table.TryGet(id0);
                    TownBuildingData bd1 = TownBuildingData.Table.TryGet(id1);

                    UcBuildingStat stat0 = G.UserContext.GetBuildingStat(id0);
                    UcBuildingStat stat1 = G.UserContext.GetBuildingStat(id1);

                    UcPlayBuilding pb0 = G.UserContext.GetPlayBuildingFromDataId(id0);
                    UcPlayBuilding pb1 = G.UserContext.GetPlayBuildingFromDataId(id1);

                    float pTime0;
                    // Only a building in the site's group gets the custom value, and only in the
                    // time or proceeds calculation that matches the site's buff type.
                    if (_specialSiteGroupType != TownBuildingGroupType.Error && bd0.GroupType == _specialSiteGroupType  && SpecialSiteBuffType == BuffType.Time)
                    {
                        pTime0 = G.UserContext.Calculator.GetTownBuildingProductTimeCustom(bd0, stat0.EvGrade, SpecialSiteValue);
                    }
                    else
                    {
                        pTime0 = G.UserContext.Calculator.GetTownBuildingProductTime(bd0, stat0.EvGrade);
                    }

                    float pTime1;
                    if (_specialSiteGroupType != TownBuildingGroupType.Error && bd1.GroupType == _specialSiteGroupType && SpecialSiteBuffType == BuffType.Time)
                    {
                        pTime1 = G.UserContext.Calculator.GetTownBuildingProductTimeCustom(bd1, stat1.EvGrade, SpecialSiteValue);
                    }
                    else
                    {
                        pTime1 = G.UserContext.Calculator.GetTownBuildingProductTime(bd1, stat1.EvGrade);
                    }

                    BigInteger p0;
                    if (_specialSiteGroupType != TownBuildingGroupType.Error && bd0.GroupType == _specialSiteGroupType && SpecialSiteBuffType == BuffType.Proceeds)
                    {
                        p0 = G.UserContext.Calculator.GetTownBuildingProceedsCustom(bd0, pb0 != null ? pb0.Level : 1, stat0.EvGrade, SpecialSiteValue);
                    }
                    else
                    {
                        p0 = G.UserContext.Calculator.GetTownBuildingProceeds(bd0, pb0 != null ? pb0.Level : 1, stat0.EvGrade);

                    }

                    BigInteger p1;
                    if (_specialSiteGroupType != TownBuildingGroupType.Error && bd1.GroupType == _specialSiteGroupType && SpecialSiteBuffType == BuffType.Proceeds)
                    {
                        p1 = G.UserContext.Calculator.GetTownBuildingProceedsCustom(bd1, pb1 != null ? pb1.Level : 1, stat1.EvGrade, SpecialSiteValue);
                    }
                    else
                    {
                        p1 = G.UserContext.Calculator.GetTownBuildingProceeds(bd1, pb1 != null ? pb1.Level : 1, stat1.EvGrade);
                    }

                    // Same scaled ratio as the ability sort, now using the possibly adjusted time
                    // and proceeds.
                    var ability0 = p0 * 100 / Mathf.RoundToInt(pTime0 * 100);
                    var ability1 = p1 * 100 / Mathf.RoundToInt(pTime1 * 100);

                    return ability1.CompareTo(ability0);
                });

                // Ability order A(g1), B(g2), C(g1) becomes A, C, B; order inside a group is kept
                // because Where preserves sequence.
                _sortedGroup = new List<int>();

                var tempDataList = ListPool<int>.Get();
                tempDataList.AddRange(sortedAbilityList);

                while (tempDataList.Count > 0)
                {
                    var targetTb = TownBuildingData.Table.TryGet(tempDataList.First());
                    var groupType = targetTb.GroupType;
                    var groupList = tempDataList.Where(id => TownBuildingData.Table.TryGet(id).GroupType == groupType);
                    _sortedGroup.AddRange(groupList);

                    // Each pass removes a whole group from tempDataList, so the loop ends once
                    // every id has been moved into _sortedGroup.
                    tempDataList.RemoveAll(id => groupList.Contains(id));
                }

                ListPool<int>.Release(sortedAbilityList);
                ListPool<int>.Release(tempDataList);
            }

            _isSortedGroup = !_isSortedGroup;
            _isSortedAbility = false;

            UpdateSortIcon();

            _pooledScrollRect.ListData = _isSortedGroup ? _sortedGroup : _listData;

            _pooledScrollRect.Refresh();
        }

        /// <summary>
        /// Both buttons share one sprite pair: the plain name when the sort is on, the _Off suffix
        /// when it is off.
        /// </summary>
        private void UpdateSortIcon()
        {
            _sortAbilityButtonImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/Btn_Group{0}", _isSortedAbility ? string.Empty : "_Off"));
            _sortGroupButtonImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/Btn_Group{0}", _isSortedGroup ? string.Empty : "_Off"));
        }

        /// <summary>
        /// Each gacha button starts its own purchase coroutine and passes the cost transform to
        /// shake on a gem error.
        /// </summary>
        private void OnGachaBasicButtonClick()
        {
            StartCoroutine(ProcessBuyBlueprintGacha(BlueprintGachaType.Basic, _basicCostTf));
        }

        private void OnGachaSpecialButtonClick()
        {
            StartCoroutine(ProcessBuyBlueprintGacha(BlueprintGachaType.Special, _specialCostTf));
        }

        /// <summary>
        /// With tickets left, the gem check and confirmation are skipped; with zero tickets the gem
        /// price is checked locally, the user confirms, then the server call runs behind a wait
        /// dialog.
        /// </summary>
        private IEnumerator ProcessBuyBlueprintGacha(BlueprintGachaType gachaType, Transform costTf)
        {
            if ((gachaType == BlueprintGachaType.Basic && G.UserContext.User.BasicTicket == 0) || (gachaType == BlueprintGachaType.Special && G.UserContext.User.SpecialTicket == 0))
            {
                string gachaName = string.Empty;
                // Starts at long.MaxValue so a type other than Basic or Special fails the gem
                // check and gets the shop prompt.
                long gem = long.MaxValue;
                if (gachaType == BlueprintGachaType.Basic)
                {
                    gachaName = StringBagHelper.Translate("BlueprintGachaBasic");
                    gem = BlueprintGachaData.Table.GetByType(BlueprintGachaType.Basic).Gem;
                }
                else if (gachaType == BlueprintGachaType.Special)
                {
                    gachaName = StringBagHelper.Translate("BlueprintGachaSpecial");
                    gem = BlueprintGachaData.Table.GetByType(BlueprintGachaType.Special).Gem;
                }

                if (G.UserContext.User.Gem < gem)
                {
                    IfMsgBox.ShowGoToShopQuestionBox();
                    yield break;
                }

                var handle = IfMsgBox.ShowQuestionBox(StringBagHelper.Translate("#sb(ConfirmBuyBlueprint_ds)", gem, gachaName), "#sb(Alert)", null, UiManager.ModalOption.BlackCurtain);
                // Waits until the confirmation box closes; a No answer ends the purchase.
                yield return handle.WaitForHide();

                if ((IfMsgBox.QuestionResult)handle.ReturnValue == IfMsgBox.QuestionResult.No)
                {
                    yield break;
                }
            }

            // The wait dialog covers only the server call and is hidden before any result
            // handling.
            UiManager.ShowWaitDialog(false);
            var t = G.User.BuyBlueprintGacha(gachaType);
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (t.Exception != null)
            {
                // Only ResultException codes get feedback: Gem shakes the cost label and offers
                // the shop, two codes are dropped silently, others show their message; other
                // exceptions end the coroutine with no message.
                ResultException re = t.Exception as ResultException;
                if (re != null)
                {
                    if (re.ResultCode == ResultCode.Gem)
                    {
                        TweenHelper.PlayMagPunch(costTf);
                        IfMsgBox.ShowGoToShopQuestionBox();
                    }

                    else if (re.ResultCode == ResultCode.GemPurchasedByteLimit || re.ResultCode == ResultCode.UsdUnexpectedValue)
                    {
                        // ignore
                    }

                    else
                    {
                        yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                    }
                }
                yield break;
            }

            // Item2 of the result is the gacha result list, shown in the result dialog and then
            // carried by GeBuildingStatGacha.
            var param = new IfBlueprintGachaDialog.Param() { ResultList = t.Result.Item2 };
            yield return G.UiManager.ShowModalPrefab("Prefab/Ui/BlueprintGachaDialog", UiManager.ModalOption.BlackCurtain, param).WaitForHide();

            // Markers are cleared and costs redrawn only after the result dialog closes, and
            // before the event is raised.
            ClearUpdateTag();
            Refresh();

            G.GameEventSystem.TriggerEvent(new GeBuildingStatGacha() { ResultList = t.Result.Item2 });
        }

        /// <summary>
        /// Each ticket row shows the gem cost when tickets are zero or below, otherwise the
        /// remaining count; then the list is redrawn and the scroll lock recomputed.
        /// </summary>
        private void Refresh()
        {
            _basicCostTf.gameObject.SetActive(G.UserContext.User.BasicTicket <= 0);
            _basicTicketText.gameObject.SetActive(G.UserContext.User.BasicTicket > 0);
            if (_basicTicketText.gameObject.activeSelf)
            {
                _basicTicketText.Text = StringBagHelper.Translate("RemainingCount_d", G.UserContext.User.BasicTicket);
            }

            _specialCostTf.gameObject.SetActive(G.UserContext.User.SpecialTicket <= 0);
            _specialTicketText.gameObject.SetActive(G.UserContext.User.SpecialTicket > 0);
            if (_specialTicketText.gameObject.activeSelf)
            {
                _specialTicketText.Text = StringBagHelper.Translate("RemainingCount_d", G.UserContext.User.SpecialTicket);
            }

            _pooledScrollRect.Refresh();

            UpdateScrollEnabled();
        }

        private void UpdateScrollEnabled()
        {
            // Scrolling is locked only while a blueprint gacha tutorial step is current and the
            // main context reports the tutorial started.
            _scrollRect.IsScrollEnabled = !IsOnTutorial || !G.MainContext.IsTutorialStarted();
        }

        private void ClearUpdateTag()
        {
            // Resets update, blink and count on every building update entry.
            foreach (var ui in G.MainContext.BuildingUIUpdates.Values)
            {
                ui.IsUpdate = false;
                ui.IsBlink = false;
                ui.UpdateCount = 0;
            }
        }

        /// <summary>
        /// Outside the BlueprintGachaIng step an event only refreshes; during that step the list
        /// scrolls to each result in turn.
        /// </summary>
        private void OnGeBuildingStatGacha(IGameEvent arg)
        {
            GeBuildingStatGacha resultEvent = arg as GeBuildingStatGacha;

            if (G.UserContext.User.TutorialStep != TutorialStep.BlueprintGachaIng)
            {
                Refresh();
                return;
            }

            // Computed on first use and kept for later events.
            if (_visibleItemCount == 0)
            {
                _visibleItemCount = _scrollRect.viewport.rect.height / _itemHeight;
            }

            var blueprintGachaResultIdList = resultEvent.ResultList.Select(v => v.DataId).ToList();
            Sequence s = DOTween.Sequence();
            for (int i = 0; i < blueprintGachaResultIdList.Count; i++)
            {
                var blueprintGachaResultId = blueprintGachaResultIdList[i];
                var index = TownBuildingData.Table.Picker.GetIndexOfGachaBuildingList(blueprintGachaResultId);
                // Index is the building's position in the gacha building list; dividing by the
                // column count gives its row.
                var line = index / _tableLayoutGroup.ColumnWidths.Length;
                // Maps a row to a scroll position with 1 at the top: with 10 rows and 4 visible,
                // row 3 gives 1 - 3/6 = 0.5, and Clamp01 holds later rows at 0.
                var normalizedPosition = Mathf.Clamp01(1f - (1f / (_totalLineCount - _visibleItemCount)) * line);
                // The duration grows with the distance to travel, plus 0.4 seconds.
                var time = Mathf.Abs(_scrollRect.verticalNormalizedPosition - normalizedPosition);
                s.Append(_scrollRect.DOVerticalNormalizedPos(normalizedPosition, time + 0.4f));
                // Refresh is queued only if the element for that index is reported active when the
                // sequence is built, not when it plays.
                if (_pooledScrollRect.IsExistActiveElement(index))
                {
                    s.AppendCallback(() => { Refresh(); });
                }
                // Pauses grow with each result: none after the first, 0.5 seconds after the
                // second, 1 second after the third.
                s.AppendInterval(i * 0.5f);
            }
        }

        /// <summary>
        /// Both tutorial events only recompute the scroll lock.
        /// </summary>
        private void OnGeTutorialStepChanged(IGameEvent arg)
        {
            UpdateScrollEnabled();
        }

        private void OnGeTutorialStarted(IGameEvent arg)
        {
            UpdateScrollEnabled();
        }

        /// <summary>
        /// An adviser buff of group All matches any type.
        /// </summary>
        public bool IsExistAdviserBuffGroupType(TownBuildingGroupType type)
        {
            return _adviserBuffGroupTypeList.Exists((t) => t == TownBuildingGroupType.All || t == type);
        }

        /// <summary>
        /// Searches only the content's current children, so a building with no item instantiated
        /// returns null; children without IfBlueprintDialogItem, such as the gacha block, are
        /// skipped.
        /// </summary>
        public RectTransform GetBlueprintItemRt(int dataId)
        {
            foreach (RectTransform t in _scrollRect.content)
            {
                var target = t.GetComponent<IfBlueprintDialogItem>();
                if (target != null && target.DataId == dataId)
                {
                    return t;
                }
            }

            return null;
        }
    }
}
