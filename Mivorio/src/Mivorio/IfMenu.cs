/*
 * Drives the main screen's bottom menu. Awake finds each button and badge by child path, wires the
 * click listeners and starts the menu hidden. OnEnable and OnDisable add and remove the game-event
 * handlers that keep the badges current. Each Update method reads counts from G.UserContext or
 * G.MainContext and shows its badge only for a positive count. The UI mode event switches between
 * the main button set and the upgrade set, and ToggleUpdateCheck keeps the level label matched to
 * G.MainContext.BuildingUpgradeUnit. Social buttons either open platform achievement or
 * leaderboard screens or start a binding coroutine that allows one run at a time.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;
using Domain;


namespace Mivorio
{
    public class IfMenu : MonoBehaviour
    {
        private Button _adviserButton;
        private GameObject _adviserPointCountGo;
        private Text _adviserPointCountText;

        private Button _blueprintButton;
        private GameObject _blueprintTicketCountGo;
        private Text _blueprintTicketCountText;

        private Button _upgradeButton;
        private Image _upgradeButtonImage;
        private Sprite _upgradeButtonMainSprite;
        private Sprite _upgradeButtonUpgradeSprite;

        private Button _shopButton;
        private GameObject _shopTicketCountGo;
        private Text _shopTicketCountText;

        private Button _upgradeToggleButton;
        private Text _upgradeLevelText;
        private Button _configButton;

        private Button _giftButton;
        private GameObject _giftCountGo;
        private Text _giftCountText;

        private RectTransform _subMenuRt;
        private Transform _subMenuOpenButtonImageTf;
        private Button _townManagementButton;
        private Button _albumButton;
        private GameObject _gpgsMenuGo;
        /// <summary>
        /// Set while a binding coroutine runs. ProcessSocialBinding checks it so repeated taps
        /// start no second binding until the first finishes.
        /// </summary>
        private bool _isSocialBindingProcessing;

        #region MonoBehaviour

        /// <summary>
        /// Children are looked up by fixed names and paths under this object, so renaming any of
        /// them in the prefab makes the lookup here find nothing. Both upgrade sprites are loaded
        /// once, so mode changes only swap references.
        /// </summary>
        private void Awake()
        {
            _adviserButton = transform.Find("AdviserButton").GetComponent<Button>();
            _adviserButton.onClick.AddListener(OnAdviserButtonClick);
            _adviserPointCountGo = _adviserButton.transform.Find("PointCount").gameObject;
            _adviserPointCountText = _adviserPointCountGo.transform.Find("Text").GetComponent<Text>();

            _blueprintButton = transform.Find("BlueprintButton").GetComponent<Button>();
            _blueprintButton.onClick.AddListener(OnBlueprintButtonClick);
            _blueprintTicketCountGo = _blueprintButton.transform.Find("TicketCount").gameObject;
            _blueprintTicketCountText = _blueprintTicketCountGo.transform.Find("Text").GetComponent<Text>();

            _upgradeButtonImage = transform.Find("UpgradeButton").GetComponent<Image>();
            _upgradeButton = transform.Find("UpgradeButton").GetComponent<Button>();
            _upgradeButton.onClick.AddListener(OnUpgradeButtonClick);
            _upgradeButtonMainSprite = G.ResourceManager.Load<Sprite>("Texture/Ui/Btn_Main_Bottom");
            _upgradeButtonUpgradeSprite = G.ResourceManager.Load<Sprite>("Texture/Ui/Btn_Main_Upgrade");

            _shopButton = transform.Find("ShopButton").GetComponent<Button>();
            _shopButton.onClick.AddListener(OnShopButtonClick);
            _shopTicketCountGo = _shopButton.transform.Find("TicketCount").gameObject;
            _shopTicketCountText = _shopTicketCountGo.transform.Find("Text").GetComponent<Text>();

            _upgradeToggleButton = transform.Find("UpgradeToggleButton").GetComponent<Button>();
            _upgradeToggleButton.onClick.AddListener(OnUpgradeToggleButtonClick);
            _upgradeLevelText = _upgradeToggleButton.transform.Find("Text").GetComponent<Text>();

            _configButton = transform.Find("ConfigButton").GetComponent<Button>();
            _configButton.onClick.AddListener(OnConfigButtonClick);

            _giftButton = transform.Find("GiftButton").GetComponent<Button>();
            _giftButton.onClick.AddListener(OnGiftButtonClick);
            _giftCountGo = _giftButton.transform.Find("GiftCount").gameObject;
            _giftCountText = _giftCountGo.transform.Find("Text").GetComponent<Text>();

            _subMenuRt = transform.Find("SubMenu").GetComponent<RectTransform>();
            Button subMenuOpenButton = _subMenuRt.Find("OpenButton").GetComponent<Button>();
            subMenuOpenButton.onClick.AddListener(OnSubMenuOpenButtonClick);
            _subMenuOpenButtonImageTf = subMenuOpenButton.transform.Find("ArrowImage");
            _townManagementButton = _subMenuRt.Find("Menu/TownManagementButton").GetComponent<Button>();
            _townManagementButton.onClick.AddListener(OnTownManagementButtonClick);
            _albumButton = _subMenuRt.Find("Menu/AlbumButton").GetComponent<Button>();
            _albumButton.onClick.AddListener(OnAlbumButtonClick);

            // Both social buttons are wired, but only the one matching the platform flag is
            // active. On Android only the Google Play path can be reached, and on iOS only the
            // Game Center path.
            Button socialButtonAOS = _subMenuRt.FindChildDeep("SocialButtonAOS").GetComponent<Button>();
            Button socialButtonIOS = _subMenuRt.FindChildDeep("SocialButtonIOS").GetComponent<Button>();
            socialButtonAOS.gameObject.SetActive(G.IsAndroid);
            socialButtonAOS.onClick.AddListener(OnSocialButtonAOS);
            socialButtonIOS.gameObject.SetActive(G.IsIOS);
            socialButtonIOS.onClick.AddListener(OnSocialButtonIOS);

            // The GPGS menu holds the achievement and leaderboard buttons. OnSocialButtonAOS opens
            // it, and closing the submenu hides it.
            _gpgsMenuGo = _subMenuRt.FindChildDeep("GPGSMenu").gameObject;
            Button achievementButton = _gpgsMenuGo.transform.FindChild("AchievementButton").GetComponent<Button>();
            achievementButton.onClick.AddListener(OnAchievemenButtonClick);
            Button leaderboardButton = _gpgsMenuGo.transform.FindChild("LeaderBoardButton").GetComponent<Button>();
            leaderboardButton.onClick.AddListener(OnLeaderboardButtonClick);

            // The whole menu and the level toggle start hidden. OnGeGameUIModeChanged shows the
            // menu again once it gets a mode other than cut scene, guest sequence or tutorial.
            TweenHelper.PlayHide(transform, true);
            TweenHelper.PlayHide(_upgradeToggleButton.transform, true);
        }

        /// <summary>
        /// Handlers are registered here and removed in OnDisable as a matching pair, so a disabled
        /// menu receives no events and each enable adds exactly one copy of each handler.
        /// </summary>
        private void OnEnable()
        {
            G.GameEventSystem.RegisterHandler(typeof(GeGameUIModeChanged), OnGeGameUIModeChanged);
            G.GameEventSystem.RegisterHandler(typeof(GePointChanged), OnGePointChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeBasicTicketChanged), OnGeBasicTicketChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeSpecialTicketChanged), OnGeSpecialTicketChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeGiftChanged), OnGeGiftChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeFunEventChanged), OnGeFunEventChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeSeenFePromotionsChanged), OnGeSeenFePromotionsChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeUserValueChanged), OnGeUserValueChanged);
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeGameUIModeChanged), OnGeGameUIModeChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GePointChanged), OnGePointChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeBasicTicketChanged), OnGeBasicTicketChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeSpecialTicketChanged), OnGeSpecialTicketChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeGiftChanged), OnGeGiftChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeFunEventChanged), OnGeFunEventChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeSeenFePromotionsChanged), OnGeSeenFePromotionsChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeUserValueChanged), OnGeUserValueChanged);
        }

        /// <summary>
        /// Start runs after the first OnEnable. It fills every badge once from current data,
        /// because the handlers fire only on later changes.
        /// </summary>
        private void Start()
        {
            UpdatePointCount();
            UpdateBlueprintTicketCount();
            UpdateShopTicketCount();
            UpdateGiftCount();
        }

        #endregion

        #region Game Event Handlers

        /// <summary>
        /// Cut scene, guest sequence and tutorial hide the whole menu. Any other mode shows the
        /// menu, but only if it is currently hidden, so a visible menu does not replay its show
        /// tween. Main then shows the main buttons and submenu and hides the level toggle. Every
        /// other mode is treated as upgrade mode: it uses the upgrade sprite, hides the main
        /// buttons and shows the toggle.
        /// </summary>
        private void OnGeGameUIModeChanged(IGameEvent arg)
        {
            GeGameUIModeChanged e = arg as GeGameUIModeChanged;

            if (e.Mode == GameUIMode.CutScene || e.Mode == GameUIMode.GuestSequence || e.Mode == GameUIMode.Tutorial)
            {
                TweenHelper.PlayHide(transform, false);
            }
            else
            {
                if (TweenHelper.IsHide(transform))
                {
                    TweenHelper.PlayShow(transform, false);
                }

                if (e.Mode == GameUIMode.Main)
                {
                    _upgradeButtonImage.sprite = _upgradeButtonMainSprite;
                    TweenHelper.PlayPunch(_upgradeButton.transform, -0.1f, 0.3f, 2, 1.0f);

                    TweenHelper.PlayShow(_adviserButton.transform, false);
                    TweenHelper.PlayShow(_blueprintButton.transform, false);
                    TweenHelper.PlayShow(_shopButton.transform, false);
                    TweenHelper.PlayShow(_subMenuRt, false);
                    TweenHelper.PlayHide(_upgradeToggleButton.transform, false);
                }
                else
                {
                    _upgradeButtonImage.sprite = _upgradeButtonUpgradeSprite;
                    TweenHelper.PlayPunch(_upgradeButton.transform, -0.1f, 0.3f, 2, 1.0f);

                    TweenHelper.PlayHide(_adviserButton.transform, false);
                    TweenHelper.PlayHide(_blueprintButton.transform, false);
                    TweenHelper.PlayHide(_shopButton.transform, false);
                    TweenHelper.PlayHide(_subMenuRt, false);
                    TweenHelper.PlayShow(_upgradeToggleButton.transform, false);

                    // Re-applies the current unit so the toggle label matches
                    // G.MainContext.BuildingUpgradeUnit each time upgrade mode is entered.
                    ToggleUpdateCheck(G.MainContext.BuildingUpgradeUnit);
                }
            }
        }

        private void OnGePointChanged(IGameEvent arg)
        {
            UpdatePointCount();
        }

        /// <summary>
        /// The badge is active only for a positive point count. Reading activeSelf right after
        /// SetActive returns that new value, so the text is written only while the badge is
        /// visible, and a hidden badge keeps its last number.
        /// </summary>
        private void UpdatePointCount()
        {
            _adviserPointCountGo.SetActive(G.UserContext.User.Point > 0);
            if (_adviserPointCountGo.activeSelf)
            {
                _adviserPointCountText.text = G.UserContext.User.Point.ToString();
            }
        }

        private void OnGeBasicTicketChanged(IGameEvent arg)
        {
            UpdateBlueprintTicketCount();
        }

        private void OnGeSpecialTicketChanged(IGameEvent arg)
        {
            UpdateBlueprintTicketCount();
        }

        /// <summary>
        /// Sums both ticket kinds as a long: basic 3 plus special 2 shows "5", and both zero hides
        /// the badge. Both ticket-change events lead here.
        /// </summary>
        private void UpdateBlueprintTicketCount()
        {
            long ticketCount = G.UserContext.User.BasicTicket + G.UserContext.User.SpecialTicket;
            _blueprintTicketCountGo.SetActive(ticketCount > 0);
            if (_blueprintTicketCountGo.activeSelf)
            {
                _blueprintTicketCountText.text = ticketCount.ToString();
            }
        }

        /// <summary>
        /// The test is &lt;= 0, so a zero or negative remaining count hides the shop badge, while a
        /// count of 4 shows "4". This badge is refreshed on GeUserValueChanged.
        /// </summary>
        private void UpdateShopTicketCount()
        {
            int remainCount = ShopProductDataUtil.GetShopPeriodicProductRemainCount();
            if (remainCount <= 0)
            {
                _shopTicketCountGo.SetActive(false);
            }
            else
            {
                _shopTicketCountGo.SetActive(true);
                _shopTicketCountText.text = remainCount.ToString();
            }
        }

        private void OnGeGiftChanged(IGameEvent arg)
        {
            UpdateGiftCount();
        }

        private void OnGeFunEventChanged(IGameEvent arg)
        {
            UpdateGiftCount();
        }

        private void OnGeSeenFePromotionsChanged(IGameEvent arg)
        {
            UpdateGiftCount();
        }

        private void OnGeUserValueChanged(IGameEvent arg)
        {
            UpdateShopTicketCount();
        }

        /// <summary>
        /// Counts unseen promotions plus pending gifts. Except acts as a set difference and drops
        /// duplicates: promotion ids 1, 2, 2, 3 with seen list 2 leave 1 and 3, which is 2 unseen,
        /// and with 1 gift the badge shows "3". Gift, fun-event and seen-promotion events all lead
        /// here.
        /// </summary>
        private void UpdateGiftCount()
        {
            // count FePromotions
            var allPromotionIds = G.MainContext.GetFunEventEntry(typeof(FePromotion)).Select(e => e.Id);
            var unseenPromotionIds = allPromotionIds.Except(G.MainContext.SeenPromotionIdList);
            int promotionCount = unseenPromotionIds.Count();

            // count Gifts
            int giftCount = G.MainContext.UserContext.Gifts.Count;

            // apply
            int totalCount = promotionCount + giftCount;
            _giftCountGo.SetActive(totalCount > 0);
            if (_giftCountGo.activeSelf)
            {
                _giftCountText.text = totalCount.ToString();
            }
        }

        #endregion

        #region Action

        private void OnAdviserButtonClick()
        {
            G.UiManager.ShowModalPrefab("Prefab/Ui/AdviserDialog");
        }

        private void OnBlueprintButtonClick()
        {
            G.UiManager.ShowModalPrefab("Prefab/Ui/BlueprintDialog");
        }

        /// <summary>
        /// Main switches to Upgrade. Any mode other than Main, not only Upgrade, switches back to
        /// Main.
        /// </summary>
        private void OnUpgradeButtonClick()
        {
            G.MainContext.GameUIMode = G.MainContext.GameUIMode == GameUIMode.Main ? GameUIMode.Upgrade : GameUIMode.Main;
        }

        private void OnShopButtonClick()
        {
            G.UiManager.ShowModalPrefab("Prefab/Ui/ShopDialog");
        }

        private void OnUpgradeToggleButtonClick()
        {
            // Alternates between the two units: Level01 becomes Level25, and any other value
            // becomes Level01.
            ToggleUpdateCheck(G.MainContext.BuildingUpgradeUnit == BuildingUpgradeUnitType.Level01 ? BuildingUpgradeUnitType.Level25 : BuildingUpgradeUnitType.Level01);
        }

        private void OnConfigButtonClick()
        {
            G.UiManager.ShowModalPrefab("Prefab/Ui/ConfigDialog");
        }

        private void OnGiftButtonClick()
        {
            G.UiManager.ShowModalPrefab("Prefab/Ui/PostDialog");
        }

        /// <summary>
        /// The submenu counts as closed while its anchored x is negative. Closed (for example at
        /// -78), it slides to 0 and the arrow's x scale goes to 1. Open, it slides to -78, the
        /// arrow is mirrored with scale -1 and the GPGS menu is hidden. The check reads the current
        /// position, so a tap during a slide is judged by where the panel is at that moment.
        /// </summary>
        private void OnSubMenuOpenButtonClick()
        {
            if (_subMenuRt.anchoredPosition.x < 0.0f)
            {
                _subMenuRt.DOAnchorPosX(0.0f, 0.5f);
                _subMenuOpenButtonImageTf.DOScaleX(1.0f, 0.5f);
            }
            else
            {
                _subMenuRt.DOAnchorPosX(-78.0f, 0.5f);
                _subMenuOpenButtonImageTf.DOScaleX(-1.0f, 0.5f);

                if (_gpgsMenuGo.activeSelf)
                {
                    _gpgsMenuGo.SetActive(false);
                }
            }
        }

        private void OnTownManagementButtonClick()
        {
            G.UiManager.ShowModalPrefab("Prefab/Ui/TownManagementDialog");
        }

        private void OnAlbumButtonClick()
        {
            G.UiManager.ShowModalPrefab("Prefab/Ui/AlbumDialog");
        }

        /// <summary>
        /// Once logged in, a tap toggles the GPGS menu. An open menu closes, and a closed one opens
        /// only when the login matches the user's social account; otherwise it stays closed.
        /// Without a login the tap starts Google Play binding instead.
        /// </summary>
        private void OnSocialButtonAOS()
        {
            if (G.PelvarelSocial.IsLoggedInGgOrGc)
            {
                _gpgsMenuGo.SetActive(!_gpgsMenuGo.activeSelf && G.MainContext.IsLoggedInAndMatchWithUserSocial);
            }
            else
            {
                StartCoroutine(ProcessSocialBinding(SocialBindType.GooglePlay));
            }
        }

        /// <summary>
        /// iOS has no GPGS menu. A logged-in, matching account goes straight to the achievement
        /// screen, and no login starts Game Center binding.
        /// </summary>
        private void OnSocialButtonIOS()
        {
            if (G.PelvarelSocial.IsLoggedInGgOrGc)
            {
                if (G.MainContext.IsLoggedInAndMatchWithUserSocial)
                {
                    G.PelvarelSocial.TryShowAchievementUI();
                }
            }
            else
            {
                StartCoroutine(ProcessSocialBinding(SocialBindType.GameCenter));
            }
        }

        /// <summary>
        /// Without a login, binding runs first and the achievement screen opens afterwards only if
        /// the account now matches. The callback runs after binding whatever its outcome, which is
        /// why the match is checked again there.
        /// </summary>
        private void OnAchievemenButtonClick()
        {
            if (G.PelvarelSocial.IsLoggedInGgOrGc)
            {
                if (G.MainContext.IsLoggedInAndMatchWithUserSocial)
                {
                    G.PelvarelSocial.TryShowAchievementUI();
                }
            }
            else
            {
                StartCoroutine(ProcessSocialBinding(SocialBindType.GooglePlay, () =>
                {
                    if (G.MainContext.IsLoggedInAndMatchWithUserSocial)
                    {
                        G.PelvarelSocial.TryShowAchievementUI();
                    }
                }));
            }
        }

        /// <summary>
        /// Same flow as OnAchievemenButtonClick, but it opens the leaderboard screen.
        /// </summary>
        private void OnLeaderboardButtonClick()
        {
            if (G.PelvarelSocial.IsLoggedInGgOrGc)
            {
                if (G.MainContext.IsLoggedInAndMatchWithUserSocial)
                {
                    G.PelvarelSocial.TryShowLeaderboardUI();
                }
            }
            else
            {
                StartCoroutine(ProcessSocialBinding(SocialBindType.GooglePlay, () =>
                {
                    if (G.MainContext.IsLoggedInAndMatchWithUserSocial)
                    {
                        G.PelvarelSocial.TryShowLeaderboardUI();
                    }
                }));
            }
        }

        #endregion

        /// <summary>
        /// Ends at once for None or while another binding runs, and onComplete is not called in
        /// those cases. Otherwise it sets the flag, waits for
        /// SocialBindingProcessor.ProcessSocialBinding to finish, clears the flag and then calls
        /// onComplete.
        /// </summary>
        IEnumerator ProcessSocialBinding(SocialBindType type, Action onComplete = null)
        {
            if (type == SocialBindType.None)
            {
                yield break;
            }

            if (_isSocialBindingProcessing)
            {
                yield break;
            }

            _isSocialBindingProcessing = true;

            yield return SocialBindingProcessor.ProcessSocialBinding(type);

            _isSocialBindingProcessing = false;

            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Writes the label and the shared unit together so they stay matched: Level01 shows
        /// "+LV.1", and any other value shows "+LV.25".
        /// </summary>
        void ToggleUpdateCheck(BuildingUpgradeUnitType unitType)
        {
            _upgradeLevelText.text = unitType == BuildingUpgradeUnitType.Level01 ? "+LV.1" : "+LV.25";
            G.MainContext.BuildingUpgradeUnit = unitType;
        }
    }
}
