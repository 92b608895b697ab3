/*
 * Controls one building plot in the town. Awake caches the child objects. Setup loads the site
 * data, fills in the buff details and unlock cost, and starts a coroutine that refreshes the site
 * icon and sign board when gold changes while the site is locked. Clicking in top view either
 * opens the blueprint dialog for an unlocked empty site or runs ProcessUnlockSite, which checks
 * gold, asks the server to unlock and plays effects on success. ConstructBuilding and
 * DemolishBuilding swap between the bare site and a TownBuilding made by TownFactory. ChangeMode
 * and SetVisibleRenderObject pass mode and visibility on to that building.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Linq;
using System.Numerics;
using Akka.Interfaced;
using DG.Tweening;
using Domain;

namespace Mivorio
{
    public class TownSite : TownObject
    {
        /// <summary>
        /// The sign board icons. SetSignBoard maps each one to a sprite path; BuildingGroup uses
        /// the path taken from the site's buff.
        /// </summary>
        private enum SignBoardIconType
        {
            Lock,
            Buildable,
            Money,
            BuildingGroup
        }
        
        /// <summary>
        /// Non-null while a building stands here. In that state clicks do nothing, the board shows
        /// Money, and mode and visibility changes are passed on to it.
        /// </summary>
        private TownBuilding _townBuilding;
        private Domain.TownSiteData _townSiteData;
        private GameObject _siteGo;
        private SpriteRenderer _siteIconSprite;
        
        private GameObject _signBoardGo;
        private Transform _signBoardIconBalloonTf;
        private SpriteRenderer _signBoardBackSprite;
        private SpriteRenderer _signBoardIconSprite;
        private Canvas _signBoardCanvas;
        private Image _signBoardInfoIcon;
        private Text _signBoardInfoText;
        
        private Canvas _canvas;
        private GameObject _unlockCostGo;
        private Text _costText;

        /// <summary>
        /// Set in Setup only when the site has a buff. It supplies the sprite for the BuildingGroup
        /// icon.
        /// </summary>
        private string _buildingGroupIconPath;
        /// <summary>
        /// The ring effect spawned after a successful unlock. It is destroyed when a building is
        /// built on the site.
        /// </summary>
        private GameObject _ringFx;
        /// <summary>
        /// The special effect spawned when the building's group matches the buff's group. It is
        /// destroyed on demolish.
        /// </summary>
        private GameObject _specialSiteFx;

        public int SiteIndex { get; set; }
        public int EntrancePathKey { get; set; }

        public TownBuilding TownBuilding
        {
            get { return _townBuilding; }
        }
        
        protected override void Awake()
        {
            base.Awake();
            
            _siteGo = transform.Find("Site").gameObject;
            _siteIconSprite = _siteGo.transform.Find("Icon").GetComponent<SpriteRenderer>();
            
            _signBoardGo = transform.Find("SignBoard").gameObject;
            _signBoardIconBalloonTf = _signBoardGo.transform.Find("IconBalloon");
            _signBoardBackSprite = _signBoardIconBalloonTf.Find("Back").GetComponent<SpriteRenderer>();
            _signBoardIconSprite = _signBoardIconBalloonTf.Find("Icon").GetComponent<SpriteRenderer>();
            _signBoardCanvas = _signBoardGo.transform.transform.Find("Canvas").GetComponent<Canvas>();
            _signBoardInfoIcon = _signBoardCanvas.transform.Find("Info/Icon").GetComponent<Image>();
            _signBoardInfoText = _signBoardCanvas.transform.Find("Info/Text").GetComponent<Text>();

            _canvas = transform.Find("Canvas").GetComponent<Canvas>();
            _canvas.transform.Find("Button").GetComponent<Button>().onClick.AddListener(OnButtonClick);
            _unlockCostGo = _canvas.transform.Find("UnlockCost").gameObject;
            _costText = _unlockCostGo.transform.Find("Text").GetComponent<Text>();
        }

        void OnButtonClick()
        {
            // 탑뷰에서만 클릭할 수 있다.
            if (G.MainContext.GameUIMode != Domain.GameUIMode.TopView)
            {
                return;
            }

            // 이미 건설되어 있으면 동작하지 않는다.
            if (_townBuilding != null)
            {
                return;
            }
            
            // 설계도 대화상자를 띄운다.
            if (G.UserContext.IsUnlockedSite(SiteIndex))
            {
                var param = new IfBlueprintDialog.Param { SiteIndex = SiteIndex };
                G.UiManager.ShowModalPrefab("Prefab/Ui/BlueprintDialog", UiManager.ModalOption.BlackCurtain, param);
            }
            else
            {
                // Tutorial guard: in chapter 1, up to the Album tutorial step, site 3 shows an
                // alert instead of unlocking.
                if ((int)G.UserContext.User.TutorialStep <= (int)TutorialStep.Album &&
                    G.UserContext.User.Chapter == 1 &&
                    SiteIndex == 3)
                {
                    IfMsgBox.ShowMsgBox("#sb(TutorialSpecialSiteOpenAlert)", "#sb(Alert)", UiManager.ModalOption.None, null);
                    return;
                }
                
                StartCoroutine(ProcessUnlockSite(SiteIndex, DataId));
            }
        }

        IEnumerator ProcessUnlockSite(int siteIndex, int dataId)
        {
            // Feedback for "not enough gold". It flashes the lock icon with a zoom and rolls up
            // the cost text in gray. It returns early while the icon is still tweening, so
            // repeated taps do not stack. When the zoom ends, UpdateSiteIconAndBoard puts back the
            // normal board.
            System.Action showUnlockCost = () =>
            {
                if (DOTween.IsTweening(_signBoardIconSprite.transform))
                {
                    return;
                }
                
                SetSignBoard(SignBoardIconType.Lock);
                _signBoardIconSprite.DOKill();
                _signBoardIconSprite.transform.PlayZoomIn().OnComplete(() =>
                {
                    UpdateSiteIconAndBoard();  
                });
                
                var rup = Pooled.SpawnUi("RollUpMessage", _canvas.transform).gameObject;
                var ifRup = rup.GetComponent<IfRollUpMessage>();
                ifRup.Show(null, _costText.text, new Color(0.78f, 0.78f, 0.78f), new Color(0.48f, 0.48f, 0.48f), new Color(0.48f, 0.48f, 0.48f));
            };
            
            // 현재 돈으로 살수 없으면 리턴해준다.
            var unlockCost = GameConst.Data.GetTownSiteUnlockCost(G.UserContext.User.Chapter, SiteIndex);
            // A gold check on the client before any request. The server can still refuse with
            // E_COST, which gets the same feedback below.
            if (G.UserContext.User.Gold < unlockCost)
            {
                showUnlockCost.Invoke();
                yield break;
            }
            
            // 건설을 요청한다.
            UiManager.ShowWaitDialog(false);
            // The wait dialog covers the request while the coroutine yields on the task's
            // WaitHandle until it finishes.
            var task = G.User.UnlockSite(siteIndex, dataId);
            yield return task.WaitHandle;
            UiManager.HideWaitDialog(false);

            // E_COST shows the cost feedback and other result codes show a message box. An
            // exception that is not a ResultException ends the coroutine without any message.
            if (task.Exception != null)
            {
                var re = task.Exception as Domain.ResultException;
                if (re != null)
                {
                    if (re.ResultCode == ResultCode.E_COST)
                    {
                        showUnlockCost.Invoke();
                    }
                    else
                    {
                        yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                    }
                }
                yield break;
            }
            
            // On success only the effects and sound play here.
            Pooled.SpawnFx("Twinkle", transform);
            _ringFx = G.ResourceManager.Instantiate("Prefab/Fx/Ring", transform, true, Vector3.zero);
            G.SoundManager.PlaySfx("Sound/Sfx/Unlock");
        }

        public override void Setup()
        {
            base.Setup();

            _townSiteData = Domain.TownSiteData.Table.TryGet(DataId);

            // A BuffId above 0 marks a special site. Its buff supplies the info icon, the bonus
            // text and the building group icon.
            var playSite = G.UserContext.GetPlaySite(SiteIndex);
            if (playSite.BuffId > 0)
            {
                var buffData = Domain.BuffData.Table.TryGet(playSite.BuffId);
                _signBoardInfoIcon.sprite = G.ResourceManager.Load<Sprite>(buffData.GetIconPathByBuffType());
                _signBoardInfoText.text = buffData.GetProceedsBonusBySpecialSiteText();
                _buildingGroupIconPath = buffData.GetBuildingGroupImagePath(0);
            }

            if (!G.UserContext.IsUnlockedSite(SiteIndex))
            {
                var unlockCost = GameConst.Data.GetTownSiteUnlockCost(G.UserContext.User.Chapter, SiteIndex);
                // This text feeds the cost label shown in Edit mode and the roll-up message in
                // ProcessUnlockSite.
                _costText.text = unlockCost.ConvertUnitNumberToString();
            }

            StartCoroutine(UpdateUnlockIconAndBoard());
        }

        void OnDestroy()
        {
            _signBoardIconBalloonTf.DOKill(true);
            _signBoardIconSprite.DOKill();
        }

        IEnumerator UpdateUnlockIconAndBoard()
        {
            // 아이콘 갱신
            UpdateSiteIconAndBoard();

            // Polls once a second. It refreshes only while the site is locked and gold has changed
            // since the last check, so the icon switches between Lock and Buildable as gold
            // crosses the cost.
            var prevGold = G.UserContext.User.Gold;
            while (true)
            {
                // 미해금 + 돈 변경 => 돈에 따른 해금 가능 여부 갱신.
                var playSite = G.UserContext.GetPlaySite(SiteIndex);
                if (!playSite.IsUnlocked &&
                    prevGold != G.UserContext.User.Gold)
                {
                    UpdateSiteIconAndBoard();
                    prevGold = G.UserContext.User.Gold;
                }

                yield return new WaitForSeconds(1f);
            }
        }

        void SetSignBoard(SignBoardIconType iconType)
        {
            string iconPath = string.Empty;
            if (iconType == SignBoardIconType.Lock)
            {
                iconPath = "Texture/Ui/IC_Balloon_lock";
            }
            else if (iconType == SignBoardIconType.Buildable)
            {
                iconPath = "Texture/Ui/IC_Build";
            }
            else if (iconType == SignBoardIconType.Money)
            {
                iconPath = "Texture/Ui/IconMoney";
            }
            else if (iconType == SignBoardIconType.BuildingGroup)
            {
                iconPath = _buildingGroupIconPath;
            }
            _signBoardIconSprite.sprite = G.ResourceManager.Load<Sprite>(iconPath);
            // The info canvas with the buff icon and text is shown only for the BuildingGroup icon
            // and hidden for every other icon.
            _signBoardCanvas.gameObject.SetActive(iconType == SignBoardIconType.BuildingGroup);
        }

        public void UpdateSiteIconAndBoard()
        {
            var playSite = G.UserContext.GetPlaySite(SiteIndex);
            _siteIconSprite.sprite = G.ResourceManager.Load<Sprite>(playSite.IsUnlocked ? _townSiteData.ActiveIconPath : _townSiteData.InactiveIconPath);
            // The board is shown while the site is locked or when it is a special site.
            var isVisibleSignBoard = !playSite.IsUnlocked || playSite.BuffId > 0;
            _signBoardBackSprite.gameObject.SetActive(isVisibleSignBoard);
            _signBoardIconSprite.gameObject.SetActive(_signBoardBackSprite.gameObject.activeSelf);

            var isBuildable = G.UserContext.User.Gold >= GameConst.Data.GetTownSiteUnlockCost(G.UserContext.User.Chapter, SiteIndex);
            // Old loops are killed first so repeated calls do not stack. DOKill(true) on the
            // balloon completes its tween, and the pulse's OnKill then resets the scale to one.
            _signBoardIconSprite.DOKill();
            _signBoardIconBalloonTf.DOKill(true);
            if (!playSite.IsUnlocked)
            {
                // A locked special site gets an endless loop that switches every 2 s between
                // Buildable or Lock (by gold) and the building group icon.
                if (playSite.BuffId > 0)
                {
                    DOTween.Sequence().SetTarget(_signBoardIconSprite)
                        .AppendCallback(() =>
                        {
                            SetSignBoard(isBuildable ? SignBoardIconType.Buildable : SignBoardIconType.Lock);
                        })
                        .AppendInterval(2f)
                        .AppendCallback(() =>
                        {
                            SetSignBoard(SignBoardIconType.BuildingGroup);    
                        })
                        .AppendInterval(2f)
                        .SetLoops(-1);
                }

                if (isBuildable)
                {
                    SetSignBoard(SignBoardIconType.Buildable);
                    // Pulses the balloon while unlock is affordable: scale up to 1.3 over 0.4 s,
                    // back to 1 over 0.4 s, a 2 s pause, repeated as a yoyo.
                    DOTween.Sequence().SetTarget(_signBoardIconBalloonTf)
                        .Append(_signBoardIconBalloonTf.DOScale(1.3f, 0.4f))
                        .Append(_signBoardIconBalloonTf.DOScale(1f, 0.4f))
                        .AppendInterval(2f)
                        .SetLoops(-1, LoopType.Yoyo)
                        .OnKill(() =>
                        {
                            _signBoardIconBalloonTf.localScale = Vector3.one;
                        });
                }
                else
                {
                    SetSignBoard(SignBoardIconType.Lock);
                }
            }
            else
            {
                if (_townBuilding == null)
                {
                    // On an unlocked empty site the building group icon comes first when there is
                    // a buff; otherwise the icon shows Buildable or Lock by gold.
                    SetSignBoard(playSite.BuffId > 0 ? SignBoardIconType.BuildingGroup : isBuildable ? SignBoardIconType.Buildable : SignBoardIconType.Lock);
                }
                else
                {
                    SetSignBoard(SignBoardIconType.Money);
                }
            }
        }

        public bool ConstructBuilding(int buildingDataId, bool isNewBuilding)
        {
            // Returns false with nothing changed when the building id has no table row.
            var buildingData = Domain.TownBuildingData.Table.TryGet(buildingDataId);
            if (buildingData == null)
            {
                return false;
            }
            
            // The sign board icon object and this site's canvas are handed to the new building.
            var building = TownFactory.CreateBuilding(transform, buildingDataId, this, SiteIndex, _signBoardIconSprite.gameObject, _canvas, isNewBuilding: isNewBuilding);
            _townBuilding = building.GetComponent<TownBuilding>();
            _siteGo.SetActive(false);
            _signBoardIconBalloonTf.DOKill(true);
            _signBoardBackSprite.gameObject.SetActive(false);
            SetSignBoard(SignBoardIconType.Money);
            // The icon is set to Money and then hidden, so the board stays out of sight while the
            // building stands.
            _signBoardIconSprite.gameObject.SetActive(false);
            
            if (_ringFx != null)
            {
                Destroy(_ringFx);
                _ringFx = null;
            }
         
            var playSite = G.UserContext.GetPlaySite(SiteIndex);
            if (playSite.BuffId > 0)
            {
                var buffData = Domain.BuffData.Table.TryGet(playSite.BuffId);
                // The special effect appears only when the buff's building group equals the new
                // building's group.
                if (buffData.GetTownBuildingGroupTypeByCondition() == buildingData.GroupType)
                {
                    _specialSiteFx = G.ResourceManager.Instantiate("Prefab/Fx/SpecialSite", transform);
                }
            }
            
            return true;
        }
        
        public bool DemolishBuilding()
        {
            if (_townBuilding == null)
            {
                return false;
            }
            
            // 건물 삭제.
            _townBuilding.Demolish();
            // Clearing the reference before the refresh lets UpdateSiteIconAndBoard treat the site
            // as empty again.
            _townBuilding = null;
            _siteGo.SetActive(true);
            UpdateSiteIconAndBoard();

            if (_specialSiteFx != null)
            {
                Destroy(_specialSiteFx);
            }
            return true;
        }

        public void ChangeMode(Domain.GameUIMode mode)
        {
            // The unlock cost label shows only in Edit mode for a locked site. It is updated even
            // when no building exists.
            _unlockCostGo.SetActive(mode == Domain.GameUIMode.Edit && !G.UserContext.IsUnlockedSite(SiteIndex));
            
            if (_townBuilding == null)
            {
                return;
            }

            _townBuilding.ChangeUIMode(mode);
        }

        public void SetVisibleRenderObject(bool isVisible)
        {
            if (isVisible)
            {
                // The bare site sprite is shown only when no building covers the plot.
                _siteGo.SetActive(_townBuilding == null);
            }
            else
            {
                _siteGo.SetActive(false);
            }
            
            _signBoardGo.SetActive(isVisible);
            _canvas.gameObject.SetActive(isVisible);
            if (_townBuilding != null)
            {
                _townBuilding.SetVisibleRenderObject(isVisible);
            }
        }
    }
}
