/*
 * Builds one pooled scroll-list cell for a building blueprint and handles adding that building to
 * a site. Awake caches child references by fixed names, and Setup relies on them on every rebind.
 * Setup reads the building id at its Placement index and looks up the building data and the user's
 * blueprint stats. It then chooses what to show: a piece progress bar when browsing, a construct
 * panel when the parent dialog has ParamData, or a lock and message when the blueprint is not
 * owned. The construct button starts ProcessAddPlayBuilding, which asks for confirmation, sends
 * AddPlayBuilding, reports a ResultException, and then hides the parent dialog.
 */
using Domain;
using MainContext = Mivorio.MainContext;
using DG.Tweening;
using Akka.Interfaced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// Pooled cells are rebound to different ids as the list scrolls, so Setup must reset every
    /// piece of state it touches.
    /// </summary>
    public class IfBlueprintDialogItem : PooledScrollRectElement
    {
        /// <summary>
        /// Owning dialog, reassigned on every Setup by casting the parent argument. It supplies
        /// ParamData, the special-site buff settings, the tutorial flag and Hide.
        /// </summary>
        IfBlueprintDialog _parent;
        /// <summary>
        /// TownBuildingData id shown by this cell, taken from the data list at Placement. It is
        /// also the key into MainContext.BuildingUIUpdates.
        /// </summary>
        int _dataId;

        Image _background;
        TextLocalizer _nameText;
        Transform _evTf;
        GameObject _evIconGo;

        Transform _buildingImageTf;
        Image _buildingImage;

        Transform _buildingStatTf;
        TextLocalizer _levelText;
        Text _proceedsSecText;
        Text _proceedsText;
        Text _productTimeText;

        Transform _pieceTf;
        Slider _pieceProgressBar;
        Image _pieceGroupImage;
        Text _pieceCount;

        Transform _constructTf;
        Image _constructBuffFx;
        Image _constructGroupImage;
        Text _constructProceedsSecText;
        Button _constructButton;

        GameObject _constructedGo;
        GameObject _selectedGo;

        Transform _lockTf;
        Image _lockImage;

        Transform _messageTf;

        TextLocalizer _messageText;
        Button _flipButton;

        Image _updatedCountImage;
        Text _updatedCountText;

        public int DataId
        {
            get { return _dataId; }
        }

        // 컴포넌트 초기화
        void Awake()
        {
            // Every lookup below uses a fixed child name, so renaming a prefab child makes Find
            // return null and the chained call throw.
            _background = transform.Find("Background").GetComponent<Image>();
            _nameText = transform.Find("NameText").GetComponent<TextLocalizer>();

            _evTf = transform.Find("Ev");
            // Template icon that Setup clones under the Ev transform when the grade needs more
            // icons than exist.
            _evIconGo = _evTf.Find("EvIcon").gameObject;

            _buildingImageTf = transform.Find("BuildingImage");
            _buildingImage = _buildingImageTf.Find("Image").GetComponent<Image>();

            _buildingStatTf = transform.Find("BuildingStat");
            _levelText = _buildingStatTf.Find("LevelText").GetComponent<TextLocalizer>();
            _proceedsSecText = _buildingStatTf.Find("ProceedsSecText").GetComponent<Text>();
            _proceedsText = _buildingStatTf.Find("ProceedsText").GetComponent<Text>();
            _productTimeText = _buildingStatTf.Find("ProductTimeText").GetComponent<Text>();

            _pieceTf = transform.Find("PieceProgressBar");
            _pieceProgressBar = _pieceTf.GetComponent<Slider>();
            _pieceGroupImage = _pieceTf.Find("GroupIcon").GetComponent<Image>();
            _pieceCount = _pieceTf.Find("PieceCount").GetComponent<Text>();

            _constructTf = transform.Find("Construct");
            _constructBuffFx = _constructTf.Find("BuffFx").GetComponent<Image>();
            _constructGroupImage = _constructTf.Find("GroupIcon").GetComponent<Image>();
            _constructProceedsSecText = _constructTf.Find("ProceedsSecText").GetComponent<Text>();
            _constructButton = _constructTf.Find("ConstructButton").GetComponent<Button>();

            _constructedGo = transform.Find("Constructed").gameObject;
            _selectedGo = transform.Find("Selected").gameObject;

            _lockTf = transform.Find("Lock");
            _lockImage = _lockTf.Find("Image").GetComponent<Image>();

            _messageTf = transform.Find("MessageText");
            _messageText = _messageTf.GetComponent<TextLocalizer>();

            _flipButton = transform.Find("FlipButton").GetComponent<Button>();

            _updatedCountImage = transform.Find("Count").GetComponent<Image>();
            _updatedCountText = _updatedCountImage.transform.Find("Text").GetComponent<Text>();
        }

        // UI 표시
        protected override void Setup(List<int> dataList, System.Object parent)
        {
            // 경영서 데이터 ID 지정
            _dataId = dataList[Placement];
            _parent = parent as IfBlueprintDialog;

            int dataTid = _dataId;
            TownBuildingData buildingData = TownBuildingData.Table.TryGet(dataTid);
            UcBuildingStat ownBuildingStat = G.UserContext.GetBuildingStat(dataTid);

            bool isOwn = ownBuildingStat != null;
            // Construct mode is decided only by whether the parent carries ParamData; everything
            // below branches on this flag.
            bool isConstructDialogOpen = _parent.ParamData != null; // 건설 다이얼로그 오픈 여부
            bool isBuilt = isOwn ? G.UserContext.IsExistPlayBuilding(dataTid) : false; // (경영서 이펙트 제외) 건물 건설되어 있는지
            // Unbuilt buildings use level 1, so the calculators below still get a usable level.
            int level = isBuilt ? G.UserContext.GetPlayBuildingFromDataId(dataTid).Level : 1; // 건설 레벨 (미건설시 1고정)
            int ownEvGrade = isOwn ? ownBuildingStat.EvGrade : 0; // (건설 이펙트 제외) 경영서 이펙트 등급 (EV)
            int ownEvPieceCount = isOwn ? ownBuildingStat.EvPieceCount : 0; // (건설 이펙트 제외) 경영서 이펙트 조각 개수 (EV)

            // 건물 이름
            _background.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/Blueprint_{0}", buildingData.GradeType));
            _nameText.Text = buildingData.Name;

            // 경영서 이펙트 등급 표시
            int evGradeIconCount = ownEvGrade + 1;
            // Existing children are reactivated, and a clone is instantiated only when the child
            // count falls short, so icons build up across rebinds and are never destroyed.
            for (int i = 0; i < evGradeIconCount; i++)
            {
                if (_evTf.childCount < i + 1)
                    G.ResourceManager.Instantiate(_evIconGo, _evTf, false);
                else
                    _evTf.GetChild(i).gameObject.SetActive(true);
            }

            // Surplus icons are hidden from the end. For example, 5 children and 3 needed hides
            // children at indices 4 and 3.
            int evDummyIconCount = _evTf.childCount - evGradeIconCount;
            if (evDummyIconCount > 0)
            {
                for (int i = 1; i <= evDummyIconCount; i++)
                    _evTf.GetChild(_evTf.childCount - i).gameObject.SetActive(false);
            }

            // 이미지
            _buildingImage.sprite = G.ResourceManager.Load<Sprite>(buildingData.GetImagePath(ownEvGrade));
            // Sprites differ in size per grade, so the image is resized to the new sprite each
            // time.
            _buildingImage.SetNativeSize();
            _buildingImageTf.gameObject.SetActive(true);

            // 수익 및 하단
            _buildingStatTf.gameObject.SetActive(false);
            _pieceTf.gameObject.SetActive(isOwn && !isConstructDialogOpen); // 경영서 조각진행바 (경영서 보유 중 & 건설 다이얼로그 오픈 X)
            _constructTf.gameObject.SetActive(isOwn && isConstructDialogOpen); // 건설 버튼 (경영서 보유 중 & 건설 다이얼로그 오픈 O)
            _lockTf.gameObject.SetActive(!isOwn); // 잠금 (경영서 미보유)
            _messageTf.gameObject.SetActive(!isOwn); // 메시지 (경영서 미보유)

            if (isOwn)
            {
                // 건설 & 레벨
                if (isBuilt)
                {
                    _levelText.Text = string.Format("LV.{0}", level);
                }
                else
                {
                    _levelText.Text = "#sb(BuildingNotBuilt)";
                }

                // 티켓/초/생산시간
                float productTime = G.UserContext.Calculator.GetTownBuildingProductTime(buildingData, ownEvGrade);
                BigInteger proceedsSec = G.UserContext.Calculator.GetTownBuildingProceeds(buildingData, level, ownEvGrade);
                float productTimePlus = G.UserContext.Calculator.GetTownBuildingProductTimePlus(buildingData, ownEvGrade);
                BigInteger proceedsSecPlus = G.UserContext.Calculator.GetTownBuildingProceedsPlus(buildingData, level, ownEvGrade);
                // Zero means no site buff; the two calculator calls below replace these only when
                // the site group matches and the buff type fits.
                float bpBuffProductTime = 0;
                BigInteger bpBuffProceedsSec = BigInteger.Zero;
                // TownBuildingGroupType.Error means no special site group; site buffs apply only
                // when the site's group matches this building's group.
                if (_parent.SpecialSiteGroupType != TownBuildingGroupType.Error && _parent.SpecialSiteGroupType == buildingData.GroupType)
                {
                    if (_parent.SpecialSiteBuffType == BuffType.CircleChangeProductTime) // 생산시간 버프
                    {
                        bpBuffProductTime = G.UserContext.Calculator.GetTownBuildingProductTimeCustom(buildingData, ownEvGrade, _parent.SpecialSiteValue);
                    }
                    if (_parent.SpecialSiteBuffType == BuffType.CircleChangeProceeds) // 수익 버프
                    {
                        bpBuffProceedsSec = G.UserContext.Calculator.GetTownBuildingProceedsCustom(buildingData, level, ownEvGrade, _parent.SpecialSiteValue);
                    }
                }
                BigInteger proceedsSecSum = BigInteger.Zero;
                // When the site shortens production time, the buffed time is used as the divisor
                // and the base proceeds as the dividend.
                if (bpBuffProductTime != 0)
                {
                    // Time is scaled by 100 and rounded, so BigInteger division keeps two decimal
                    // places of the time. For example, proceeds 500 and time 2.5 give 50000 / 250
                    // = 200 per second; any remainder is truncated.
                    proceedsSecSum = proceedsSec * 100 / (BigInteger)(Mathf.RoundToInt(bpBuffProductTime * 100));
                }
                else
                {
                    proceedsSecSum = proceedsSec * 100 / (BigInteger)(Mathf.RoundToInt(productTime * 100));
                }
                // The same per-second text is reused by the construct panel further down.
                string textProceedsSec = string.Format("{0} / {1}", StringHelper.ConvertUnitNumberToString(proceedsSecSum), StringBagHelper.Translate("TimeS"));

                _proceedsSecText.text = textProceedsSec;
                if (proceedsSecPlus > 0 || bpBuffProceedsSec > 0)
                {
                    if (bpBuffProceedsSec > 0)
                    {
                        // The bonus is computed before proceedsSec is overwritten, so it measures
                        // against the unbuffed value. For example, base 100, plus 20 and buffed
                        // 130 give a plus of 50, shown as "130 (+50)".
                        proceedsSecPlus = bpBuffProceedsSec - proceedsSec + proceedsSecPlus;
                        proceedsSec = bpBuffProceedsSec;
                    }

                    _proceedsText.text = string.Format("{0} <size=10><color=magenta>(+{1})</color></size>", StringHelper.ConvertUnitNumberToString(proceedsSec), StringHelper.ConvertUnitNumberToString(proceedsSecPlus));
                }
                else
                {
                    _proceedsText.text = StringHelper.ConvertUnitNumberToString(proceedsSec);
                }

                if (productTimePlus > 0 || bpBuffProductTime != 0)
                {
                    if (bpBuffProductTime != 0)
                    {
                        // Same ordering as for proceeds. For example, time 60, plus 5 and buffed
                        // 50 give a plus of 15, shown as 50 with "(-15)".
                        productTimePlus = productTime - bpBuffProductTime + productTimePlus;
                        productTime = bpBuffProductTime;
                    }

                    _productTimeText.text = string.Format("{0}\n<size=10><color=magenta>(-{1})</color></size>",
                        StringHelper.ConvertTimeSpanToString(TimeSpan.FromSeconds(productTime), true, false, false),
                        StringHelper.ConvertTimeSpanToString(TimeSpan.FromSeconds(productTimePlus), true, false, false));
                }
                else
                {
                    _productTimeText.text = StringHelper.ConvertTimeSpanToString(TimeSpan.FromSeconds(productTime), true, false, false);
                }

                // 조각 보유, 건설 재료 그룹 이미지
                Sprite groupSprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/BuildingGroup_{0}", buildingData.GroupType));
                // In construct mode only the construct panel gets the group icon and rate;
                // otherwise only the piece bar does, matching which panel was activated above.
                if (isConstructDialogOpen)
                {
                    _constructGroupImage.sprite = groupSprite;
                    _constructProceedsSecText.text = textProceedsSec;
                }
                else
                {
                    _pieceGroupImage.sprite = groupSprite;
                    if (ownEvGrade < GameConst.Data.MaxEvGrade)
                    {
                        int needCount = GameConst.Data.GetEvNeedCountByEvGrade(ownBuildingStat.EvGrade, buildingData.GradeType);
                        // The float cast avoids integer division. For example, 3 pieces of 10
                        // needed gives a bar value of 0.3.
                        _pieceProgressBar.value = (float)ownEvPieceCount / needCount;
                        _pieceCount.text = string.Format("{0} / {1}", ownEvPieceCount, needCount);
                    }
                    else
                    {
                        // At the top grade the bar is full and no count is shown.
                        _pieceProgressBar.value = 1;
                        _pieceCount.text = "MAX";
                    }
                }
            }
            else
            {
                // Once the required chapter is reached, the lock image is hidden and the "not
                // found yet" text appears; before that, the message names the unlocking chapter.
                if (G.UserContext.User.Chapter >= buildingData.AvailableChapter)
                {
                    _lockImage.gameObject.SetActive(false);
                    _messageText.Text = "#sb(NotFoundYet)";
                }
                else
                {
                    _lockImage.gameObject.SetActive(true);
                    _messageText.Text = StringBagHelper.Translate("#sb(UnlockChapter_d)", buildingData.AvailableChapter);
                }
            }

            // 건물 선택 시
            _constructedGo.SetActive(false);
            // In construct mode, this marks owned buildings that already stand on the map.
            _selectedGo.SetActive(isOwn && isConstructDialogOpen && isBuilt);

            // 건물 추가
            _constructButton.onClick.RemoveAllListeners(); // 일단 이벤트 삭제
            if (isOwn && isConstructDialogOpen && !isBuilt)
            {
                // The closure captures this Setup call's locals. It reads the tutorial flag and
                // ParamData.SiteIndex from _parent at click time.
                _constructButton.onClick.AddListener(() =>
                {
                    if (isConstructDialogOpen == false)
                    {
                        return;
                    }

                    if (_parent.IsContructDisabledByTutorial == true)
                    {
                        return;
                    }

                    if (isOwn && !isBuilt)
                    {
                        // Runs on this cell's MonoBehaviour, so the coroutine runs only while this
                        // cell stays active and enabled.
                        StartCoroutine(ProcessAddPlayBuilding(_parent.ParamData.SiteIndex, dataTid)); // 1) 건물 추가
                    }
                    else
                    {
                        TweenHelper.PlayMagPunch(_messageTf); // 2) 몸체 흔들림
                    }
                });
            }

            // 건설 경영서 버프 이펙트
            bool isShowBuffFx = false;
            if (isConstructDialogOpen)
            {
                // Unlike the stat buff above, this check has no test against Error, and an adviser
                // buff for the group also turns on the spinning effect.
                if (_parent.SpecialSiteGroupType == buildingData.GroupType || _parent.IsExistAdviserBuffGroupType(buildingData.GroupType))
                {
                    isShowBuffFx = true;
                }
            }

            if (isShowBuffFx)
            {
                _constructBuffFx.gameObject.SetActive(true);
                // Any earlier tween on the transform is killed first, so repeated Setup calls
                // don't stack rotations. The effect then spins a full turn every 4 seconds,
                // linearly and without end.
                _constructBuffFx.transform.DOKill();
                _constructBuffFx.transform.DOLocalRotate(new UnityEngine.Vector3(0, 0, -360), 4, RotateMode.FastBeyond360).SetLoops(-1).SetEase(Ease.Linear);
            }
            else
            {
                _constructBuffFx.gameObject.SetActive(false);
                if (DOTween.IsTweening(_constructBuffFx)) // 매 Refresh 상황에도 이 아이템에 대한 트윈이 끊기는 문제 있음.
                {
                    _constructBuffFx.DOKill();
                }
            }

            // 상세정보 플립
            _flipButton.onClick.RemoveAllListeners(); // 일단 이벤트 삭제
            if (isOwn)
            {
                _flipButton.onClick.AddListener(() =>
                {
                    // 이미지, 상세정보 회전 플립
                    if (_buildingImageTf.gameObject.activeSelf)
                    {
                        TweenHelper.PlayFlipPanel(_buildingImageTf.gameObject, _buildingStatTf.gameObject, false, false);
                    }
                    else
                    {
                        TweenHelper.PlayFlipPanel(_buildingStatTf.gameObject, _buildingImageTf.gameObject, false, false);
                    }
                });
            }

            // 업데이트 카운트 이미지
            Dictionary<int, MainContext.BuildingUIUpdate> buildingUIUpdates = G.MainContext.BuildingUIUpdates;
            // ContainsKey is checked before the indexer, so ids without an entry don't throw.
            if (isOwn && buildingUIUpdates.ContainsKey(_dataId) && buildingUIUpdates[_dataId].IsUpdate)
            {
                _updatedCountImage.gameObject.SetActive(true);
                // IsNew picks the "new" card background; otherwise the "add" background is used.
                _updatedCountImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/{0}", buildingUIUpdates[_dataId].IsNew ? "Bg_Card_New" : "Bg_Card_Add"));
                _updatedCountText.text = string.Format("{0}", buildingUIUpdates[_dataId].UpdateCount);
                if (buildingUIUpdates[_dataId].IsBlink == false)
                {
                    // This cell only ever sets the flag to true and never clears it.
                    buildingUIUpdates[_dataId].IsBlink = true;
                }
            }
            else
            {
                _updatedCountImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Confirms warnings about site buffs, sends the add request, reports failures, and hides
        /// the parent dialog. Cancelling a question or a missing site ends the coroutine before the
        /// request, and the dialog stays open.
        /// </summary>
        IEnumerator ProcessAddPlayBuilding(int siteIndex, int dataId)
        {
            TownBuildingData buildingData = TownBuildingData.Table.TryGet(dataId);

            // 현재 건물 유효성 체크
            {
                UcPlaySite playSite;
                // If the target site is not in PlaySites, the coroutine ends without any message.
                if (G.UserContext.PlaySites.TryGetValue(siteIndex, out playSite))
                {
                    if (playSite.BuffId > 0)   // 버프가 적용 된 건물 확인
                    {
                        BuffData buffData = BuffData.Table.TryGet(playSite.BuffId);

                        // 건설되고 있는 건물과 다를경우 Msg Box
                        if (buffData.GetTownBuildingGroupTypeByCondition() != buildingData.GroupType)
                        {
                            var msgBox = IfMsgBox.ShowQuestionBox(StringBagHelper.Translate("#sb(AddBuidingWarning0)"), "#sb(Alert)");
                            yield return msgBox.WaitForHide();
                            if ((IfMsgBox.QuestionResult)msgBox.ReturnValue == IfMsgBox.QuestionResult.No)
                            {
                                yield break;
                            }
                        }
                    }
                }
                else
                {
                    yield break;
                }
            }

            // 큰건물 span 영역에 버프 있는 건물 확인
            foreach (var ps in G.UserContext.PlaySites)
            {
                int otherSiteIndex = ps.Key;
                UcPlaySite otherPlaySite = ps.Value;

                // The target site and sites that already hold a building are skipped.
                if (otherSiteIndex == siteIndex || G.UserContext.PlayBuildings.ContainsKey(otherSiteIndex))
                    continue;

                if (otherPlaySite.BuffId <= 0)
                    continue;

                BuffData otherBuffData = BuffData.Table.TryGet(otherPlaySite.BuffId);
                if (otherBuffData.GetTownBuildingGroupTypeByCondition() == buildingData.GroupType)
                {
                    var msgBox = IfMsgBox.ShowQuestionBox(StringBagHelper.Translate("#sb(AddBuidingWarning1)"), "#sb(Alert)");
                    yield return msgBox.WaitForHide();
                    if ((IfMsgBox.QuestionResult)msgBox.ReturnValue == IfMsgBox.QuestionResult.No)
                    {
                        yield break;
                    }

                    // The loop stops after the first matching warning, so the user is asked at
                    // most once.
                    break;
                }
            }
            
            // The wait dialog covers the request and is hidden once the wait handle completes,
            // whether the request succeeded or failed.
            UiManager.ShowWaitDialog(false);
            var t = G.User.AddPlayBuilding(siteIndex, dataId);
            yield return t.WaitHandle; // no one catches exception
            UiManager.HideWaitDialog(false);

            if (t.Exception != null)
            {
                // Only a ResultException produces a message box, built from its result code and
                // the building name. Any other exception shows nothing, and the dialog still
                // hides.
                ResultException re = t.Exception as ResultException;
                if (re != null)
                {
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode, buildingData.Name).WaitForHide();
                }
            }

            // Reached after a success or a reported failure; the parent dialog closes in both
            // cases.
            _parent.Hide();
        }
    }
}
