/*
 * Runs the in-game shop dialog, which holds five tab contents (special packages, blueprints,
 * advisers, gems and normal goods) and shows one of them at a time. OnShow initialises every
 * content against the Contents child, may switch to the requested tab, then Refresh shows the
 * current tab. A tab click hides the old content before Refresh shows the new one. Each content's
 * buy button starts a coroutine on the dialog that goes through ProcessBuyShopProduct, waits for
 * the user state to update, then calls Refresh so lists and slots are redrawn. Reset and free-ad
 * countdowns run as coroutines on the dialog that poll the clock.
 */
using Akka.Interfaced;
using Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// Dialog component that the nested content classes depend on: they are plain objects, so they
    /// borrow it to run coroutines and to reach the shared buy, refresh and colour logic.
    /// </summary>
    public class IfShopDialog : UiDialog
    {
        #region Inner Class
        /// <summary>
        /// Options passed to OnShow; a null or other object leaves the shop on its default tab with
        /// no snap.
        /// </summary>
        public class Param
        {
            /// <summary>
            /// Special is the default, and OnShow only switches tabs when this differs from
            /// Special.
            /// </summary>
            public ShopCategoryType OpenTab { get; set; } = ShopCategoryType.Special;
            /// <summary>
            /// Town id to scroll to in the special list; 0 means no snapping.
            /// </summary>
            public int SnapTownDataId { get; set; }
        }

        /// <summary>
        /// Special tab: builds a filtered, ordered list of special product ids from the table and
        /// the user's state, fills a growing pool of item views, and can scroll once to a product
        /// tied to a given town.
        /// </summary>
        public class SpecialContent
        {
            public IfShopDialog Parent { get; set; }
            public GameObject Go { get; set; }
            public GameObject ProductListGo { get; set; }
            public ScrollRect ProductListScrollRect { get; set; }
            public GameObject ContentGo { get; set; }

            // 과거 정보 유저 정보 내 상점 정보 삼박자가 맞아야 함.
            private List<int> _specialSaleList = new List<int>();
            /// <summary>
            /// Pool of item views; it only grows, and items past the sale count are hidden instead
            /// of destroyed.
            /// </summary>
            private List<IfShopDialogSpecialItem> _itemList = new List<IfShopDialogSpecialItem>();
            /// <summary>
            /// Town id to snap to on the next Show; it is cleared after that Show so later
            /// refreshes keep the scroll position.
            /// </summary>
            private int _snapTownDataId;

            /// <summary>
            /// Finds the Special child and its scroll view by fixed paths, then builds the sale
            /// list so Show has data; the last parameter becomes the one-shot snap target.
            /// </summary>
            public void Init(IfShopDialog parent, Transform contentsTf, int snapShopDataId)
            {
                Parent = parent;
                _snapTownDataId = snapShopDataId;

                Go = contentsTf.Find("Special").gameObject;
                ProductListGo = Go.transform.Find("ProductList").gameObject;
                ProductListScrollRect = ProductListGo.GetComponent<ScrollRect>();
                ContentGo = Go.transform.Find("ProductList/Viewport/Content").gameObject;

                RefreshSaleList();
            }

            public void Show()
            {
                Go.SetActive(true);
                
                // Instantiates just enough items to cover the sale list: 3 pooled items and 5
                // products create 2 more, while 6 pooled items and 4 products create none.
                while (_itemList.Count < _specialSaleList.Count)
                {
                    var itemGo = G.ResourceManager.Instantiate("Prefab/Ui/ShopDialogSpecialItem", ContentGo.transform, false);
                    var item = itemGo.GetComponent<IfShopDialogSpecialItem>();
                    
                    _itemList.Add(item);
                }

                // -1 means no product matched the snap town; when several match, the last one wins
                // because the loop keeps overwriting it.
                var index = -1;
                
                for (var i=0; i<_itemList.Count; ++i)
                {
                    if (i < _specialSaleList.Count)
                    {
                        var data = ShopProductData.Table.TryGet(_specialSaleList[i]);
                        _itemList[i].Init(this, data);

                        // The 0 check stops products with no town (TownDataId 0) from matching
                        // when no snap was asked for.
                        if (_snapTownDataId != 0 && _snapTownDataId == data.TownDataId)
                        {
                            index = i;
                        }
                    }
                    else
                    {
                        _itemList[i].Hide();
                    }
                }
                
                
                if (index >= 0)
                {
                    // Normalised horizontal position across the whole pool, hidden items included:
                    // with 5 pooled items the step is 1/4, so index 2 scrolls to 0.5. A pool of
                    // one gives a step of 0 and stays at the start.
                    var per = _itemList.Count > 1 ? 1.0f / (_itemList.Count - 1) : 0f;
                    ProductListScrollRect.horizontalNormalizedPosition = per * index;
                }
                
                _snapTownDataId = 0;
            }

            public void Hide()
            {
                Go.SetActive(false);
            }

            /// <summary>
            /// Rebuilds _specialSaleList as the ids of products the user may buy now, highest
            /// RecommendOrder first. In every filter, a zero limit or a DateTime.MinValue time
            /// switches that condition off.
            /// </summary>
            public void RefreshSaleList()
            {
                _specialSaleList.Clear();
                // Shop times compare against this converted time rather than DateTime.UtcNow
                // itself, matching the other countdowns in this dialog.
                var now = G.MainContext.C2S(DateTime.UtcNow);
                var specialProductList = ShopProductData.Table.GetDataByCategory(ShopCategoryType.Special);

                // Example of the register window: RegisterTimeLimit 72 keeps a product listed
                // until 72 hours after the user's RegisterTime. A product with a TownDataId drops
                // out once that town is in the user's TownStats, and one with PurchaseLimitCount 1
                // drops out after one counted purchase.
                _specialSaleList = specialProductList
                    .Where(d => d.ChapterLimit == 0 || d.ChapterLimit <= G.UserContext.User.Chapter)    // 구매 가능 챕터
                    .Where(d => d.SellStartTime == DateTime.MinValue || d.SellStartTime < now)          // 판매 시작 일시
                    .Where(d => d.SellEndTime == DateTime.MinValue || d.SellEndTime > now)              // 판매 종료 일시
                    .Where(d => d.RegisterTimeLimit == 0 || (now < (G.UserContext.User.RegisterTime + TimeSpan.FromHours(d.RegisterTimeLimit))))     // 가입후 구매 가능 시간
                    .Where(d => d.PurchaseLimitCount == 0 || G.UserContext.GetPurchasedShopProductCount(d) < d.PurchaseLimitCount)    // 기간 내 한정 판매
                    .Where(d => d.TownDataId == 0 || !G.UserContext.TownStats.ContainsKey(d.TownDataId))
                    .OrderByDescending(d => d.RecommendOrder) // 추천 순서
                    .Select(d => d.Id)
                    .ToList();
            }

            /// <summary>
            /// Public entry for a buy; the work runs as a coroutine on the dialog because this
            /// content class is not a MonoBehaviour and cannot start coroutines itself.
            /// </summary>
            public void OnPurchaseButtonClick(ShopProductData data)
            {
                Parent.StartCoroutine(ProcessPurchase(data));
            }

            private IEnumerator ProcessPurchase(ShopProductData data)
            {
                // Rejects a product that is no longer in the current sale list, such as one
                // filtered out since the list was built, with an InvalidArgument message.
                if (!_specialSaleList.Contains(data.Id))
                {
                    IfMsgBox.ShowMsgBox(ResultCode.InvalidArgument);
                    yield break;
                }

                // Waits for ProcessBuyShopProduct to finish before Refresh rebuilds the sale list
                // and redraws the tab.
                yield return Parent.ProcessBuyShopProduct(data);

                Parent.Refresh();
            }
        }

        /// <summary>
        /// Blueprint tab: shows three building blueprint offers whose product ids live on the user
        /// record, with a reset countdown, a paid reset and a purchase button per slot.
        /// </summary>
        public class BlueprintContent
        {
            /// <summary>
            /// Fixed slot count; Init expects children Product0 to Product2, and RefreshSaleList
            /// supplies exactly three ids.
            /// </summary>
            public const int ProductCount = 3;
            
            /// <summary>
            /// View for one blueprint slot: Set fills it from a product's first building, a flip
            /// button swaps to a stats face, and SetDisabled or Close override the buy state
            /// afterwards.
            /// </summary>
            public class Product
            {
                public IfShopDialog Parent { get; set; }
                public Image NameBackImage { get; set; }
                public TextLocalizer NameText { get; set; }
                public Shadow NameShadow { get; set; }
                public Outline NameOutline { get; set; }
                
                public Image ProductImage { get; set; }
                public Button PurchaseButton { get; set; }
                public Text PriceText { get; set; }
                public GameObject GemGo { get; set; }
                public GameObject PointGo { get; set; }
                public GameObject DisabledGo { get; set; }

                // Open
                public Transform BlueprintTf { get;set; }
                public Image Background { get; set; }
                public Transform EvTf { get;set; }
                public GameObject EvIconGo { get; set; }
                public Transform BuildingImageTf { get; set; }
                public Image BuildingImage { get; set; }
                public Transform BuildingStatTf { get; set; }
                public TextLocalizer LevelText { get; set; }
                public Text ProceedsSecText { get; set; }
                public Text ProceedsText { get; set; }
                public Text ProductTimeText { get; set; }
                public Transform PieceTf { get; set; }
                public Slider PieceProgressBar { get; set; }
                public Image PieceGroupImage { get; set; }
                public Text PieceCount { get; set; }
                public Transform MessageTf { get; set; }
                public TextLocalizer MessageText { get; set; }
                
                public Button FlipButton { get; set; }

                /// <summary>
                /// Fills the slot from TownBuildingDataId0 and the user's own stat for that
                /// building. Grade, piece count and level fall back to 0, 0 and 1 when the user has
                /// no stat, so an unowned building previews its base form.
                /// </summary>
                public void Set(ShopProductData data)
                { 
                    var buildingData = TownBuildingData.Table.TryGet(data.TownBuildingDataId0);
                    
                    NameBackImage.sprite = G.ResourceManager.Load<Sprite>($"Texture/Ui/Bg_Store_Item_{buildingData.GradeType}");
                        
                    NameText.Text = buildingData.Name;
                    NameShadow.effectColor = Parent.GetFontShadowColor(buildingData.GradeType);
                    NameOutline.effectColor = Parent.GetFontShadowColor(buildingData.GradeType);
                    
                    var building = G.UserContext.GetBuildingStat(buildingData.Id);
                    var exist = building != null;
                    var buildingGrade = exist ? building.EvGrade : 0;
                    var buildingPieceCount = exist ? building.EvPieceCount : 0;
                    // A building counts as placed only if the user also owns its stat; the level
                    // shown and used for proceeds is 1 when it is not placed.
                    var isPlayBuilding = exist ? G.UserContext.IsExistPlayBuilding(buildingData.Id) : false;
                    var playBuildingLevel = isPlayBuilding ? G.UserContext.GetPlayBuildingFromDataId(buildingData.Id).Level : 1;
                    
                    Background.sprite = G.ResourceManager.Load<Sprite>($"Texture/Ui/Blueprint_{buildingData.GradeType}");
                    
                    // One icon per grade plus one, so grade 0 shows one icon and grade 2 shows
                    // three. Missing icons are cloned from EvIconGo, which is itself a child of
                    // EvTf, and existing ones are reactivated.
                    var evCount = buildingGrade + 1;
                    for (var i=0; i<evCount; ++i)
                    {
                        if (EvTf.childCount < i + 1)
                        {
                            G.ResourceManager.Instantiate(EvIconGo, EvTf, false);
                        }
                        else
                        {
                            EvTf.GetChild(i).gameObject.SetActive(true);
                        }
                    }
                    
                    // Turns off surplus icons from the end: with 5 children and evCount 3,
                    // children 4 and 3 are deactivated and 0 to 2 stay on.
                    var disabledCount = EvTf.childCount - evCount;
                    if (disabledCount > 0)
                    {
                        for (var i=1; i<=disabledCount; ++i)
                        {
                            EvTf.GetChild(EvTf.childCount - i).gameObject.SetActive(false);
                        }
                    }
                    
                    BuildingImage.sprite = G.ResourceManager.Load<Sprite>(buildingData.GetImagePath(buildingGrade));
                    BuildingImage.SetNativeSize();
                    
                    // Every Set returns the slot to the image face, so a slot flipped to stats
                    // before a refresh comes back showing the building.
                    BuildingImageTf.gameObject.SetActive(true);
                    BuildingStatTf.gameObject.SetActive(false);
                    // The piece bar is for owned buildings; the message text takes its place when
                    // the user has none.
                    PieceTf.gameObject.SetActive(exist);
                    MessageTf.gameObject.SetActive(!exist);
                    
                    if (isPlayBuilding)
                    {
                        LevelText.Text = $"LV.{playBuildingLevel}";
                    }
                    else
                    {
                        LevelText.Text = "#sb(BuildingNotBuilt)";
                    }
                    
                    var grade = buildingGrade;
                    // Time and proceeds are computed for the current grade and the placed level;
                    // the Plus values are the bonus parts that are shown in magenta below.
                    var proceedsTime = G.UserContext.Calculator.GetTownBuildingProductTime(buildingData, grade);
                    var proceeds = G.UserContext.Calculator.GetTownBuildingProceeds(buildingData, playBuildingLevel, grade);
                    
                    var proceedsTimePlus = G.UserContext.Calculator.GetTownBuildingProductTimePlus(buildingData, grade);
                    var proceedsPlus = G.UserContext.Calculator.GetTownBuildingProceedsPlus(buildingData, playBuildingLevel, grade);
                    
                    var proceedsTimePlusTime = 0f;
                    var proceedsPlusBigInteger = BigInteger.Zero;
                    // While proceedsTimePlusTime is 0, the per-second rate is proceeds*100 divided
                    // by the product time in hundredths of a second, rounded: proceeds 500 over
                    // 2.5 s gives 50000 / 250 = 200 per second.
                    var proceedPerSec = (proceedsTimePlusTime != 0)
                        ? proceedsPlusBigInteger * 100 / Mathf.RoundToInt(proceedsTimePlusTime * 100f)
                        : proceeds * 100 / Mathf.RoundToInt(proceedsTime * 100f);
                    var proceedRateStr = $"{StringHelper.ConvertUnitNumberToString(proceedPerSec)} / {StringBagHelper.Translate("TimeS")}";
                    ProceedsSecText.text = proceedRateStr;
                    
                    // With a bonus, the total is followed by (+bonus) in small magenta text;
                    // otherwise only the total is shown.
                    if (proceedsPlus > 0 || proceedsPlusBigInteger > 0)
                    {
                        if (proceedsPlusBigInteger > 0)
                        {
                            proceedsPlus = proceedsPlusBigInteger - proceeds + proceedsPlus;
                            proceeds = proceedsPlusBigInteger;
                        }

                        var proceedsStr = $"{StringHelper.ConvertUnitNumberToString(proceeds)} <size=10><color=magenta>(+{StringHelper.ConvertUnitNumberToString(proceedsPlus)})</color></size>";
                        ProceedsText.text = proceedsStr;
                    }
                    else
                    {
                        var proceedsStr = $"{StringHelper.ConvertUnitNumberToString(proceeds)}";
                        ProceedsText.text = proceedsStr;
                    }
                    
                    // A time bonus is shown as a reduction: the product time on the first line and
                    // (-bonus) on a second, smaller magenta line.
                    if (proceedsTimePlus > 0f || proceedsTimePlusTime != 0f)
                    {
                        if (proceedsTimePlusTime != 0f)
                        {
                            proceedsTimePlus = proceedsTime - proceedsTimePlusTime + proceedsTimePlus;
                            proceedsTime = proceedsTimePlusTime;
                        }

                        ProductTimeText.text = $"{StringHelper.ConvertTimeSpanToString(TimeSpan.FromSeconds(proceedsTime), true, false, false)}\n<size=10><color=magenta>(-{StringHelper.ConvertTimeSpanToString(TimeSpan.FromSeconds(proceedsTimePlus), true, false, false)})</color></size>";
                    }
                    else
                    {
                        ProductTimeText.text = $"{StringHelper.ConvertTimeSpanToString(TimeSpan.FromSeconds(proceedsTime), true, false, false)}";
                    }
                    
                    if (exist)
                    {
                        var groupImage =
                            G.ResourceManager.Load<Sprite>($"Texture/Ui/BuildingGroup_{buildingData.GroupType}");
                        PieceGroupImage.sprite = groupImage;

                        // Below the max grade the bar shows pieces against what the next grade
                        // needs: 6 pieces with 10 needed gives 0.6 and "6 / 10". At max grade the
                        // bar is full and reads MAX.
                        if (buildingGrade < GameConst.Data.MaxEvGrade)
                        {
                            var needCount = GameConst.Data.GetEvNeedCountByEvGrade(building.EvGrade, buildingData.GradeType);
                            PieceProgressBar.value = ((float) buildingPieceCount / needCount);
                            PieceCount.text = $"{buildingPieceCount} / {needCount}";
                        }
                        else
                        {
                            PieceProgressBar.value = 1.0f;
                            PieceCount.text = "MAX";
                        }
                    }
                    else
                    {
                        // An unowned building says either that it is not found yet, once the
                        // user's chapter reaches AvailableChapter, or which chapter unlocks it.
                        if (G.UserContext.User.Chapter >= buildingData.AvailableChapter)
                        {
                            MessageText.Text = "#sb(NotFoundYet)";
                        }
                        else
                        {
                            MessageText.Text = StringBagHelper.Translate("#sb(UnlockChapter_d)", buildingData.AvailableChapter);
                        }
                    }
                    
                    // Listeners are cleared first because Set runs on every Show; without this
                    // each redraw would add another flip handler, and one tap would flip several
                    // times.
                    FlipButton.onClick.RemoveAllListeners();
                    FlipButton.onClick.AddListener(() =>
                    {
                        // The flip direction follows whichever face is active now, so each tap
                        // swaps between image and stats.
                        if (BuildingImageTf.gameObject.activeSelf)
                        {
                            TweenHelper.PlayFlipPanel(BuildingImageTf.gameObject, BuildingStatTf.gameObject);
                        }
                        else
                        {
                            TweenHelper.PlayFlipPanel(BuildingStatTf.gameObject, BuildingImageTf.gameObject);
                        }
                    });
                    
                    PriceText.text = ShopProductDataUtil.GetPriceText(data);
                    // Only Free, Gem and Point change the currency icons; any other price type
                    // leaves them as the previous Set left them.
                    var priceType = ShopProductDataUtil.GetPriceType(data);
                    if (priceType == PriceType.Free)
                    {
                        GemGo.SetActive(false);
                        PointGo.SetActive(false);
                    }
                    else if (priceType == PriceType.Gem)
                    {
                        GemGo.SetActive(true);
                        PointGo.SetActive(false);
                    }
                    else if (priceType == PriceType.Point)
                    {
                        GemGo.SetActive(false);
                        PointGo.SetActive(true);
                    }
                    // Set always re-enables buying and hides the overlay, so SetDisabled has to be
                    // called after Set for the disabled state to stick.
                    PurchaseButton.gameObject.SetActive(true);
                    
                    DisabledGo.SetActive(false);
                }

                /// <summary>
                /// Greys the slot out: hides the buy button and shows the disabled overlay while
                /// the blueprint itself stays visible.
                /// </summary>
                public void SetDisabled()
                {
                    PurchaseButton.gameObject.SetActive(false);
                    DisabledGo.SetActive(true);
                }

                /// <summary>
                /// Marks an empty or unknown slot as sold out and removes its buy button; the other
                /// visuals keep whatever content they had.
                /// </summary>
                public void Close()
                {
                    NameText.Text = StringBagHelper.Translate("#sb(ShopProductDesc.Soldout)");
                    if (ProductImage != null)
                    {
                        ProductImage.gameObject.SetActive(false);
                    }
                    PurchaseButton.gameObject.SetActive(false);
                }
            }
            
            public IfShopDialog Parent { get; set; }
            public GameObject Go { get; set; }
            public TextLocalizer TimeText { get; set; }
            public Transform ResetCostTf { get; set; }
            public Text ResetCostText { get; set;}
            /// <summary>
            /// The three slot views in Product0 to Product2 order; slot i shows _dataList[i].
            /// </summary>
            public List<Product> ProductList { get; set; }

            /// <summary>
            /// Product ids from the user record, one per slot. A negative id shows that product
            /// greyed out: -1203 displays product 1203 with buying disabled.
            /// </summary>
            private List<int> _dataList = new List<int>();

            /// <summary>
            /// Binds the tab by fixed child paths, hooks the reset button, builds the three slot
            /// views, loads the ids and starts the countdown coroutine on the dialog.
            /// </summary>
            public void Init(IfShopDialog parent, Transform contentsTf)
            {
                Parent = parent;
                Go = contentsTf.Find("Blueprint").gameObject;

                TimeText = Go.transform.Find("Time/Text").GetComponent<TextLocalizer>();
                
                var refreshButton = Go.transform.Find("Time/ResetButton").GetComponent<Button>();
                refreshButton.onClick.AddListener(OnResetButtonClick);
                
                ResetCostTf = refreshButton.transform.Find("Cost");
                ResetCostText = ResetCostTf.Find("Text").GetComponent<Text>();
                // The reset price is written once here and not updated by Show.
                ResetCostText.text = GameConst.Data.ShopBlueprintRefreshGem.ToString();

                ProductList = new List<Product>();
                for (var i=0; i<ProductCount; ++i)
                {
                    var productTf = Go.transform.Find($"Product{i}");

                    var product = new Product();
                    // Per-iteration copy of the loop index; the for variable is shared across
                    // iterations, so lambdas capturing i directly would all see 3 when clicked.
                    var index = i;

                    product.Parent = parent;
                    product.NameBackImage = productTf.Find("Name").GetComponent<Image>();
                    product.NameText = product.NameBackImage.transform.Find("Text").GetComponent<TextLocalizer>();
                    product.NameShadow = product.NameText.gameObject.GetComponent<Shadow>();
                    product.NameOutline = product.NameText.gameObject.GetComponent<Outline>();
                    
                    product.PurchaseButton = productTf.Find("PurchaseButton").GetComponent<Button>();
                    product.PurchaseButton.onClick.AddListener(() =>
                    {
                        OnPurchaseButtonClick(index);
                    });
                    
                    product.PriceText = product.PurchaseButton.transform.Find("PriceText").GetComponent<Text>();
                    product.GemGo = product.PurchaseButton.transform.Find("Gem").gameObject;
                    product.PointGo = product.PurchaseButton.transform.Find("Point").gameObject;
                    
                    product.DisabledGo = productTf.Find("Disabled").gameObject;

                    product.BlueprintTf = productTf.Find("Blueprint");
                    product.Background = product.BlueprintTf.Find("Background").GetComponent<Image>();
                    product.FlipButton = product.BlueprintTf.Find("FlipButton").GetComponent<Button>();
                    product.EvTf = product.BlueprintTf.Find("Ev");
                    product.EvIconGo = product.EvTf.Find("EvIcon").gameObject;
                    product.BuildingImageTf = product.BlueprintTf.Find("BuildingImage");
                    product.BuildingImage = product.BuildingImageTf.Find("Image").GetComponent<Image>();

                    product.BuildingStatTf = product.BlueprintTf.Find("BuildingStat");
                    product.LevelText = product.BuildingStatTf.Find("LevelText").GetComponent<TextLocalizer>();
                    product.ProceedsSecText = product.BuildingStatTf.Find("ProceedsSecText").GetComponent<Text>();
                    product.ProceedsText = product.BuildingStatTf.Find("ProceedsText").GetComponent<Text>();
                    product.ProductTimeText = product.BuildingStatTf.Find("ProductTimeText").GetComponent<Text>();
                    
                    product.PieceTf = product.BlueprintTf.Find("PieceProgressBar");
                    product.PieceProgressBar = product.PieceTf.GetComponent<Slider>();
                    product.PieceGroupImage = product.PieceTf.Find("GroupIcon").GetComponent<Image>();
                    product.PieceCount = product.PieceTf.Find("PieceCount").GetComponent<Text>();
                    product.MessageTf = product.BlueprintTf.Find("MessageText");
                    product.MessageText = product.MessageTf.GetComponent<TextLocalizer>();
                    
                    ProductList.Add(product);
                }

                RefreshSaleList();
                
                // Keeps the timer text and the slots in step with the user's last reset time for
                // as long as the coroutine runs.
                Parent.StartCoroutine(UpdateTime());
            }

            /// <summary>
            /// Draws each slot from _dataList without reloading it; the reset, purchase and
            /// countdown paths call RefreshSaleList first when the ids may have changed.
            /// </summary>
            public void Show()
            {
                Go.SetActive(true);

                for (var i=0; i<ProductCount; ++i)
                {
                    var product = ProductList[i];
                    
                    if (i < _dataList.Count)
                    {
                        var id = _dataList[i];
                        
                        // The sign carries the disabled flag, so the id is made positive before
                        // the table lookup.
                        var disabledId = id < 0;
                        if (id < 0)
                        {
                            id *= -1;
                        }
                        
                        var data = ShopProductData.Table.TryGet(id);
                        // An id with no table row closes the slot as sold out instead of drawing
                        // it.
                        if (data != null)
                        {
                            product.Set(data);

                            if (disabledId)
                            {
                                product.SetDisabled();
                            }
                        }
                        else
                        {
                            product.Close();
                        }
                    }
                    else
                    {
                        product.Close();
                    }
                }
            }

            public void Hide()
            {
                Go.SetActive(false);
            }

            /// <summary>
            /// Copies the three current slot ids from the user record; being private, it runs from
            /// Init, the countdown, a reset or a purchase only.
            /// </summary>
            private void RefreshSaleList()
            {
                var user = G.UserContext.User;
                _dataList = new List<int>
                {
                    user.ShopBlueprintProductId0,
                    user.ShopBlueprintProductId1,
                    user.ShopBlueprintProductId2,
                };
            }

            /// <summary>
            /// Polls every half second. The remaining time is the next reset time minus now, and a
            /// change in the user's last reset time means the offers were replaced, so the ids are
            /// reloaded and the whole dialog is redrawn.
            /// </summary>
            private IEnumerator UpdateTime()
            {
                // Baseline for change detection; ticks are compared, so any change at all in the
                // stored time triggers a reload.
                var lastRefreshTimeTicks = G.UserContext.GetShopBlueprintLastRefreshTime().Ticks;
                while (true)
                {
                    var remainTime = G.UserContext.GetShopBlueprintNextTime(G.UserContext.GetShopBlueprintLastRefreshTime()) - G.MainContext.C2S(DateTime.UtcNow);
                    
                    // After a reload the loop skips the text update and the half-second wait, and
                    // starts again on the next frame.
                    if (lastRefreshTimeTicks != G.UserContext.GetShopBlueprintLastRefreshTime().Ticks)
                    {
                        lastRefreshTimeTicks = G.UserContext.GetShopBlueprintLastRefreshTime().Ticks;
                        RefreshSaleList();
                        Parent.Refresh();
                        yield return null; // refresh이후 다른 작업이 있을 경우 Timeout이 다시 설정되니 잠시 둔다.
                        continue;
                    }
                    
                    // Under one second the text shows a fixed zero-seconds label instead of
                    // formatting a tiny or negative span, such as -3 s once the reset time has
                    // passed.
                    TimeText.Text = remainTime.TotalSeconds < 1d
                        ? "0#sb(TimeS)"
                        : StringHelper.ConvertTimeSpanToString(remainTime, true, true, false);
                    
                    yield return new WaitForSeconds(0.5f); 
                } 
            }
            
            private void OnResetButtonClick()
            {
                Parent.StartCoroutine(ProcessReset());
            }
            
            /// <summary>
            /// Paid reset: checks gems locally, asks for confirmation, calls the server, then waits
            /// until the user state reflects the result before reading the new ids.
            /// </summary>
            private IEnumerator ProcessReset()
            {
                // With fewer gems than the reset price the cost icon shakes and a go-to-shop
                // prompt opens; no request is sent.
                if (G.UserContext.User.Gem < GameConst.Data.ShopBlueprintRefreshGem)
                {
                    // 보석이 부족합니다.
                    TweenHelper.PlayMagPunch(ResetCostTf);
                    IfMsgBox.ShowGoToShopQuestionBox();
                    yield break;
                }
                
                // 보석 xx개를 사용하여 재설치 하시겠습니까?(재설치 후 '설치'를 누르면 해당 건물 구입 가능) 계속?
                var handle = IfMsgBox.ShowQuestionBox(StringBagHelper.Translate("#sb(ConfirmBuyShopBlueprintRefresh_d)", GameConst.Data.ShopBlueprintRefreshGem));
                yield return handle.WaitForHide();

                // Any answer other than No continues to the request.
                if ((IfMsgBox.QuestionResult)handle.ReturnValue == IfMsgBox.QuestionResult.No)
                {
                    yield break;
                }

                var t = G.User.RefreshShopBlueprint();
                yield return t.WaitHandle;

                // On failure a ResultException shows its result code and waits for the box to
                // close; any other exception ends the coroutine without a message.
                if (t.Exception != null)
                {
                    var re = t.Exception as ResultException;
                    if (re != null)
                    {
                        yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                    }

                    yield break;
                }

                // RefreshSaleList reads the user state, so it runs only after this wait on the
                // change set returned by the call.
                yield return G.WaitForUserContextChanged(t.Result);
                
                RefreshSaleList();
                
                Parent.Refresh();
            }

            private void OnPurchaseButtonClick(int index)
            {
                Parent.StartCoroutine(ProcessPurchase(index));
            }

            /// <summary>
            /// Buys the product in the slot at index, then reloads the ids from the user record
            /// before Refresh draws them.
            /// </summary>
            private IEnumerator ProcessPurchase(int index)
            {
                if (index < 0 || index >= ProductList.Count)
                {
                    IfMsgBox.ShowMsgBox(ResultCode.InvalidArgument);
                    yield break;
                }

                yield return Parent.ProcessBuyShopProduct(_dataList[index]);

                RefreshSaleList();
                
                Parent.Refresh();
            }
        }

        /// <summary>
        /// Adviser tab: the same three-slot layout and reset flow as the blueprint tab, but each
        /// slot shows an adviser with its buff group icons, a flippable ability list, level and
        /// count.
        /// </summary>
        public class AdviserContent
        {
            public const int ProductCount = 3;
            
            public class Product
            {
                public IfShopDialog Parent { get; set; }
                public Image NameBackImage { get; set; }
                public TextLocalizer NameText { get; set; }
                public Shadow NameShadow { get; set; }
                public Outline NameOutline { get; set; }
                
                public Transform AdviserTf { get;set; }
                public Image Background { get; set; }
                public Transform AdviserImageTf { get; set; }
                public Image AdviserImage { get; set; }
                public List<Image> AdviserGroupIcons { get; set; }
                public Transform AdviserStatTf { get; set; }
                public List<AdviserStatAbility> AdviserAbilityGroups { get; set; }
                public Text LevelText { get; set; }
                public Text CountText { get; set; }
                
                public Button PurchaseButton { get; set; }
                public Text PriceText { get; set; }
                public GameObject GemGo { get; set; }
                public GameObject PointGo { get; set; }
                public GameObject DisabledGo { get; set; }
                
                /// <summary>
                /// Takes grade and level from the user's own adviser stat when there is one, else
                /// Normal grade at level 1, so an unowned adviser previews its base form.
                /// </summary>
                public void Set(ShopProductData data)
                { 
                    var adviserData = TownPeopleData.Table.TryGet(data.AdviserDataId0);
                    var adviser = G.UserContext.GetAdviserStat(adviserData.Id);

                    var exist = adviser != null;
                    var grade = exist ? adviser.GradeType : TownPeopleGradeType.Normal;
                    var level = exist ? adviser.Level : 1;
                    
                    // Name plate, shadow colours and background follow the adviser's grade as the
                    // user holds it, not anything on the product row.
                    NameBackImage.sprite = G.ResourceManager.Load<Sprite>($"Texture/Ui/Bg_Store_Item_{grade}");
                        
                    NameText.Text = adviserData.Name;
                    NameShadow.effectColor = Parent.GetFontShadowColor(grade);
                    NameOutline.effectColor = Parent.GetFontShadowColor(grade);
                    
                    AdviserTf.gameObject.SetActive(true);
                    
                    Background.sprite = G.ResourceManager.Load<Sprite>($"Texture/Ui/Adviser_{grade}");
                    
                    // Each Set shows the image face and hides the stats face.
                    AdviserImageTf.gameObject.SetActive(true);
                    AdviserStatTf.gameObject.SetActive(false);
                    AdviserImage.sprite = G.ResourceManager.Load<Sprite>(adviserData.ImagePath);

                    // Three fixed slots; AdviserGroupIcons and AdviserAbilityGroups must each hold
                    // at least three entries, which Init collects from the GroupIcons and
                    // AdviserStat children.
                    var groups = adviserData.GetBuffsByGradeType(grade);
                    for (var i=0; i<3;++i)
                    {
                        // A slot is on when the current grade has a buff at that index; the same
                        // icon goes on both faces, along with the ability text for that grade and
                        // level.
                        var on = i < groups.Count;
                        AdviserGroupIcons[i].gameObject.SetActive(on);
                        if (on)
                        {
                            var icon = G.ResourceManager.Load<Sprite>(adviserData.GetBuildingGroupImagePath(grade, level, i));
                            AdviserGroupIcons[i].sprite = icon;
                            AdviserAbilityGroups[i].GroupIcon.sprite = icon;
                            AdviserAbilityGroups[i].AbilityText.text =
                                adviserData.GetAdviserAbilityValueText(grade, level, i);
                        }
                        else
                        {
                            // An empty slot previews the grade that would fill it: slot 1 looks at
                            // Rare and slots 0 and 2 at Legend, using the level-1 icon path with
                            // an _off suffix and a Locked label. For a Normal adviser with one
                            // buff, slot 1 shows the Rare preview if Rare has at least two buffs.
                            var otherGrade = (i == 1) ? TownPeopleGradeType.Rare : TownPeopleGradeType.Legend;
                            var otherGroups = adviserData.GetBuffsByGradeType(otherGrade);
                            if (i < otherGroups.Count)
                            {
                                var path = adviserData.GetBuildingGroupImagePath(otherGrade, 1, i) + "_off";
                                AdviserAbilityGroups[i].GroupIcon.sprite = G.ResourceManager.Load<Sprite>(path);
                                AdviserAbilityGroups[i].AbilityText.text = StringBagHelper.Translate("#sb(Locked)");
                            }
                        }
                    }
                    
                    LevelText.text = $"LV.{level}";
                    // Shows how many of this adviser the product gives, for example X3.
                    CountText.text = $"X{data.AdviserCount0}";
                    
                    PurchaseButton.gameObject.SetActive(true);
                    PriceText.text = ShopProductDataUtil.GetPriceText(data);
                    var priceType = ShopProductDataUtil.GetPriceType(data);
                    if (priceType == PriceType.Free)
                    {
                        GemGo.SetActive(false);
                        PointGo.SetActive(false);
                    }
                    else if (priceType == PriceType.Gem)
                    {
                        GemGo.SetActive(true);
                        PointGo.SetActive(false);
                    }
                    else if (priceType == PriceType.Point)
                    {
                        GemGo.SetActive(false);
                        PointGo.SetActive(true);
                    }
                    
                    DisabledGo.SetActive(false);
                }
                
                /// <summary>
                /// Same rule as the blueprint slot: call it after Set, which clears the disabled
                /// state.
                /// </summary>
                public void SetDisabled()
                {
                    DisabledGo.SetActive(true);
                    PurchaseButton.gameObject.SetActive(false);
                }

                /// <summary>
                /// The sold-out state hides the whole adviser card together with the buy button.
                /// </summary>
                public void Close()
                {
                    NameText.Text = StringBagHelper.Translate("#sb(ShopProductDesc.Soldout)");
                    AdviserTf.gameObject.SetActive(false);
                    PurchaseButton.gameObject.SetActive(false);
                }
            }

            public IfShopDialog Parent { get; set; }
            public GameObject Go { get; set; }
            public TextLocalizer TimeText { get; set; }
            public Transform ResetCostTf { get; set; }
            public Text ResetCostText { get; set; }
            public List<Product> ProductList { get; set; }

            /// <summary>
            /// Adviser product ids from the user record, one per slot; a negative id shows that
            /// product with buying disabled.
            /// </summary>
            private List<int> _dataList = new List<int>();
            
            /// <summary>
            /// Binds the tab by fixed paths under Adviser, builds the three slot views, collects
            /// each slot's icon and ability children in hierarchy order, then starts the countdown
            /// and loads the ids.
            /// </summary>
            public void Init(IfShopDialog parent, Transform contentsTf)
            {
                Parent = parent;
                Go = contentsTf.Find("Adviser").gameObject;
                TimeText = Go.transform.Find("Time/Text").GetComponent<TextLocalizer>();

                var refreshButton = Go.transform.Find("Time/ResetButton").GetComponent<Button>();
                refreshButton.onClick.AddListener(OnResetButtonClick);
                ResetCostTf = refreshButton.transform.Find("Cost");
                ResetCostText = ResetCostTf.Find("Text").GetComponent<Text>();
                ResetCostText.text = GameConst.Data.ShopAdviserRefreshGem.ToString();

                ProductList = new List<Product>();
                for (var i=0; i<ProductCount; ++i)
                {
                    var productTf = Go.transform.Find($"Product{i}");

                    var product = new Product();
                    var index = i;

                    product.Parent = parent;
                    product.NameBackImage = productTf.Find("Name").GetComponent<Image>();
                    product.NameText = product.NameBackImage.transform.Find("Text").GetComponent<TextLocalizer>();
                    product.NameShadow = product.NameText.gameObject.GetComponent<Shadow>();
                    product.NameOutline = product.NameText.gameObject.GetComponent<Outline>();

                    product.AdviserTf = productTf.Find("Adviser");
                    product.Background = product.AdviserTf.Find("Background").GetComponent<Image>();
                    product.AdviserImageTf = product.AdviserTf.Find("AdviserImage");
                    product.AdviserImage = product.AdviserImageTf.Find("Image").GetComponent<Image>();
                    var groupIconsTf = product.AdviserImageTf.Find("GroupIcons");
                    product.AdviserGroupIcons = new List<Image>();
                    // Icons are taken in child order, so the hierarchy order decides which buff
                    // index each icon shows.
                    foreach (Transform iconTf in groupIconsTf)
                    {
                        product.AdviserGroupIcons.Add(iconTf.GetComponent<Image>());
                    }
                    
                    product.AdviserStatTf = product.AdviserTf.Find("AdviserStat");
                    product.AdviserAbilityGroups = new List<AdviserStatAbility>();
                    // Each stat child becomes one ability row: its own Image is the group icon,
                    // and the first Text found on it or its children holds the ability value.
                    foreach (Transform statTf in product.AdviserStatTf)
                    {
                        product.AdviserAbilityGroups.Add(new AdviserStatAbility
                        {
                            Go = statTf.gameObject,
                            GroupIcon = statTf.GetComponent<Image>(),
                            AbilityText = statTf.GetComponentInChildren<Text>()
                        });
                    }
                    
                    var flipButton = product.AdviserTf.Find("FlipButton").GetComponent<Button>();
                    // Flip and purchase listeners both use the per-slot copy of the loop index, so
                    // each button acts on its own slot.
                    flipButton.onClick.AddListener(() =>
                    {
                       OnFlipButtonClick(index);
                    });

                    product.LevelText = product.AdviserTf.Find("LevelText").GetComponent<Text>();
                    product.CountText = product.AdviserTf.Find("Count/Text").GetComponent<Text>();
                    
                    product.PurchaseButton = productTf.Find("PurchaseButton").GetComponent<Button>();
                    product.PurchaseButton.onClick.AddListener(() =>
                    {
                        OnPurchaseButton(index);
                    });
                    product.PriceText = product.PurchaseButton.transform.Find("PriceText").GetComponent<Text>();
                    product.GemGo = product.PurchaseButton.transform.Find("Gem").gameObject;
                    product.PointGo = product.PurchaseButton.transform.Find("Point").gameObject;

                    product.DisabledGo = productTf.Find("Disabled").gameObject;
                    
                    ProductList.Add(product);
                }
                
                Parent.StartCoroutine(UpdateTime());
                
                RefreshSaleList();
            }

            /// <summary>
            /// Same drawing rules as the blueprint tab: the sign marks a disabled product, and an
            /// unknown id or a missing slot closes it as sold out.
            /// </summary>
            public void Show()
            {
                Go.SetActive(true);
                
                for (var i=0; i<ProductCount; ++i)
                {
                    var product = ProductList[i];
                    
                    if (i < _dataList.Count)
                    {
                        var id = _dataList[i];
                        
                        var disabledId = id < 0;
                        if (id < 0)
                        {
                            id *= -1;
                        }
                        
                        var data = ShopProductData.Table.TryGet(id);
                        if (data != null)
                        {
                            product.Set(data);
                            
                            if (disabledId)
                            {
                                product.SetDisabled();
                            }
                        }
                        else
                        {
                            product.Close();
                        }
                    }
                    else
                    {
                        product.Close();
                    }
                }
            }

            public void Hide()
            {
                Go.SetActive(false);
            }

            private void RefreshSaleList()
            {
                var user = G.UserContext.User;
                _dataList = new List<int>
                {
                    user.ShopAdviserProductId0,
                    user.ShopAdviserProductId1,
                    user.ShopAdviserProductId2,
                };
            }

            /// <summary>
            /// Same polling as the blueprint countdown, driven by the adviser reset time instead.
            /// </summary>
            private IEnumerator UpdateTime()
            {
                var lastRefreshTimeTicks = G.UserContext.GetShopAdviserLastRefreshTime().Ticks;
                while (true)
                {
                    var remainTime = G.UserContext.GetShopAdviserNextTime(G.UserContext.GetShopAdviserLastRefreshTime()) - G.MainContext.C2S(DateTime.UtcNow);
                    
                    if (lastRefreshTimeTicks != G.UserContext.GetShopAdviserLastRefreshTime().Ticks)
                    {
                        lastRefreshTimeTicks = G.UserContext.GetShopAdviserLastRefreshTime().Ticks;
                        RefreshSaleList();
                        Parent.Refresh();
                        yield return null; // refresh이후 다른 작업이 있을 경우 Timeout이 다시 설정되니 잠시 둔다.
                        continue;
                    }
                    
                    TimeText.Text = remainTime.TotalSeconds < 1d
                        ? "0#sb(TimeS)"
                        : StringHelper.ConvertTimeSpanToString(remainTime, true, true, false);
                    
                    yield return new WaitForSeconds(0.5f);
                }
            }

            private void OnResetButtonClick()
            {
                Parent.StartCoroutine(ProcessReset());
            }

            /// <summary>
            /// Same reset flow as the blueprint tab, priced by ShopAdviserRefreshGem and sent with
            /// RefreshShopAdviser.
            /// </summary>
            private IEnumerator ProcessReset()
            {
                if (G.UserContext.User.Gem < GameConst.Data.ShopAdviserRefreshGem)
                {
                    // 보석이 부족합니다.
                    TweenHelper.PlayMagPunch(ResetCostTf);
                    IfMsgBox.ShowGoToShopQuestionBox();
                    yield break;
                }
                
                // 보석 xx개를 사용하여 재설치 하시겠습니까?(재설치 후 '설치'를 누르면 해당 건물 구입 가능) 계속?
                var handle = IfMsgBox.ShowQuestionBox(StringBagHelper.Translate("#sb(ConfirmBuyShopAdviserRefresh_d)", GameConst.Data.ShopAdviserRefreshGem));
                yield return handle.WaitForHide();

                if ((IfMsgBox.QuestionResult)handle.ReturnValue == IfMsgBox.QuestionResult.No)
                {
                    yield break;
                }

                var t = G.User.RefreshShopAdviser();
                yield return t.WaitHandle;

                if (t.Exception != null)
                {
                    var re = t.Exception as ResultException;
                    if (re != null)
                    {
                        yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                    }

                    yield break;
                }

                yield return G.WaitForUserContextChanged(t.Result);
                
                RefreshSaleList();
                
                Parent.Refresh();
            }
            
            /// <summary>
            /// Swaps between the image and stats faces of one slot, depending on which face is
            /// active now.
            /// </summary>
            private void OnFlipButtonClick(int index)
            {
                if (index < 0 || index >= ProductList.Count)
                {
                    IfMsgBox.ShowMsgBox(ResultCode.Success);
                    return;
                }
                
                var product = ProductList[index];
                if (product.AdviserImageTf.gameObject.activeSelf)
                {
                    TweenHelper.PlayFlipPanel(product.AdviserImageTf.gameObject, product.AdviserStatTf.gameObject);
                }
                else
                {
                    TweenHelper.PlayFlipPanel(product.AdviserStatTf.gameObject, product.AdviserImageTf.gameObject);
                }
            }
            
            private void OnPurchaseButton(int index)
            {
                Parent.StartCoroutine(ProcessPurchase(index));
            }

            /// <summary>
            /// Buys the product in the slot at index, then reloads the ids and redraws the dialog.
            /// </summary>
            private IEnumerator ProcessPurchase(int index)
            {
                if (index < 0 || index >= ProductList.Count)
                {
                    IfMsgBox.ShowMsgBox(ResultCode.InvalidArgument);
                    yield break;
                }
                
                yield return Parent.ProcessBuyShopProduct(_dataList[index]);
                
                RefreshSaleList();
                
                Parent.Refresh();
            }
        }

        /// <summary>
        /// Gem tab: up to five gem products in table order, plus a free-gem rewarded-ad button with
        /// its own cooldown.
        /// </summary>
        public class GemContent
        {
            /// <summary>
            /// Slots Product0 to Product4; table rows beyond the fifth are not shown.
            /// </summary>
            public const int ProductCount = 5;
            
            public class Product
            {
                public Image ProductImage { get; set; }
                public Text CountText { get; set; }
                public Button PurchaseButton { get; set; }
                public Text PriceText { get; set; }
                
                /// <summary>
                /// Fills one slot from the row's image, gem amount and price text; SetNativeSize
                /// resizes the image to its sprite's own size.
                /// </summary>
                public void Set(ShopProductData data)
                {
                    ProductImage.sprite = G.ResourceManager.Load<Sprite>(data.ImagePath);
                    ProductImage.SetNativeSize();

                    CountText.text = data.Gem.ToString();
                    
                    PurchaseButton.gameObject.SetActive(true);
                    PriceText.text = ShopProductDataUtil.GetPriceText(data);
                }

                public void Close()
                {
                    ProductImage.sprite = null; // GameObject 자체를 비활성화하지 없애니까 frame 참조가 사라짐
                    PurchaseButton.gameObject.SetActive(false);
                }
            }
            
            public IfShopDialog Parent { get; set; }
            public GameObject Go { get; set; }
            public List<Product> ProductList { get; set; }
            public Text FreeAdsRewardText { get; set; }
            public Button FreeAdsButton { get; set; }
            public GameObject FreeAdsButtonImageGo { get; set; }
            public Text FreeAdsButtonText { get; set; }

            /// <summary>
            /// Handle of the cooldown coroutine, kept so Hide can stop it; null while the tab is
            /// hidden.
            /// </summary>
            private Coroutine _freeAdsCo;
            /// <summary>
            /// Rows of the Gem category, read once in Init and used in the order the table returns
            /// them.
            /// </summary>
            private List<ShopProductData> _dataList = new List<ShopProductData>();
            
            public void Init(IfShopDialog parent, Transform contentsTf)
            {
                Parent = parent;
                Go = contentsTf.Find("Gem").gameObject;
                
                ProductList = new List<Product>();
                for (var i=0; i<ProductCount; ++i)
                {
                    var productTf = Go.transform.Find($"Product{i}");

                    var product = new Product();
                    product.ProductImage = productTf.Find("ProductImage").GetComponent<Image>();
                    product.CountText = productTf.Find("CountText").GetComponent<Text>();
                    
                    product.PurchaseButton = productTf.Find("PurchaseButton").GetComponent<Button>();
                    var index = i;
                    product.PurchaseButton.onClick.AddListener(() =>
                    {
                        OnPurchaseButtonClick(index);
                    });
                    product.PriceText = product.PurchaseButton.transform.Find("PriceText").GetComponent<Text>();
                    
                    ProductList.Add(product);
                }
                
                FreeAdsRewardText = Go.transform.Find("Free/Reward/Text").GetComponent<Text>();
                FreeAdsButton = Go.transform.Find("Free/Button").GetComponent<Button>();
                FreeAdsButton.onClick.AddListener(OnFreeAdsButtonClick);
                
                FreeAdsButtonImageGo = FreeAdsButton.transform.Find("Image").gameObject;
                FreeAdsButtonText = FreeAdsButton.transform.Find("Text").GetComponent<Text>();
                
                _dataList = ShopProductData.Table.GetDataByCategory(ShopCategoryType.Gem);
            }
            
            public void Show()
            {
                Go.SetActive(true);
                
                for (var i=0; i<ProductCount; ++i)
                {
                    var product = ProductList[i];
                    
                    // A null entry closes the slot, and so does a slot beyond the row count.
                    if (i < _dataList.Count)
                    {
                        var data = _dataList[i];
                        if (data != null)
                        {
                            product.Set(data);
                        }
                        else
                        {
                            product.Close();
                        }
                    }
                    else
                    {
                        product.Close();
                    }
                }
                
                FreeAdsRewardText.text = $"X {GameConst.Data.FreeAdsGem}";
                // Starts the cooldown display each time the tab is shown; Hide stops it again.
                _freeAdsCo = Parent.StartCoroutine(UpdateFreeAds());
            }

            public void Hide()
            {
                Go.SetActive(false);
                
                if (_freeAdsCo != null)
                {
                    Parent.StopCoroutine(_freeAdsCo);
                    _freeAdsCo = null;
                }
            }
            
            /// <summary>
            /// The button's world position is passed so the gem reward effect starts from it.
            /// </summary>
            private void OnFreeAdsButtonClick()
            {
                Parent.ShowFreeAds(FreeAdsButton.transform.position);
            }

            private void OnPurchaseButtonClick(int index)
            {
                Parent.StartCoroutine(ProcessPurchase(index));
            }

            /// <summary>
            /// Buys the row in the slot at index directly, since _dataList holds rows rather than
            /// ids, then redraws the dialog.
            /// </summary>
            private IEnumerator ProcessPurchase(int index)
            {
                if (index < 0 || index >= ProductList.Count)
                {
                    IfMsgBox.ShowMsgBox(ResultCode.Success);
                    yield break;
                }
                
                yield return Parent.ProcessBuyShopProduct(_dataList[index]);
                
                Parent.Refresh();
            }
            
            /// <summary>
            /// Once a second, the remaining cooldown is FreeAdsInterval minutes minus the time
            /// since the last free ad. With a 30-minute interval and the last ad 29 min 50 s ago,
            /// 10 s remain, so the button is locked and shows the countdown; under half a second
            /// left it unlocks and shows its icon.
            /// </summary>
            private IEnumerator UpdateFreeAds()
            {
                while (true)
                {
                    var now = G.MainContext.C2S(DateTime.UtcNow);
                    var remainTime = TimeSpan.FromMinutes(GameConst.Data.FreeAdsInterval) - (now - G.UserContext.GetLastFreeAdsTime());
                    var isWatchable = remainTime.TotalSeconds < 0.5;
                    FreeAdsButton.interactable = isWatchable;
                    FreeAdsButtonImageGo.SetActive(isWatchable);
                    FreeAdsButtonText.gameObject.SetActive(!isWatchable);
                    if (!isWatchable)
                    {
                        FreeAdsButtonText.text = StringHelper.ConvertTimeSpanToString(remainTime, true, true, false);
                    }

                    yield return new WaitForSeconds(1.0f);
                }
            }
        }

        /// <summary>
        /// Normal tab: up to five goods from the Normal category in recommend order, each bought
        /// with currency or unlocked by a rewarded ad on its own cooldown, plus the shared free-gem
        /// ad.
        /// </summary>
        public class NormalContent
        {
            public const int NormalProductCount = 5;
            public class Product
            {
                public TextLocalizer NameText { get; set; }
                public Image ProductImage { get; set; }
                public TextLocalizer DescText { get; set; }
                public Button PurchaseButton { get; set; }
                public Text PriceText { get; set; }
                public Button AdsButton { get; set; }
                public GameObject AdsButtonImageGo { get; set; }
                public Text AdsButtonText { get; set; }

                /// <summary>
                /// A product with AdsInterval above 0 gets the ad button instead of the buy button;
                /// otherwise the buy button is interactable only when IsPurchaseAvailable reports
                /// Success for the current time.
                /// </summary>
                public void Set(ShopProductData data, UnityAction adsButtonCallback)
                {
                    NameText.Text = data.Name;
                    ProductImage.gameObject.SetActive(true);
                    // An empty ImagePath sets no sprite instead of trying to load one.
                    ProductImage.sprite = string.IsNullOrEmpty(data.ImagePath) ? null : G.ResourceManager.Load<Sprite>(data.ImagePath);
                    ProductImage.SetNativeSize();

                    var now = G.MainContext.C2S(DateTime.UtcNow);
                    DescText.Text = ShopProductDataUtil.GetProductDescription(data, G.UserContext, now);
                    
                    if (data.AdsInterval > 0)
                    {
                        PurchaseButton.gameObject.SetActive(false);
                        AdsButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        PurchaseButton.gameObject.SetActive(true);
                        PurchaseButton.interactable = G.UserContext.IsPurchaseAvailable(data, now) == ResultCode.Success;
                        PriceText.text = ShopProductDataUtil.GetPriceText(data);
                        AdsButton.gameObject.SetActive(false);
                    }

                    // The ad listener is replaced rather than added, so repeated Shows keep a
                    // single handler; a null callback keeps the previous one.
                    if (adsButtonCallback != null)
                    {
                        AdsButton.onClick.RemoveAllListeners();
                        AdsButton.onClick.AddListener(adsButtonCallback);
                    }
                }

                /// <summary>
                /// The sold-out state hides the image and both buttons.
                /// </summary>
                public void Close()
                {
                    NameText.Text = StringBagHelper.Translate("#sb(ShopProductDesc.Soldout)");
                    ProductImage.gameObject.SetActive(false);
                    PurchaseButton.gameObject.SetActive(false);
                    AdsButton.gameObject.SetActive(false);
                }
            }

            public IfShopDialog Parent { get; set; }
            public GameObject Go { get; set; }
            public List<Product> NormalProductList { get; set; }
            public Text FreeAdsRewardText { get; set; }
            public Button FreeAdsButton { get; set; }
            public GameObject FreeAdsButtonImageGo { get; set; }
            public Text FreeAdsButtonText { get; set; }

            /// <summary>
            /// Ids of the Normal category, highest RecommendOrder first; slot i shows entry i.
            /// </summary>
            private List<int> _normalSaleList = new List<int>();
            /// <summary>
            /// Ad cooldown coroutines started by Show; Hide stops them all and clears the list.
            /// </summary>
            private List<Coroutine> _adsProductCoList = new List<Coroutine>();
            private Coroutine _freeAdsCo;
            
            public void Init(IfShopDialog parent, Transform contentsTf)
            {
                Parent = parent;
                Go = contentsTf.Find("Normal").gameObject;

                // Shared lookup of one slot's children by fixed relative paths.
                Func<Transform, Product> productSetFunc = (productTf) =>
                {
                    var product = new Product();

                    product.NameText = productTf.Find("Name/Text").GetComponent<TextLocalizer>();
                    product.ProductImage = productTf.Find("ProductImage").GetComponent<Image>();
                    product.DescText = productTf.Find("Desc/Text").GetComponent<TextLocalizer>();
                    product.PurchaseButton = productTf.Find("PurchaseButton").GetComponent<Button>();
                    product.PriceText = productTf.Find("PurchaseButton/PriceText").GetComponent<Text>();
                    product.AdsButton = productTf.Find("AdsButton").GetComponent<Button>();
                    product.AdsButtonImageGo = productTf.Find("AdsButton/Image").gameObject;
                    product.AdsButtonText = productTf.Find("AdsButton/Text").GetComponent<Text>();

                    return product;
                };
                
                NormalProductList = new List<Product>();

                var normalTf = Go.transform.Find("Normal");
                for (var i = 0; i < NormalProductCount; ++i)
                {
                    var productTf = normalTf.Find($"Product{i}");
                    var product = productSetFunc.Invoke(productTf);
                    var index = i;
                    // Only the buy button is wired here; the ad button gets its listener in
                    // Product.Set, bound to the product id.
                    product.PurchaseButton.onClick.AddListener(() => { OnNormalPurchaseButtonClick(index); });
                    NormalProductList.Add(product);
                }

                FreeAdsRewardText = Go.transform.Find("Free/Reward/Text").GetComponent<Text>();
                FreeAdsButton = Go.transform.Find("Free/Button").GetComponent<Button>();
                FreeAdsButton.onClick.AddListener(OnFreeAdsButtonClick);
                
                FreeAdsButtonImageGo = FreeAdsButton.transform.Find("Image").gameObject;
                FreeAdsButtonText = FreeAdsButton.transform.Find("Text").GetComponent<Text>();
                
                RefreshSaleList();
            }

            /// <summary>
            /// Each shown product gets an ad callback bound to its own id, and ad products also get
            /// a cooldown coroutine.
            /// </summary>
            public void Show()
            {
                Go.SetActive(true);

                for (var i = 0; i < NormalProductCount; ++i)
                {
                    var product = NormalProductList[i];
                    if (i < _normalSaleList.Count)
                    {
                        var data = ShopProductData.Table.TryGet(_normalSaleList[i]);                        
                        product.Set(data, () =>
                        {
                            ShowNormalAds(data.Id);
                        });

                        if (data.AdsInterval > 0)
                        {
                            // Only ad products get a cooldown coroutine; the handle is kept so
                            // Hide can stop it.
                            _adsProductCoList.Add(Parent.StartCoroutine(UpdateAdsProduct(data, product)));
                        }
                    }
                    else
                    {
                        product.Close();
                    }
                }

                FreeAdsRewardText.text = $"X {GameConst.Data.FreeAdsGem}";
                _freeAdsCo = Parent.StartCoroutine(UpdateFreeAds());
            }

            public void Hide()
            {
                Go.SetActive(false);

                if (_freeAdsCo != null)
                {
                    Parent.StopCoroutine(_freeAdsCo);
                    _freeAdsCo = null;
                }
                
                foreach (var co in _adsProductCoList)
                {
                    Parent.StopCoroutine(co);
                }
                
                _adsProductCoList.Clear();
            }

            /// <summary>
            /// Unlike the special tab, no chapter, date or purchase-limit filter is applied; every
            /// row of the Normal category is listed.
            /// </summary>
            public void RefreshSaleList()
            {
                _normalSaleList.Clear();

                // 1번 Normal 판매상품
                var normalProductList = ShopProductData.Table.GetDataByCategory(ShopCategoryType.Normal);

                _normalSaleList = normalProductList
                    .OrderByDescending(d => d.RecommendOrder) // 추천 순서
                    .Select(d => d.Id)
                    .ToList();
            }
           
            private void OnFreeAdsButtonClick()
            {
                Parent.ShowFreeAds(FreeAdsButton.transform.position);
            }

            private void OnNormalPurchaseButtonClick(int index)
            {
                Parent.StartCoroutine(ProcessNormalPurchase(index));
            }

            /// <summary>
            /// After the buy and redraw, the row decides the follow-up: a row with GameTime raises
            /// a timed play event and closes the shop, a priceless row with tickets runs one
            /// blueprint gacha per ticket, and anything else shows the row's description as an
            /// alert.
            /// </summary>
            private IEnumerator ProcessNormalPurchase(int index)
            {
                if (index < 0 || index >= _normalSaleList.Count)
                {
                    IfMsgBox.ShowMsgBox(ResultCode.Success);
                    yield break;
                }

                yield return Parent.ProcessBuyShopProduct(_normalSaleList[index]);

                Parent.Refresh();

                // The id is read again after Refresh, which rebuilt _normalSaleList from the same
                // sorted query.
                var data = ShopProductData.Table.TryGet(_normalSaleList[index]);
                if (data.GameTime > 0)
                {
                    G.GameEventSystem.TriggerEvent(new GeGameTimeProductBuyPlay
                    {
                        DataId = data.Id
                    });
                    // The shop closes after the timed play event is raised.
                    Parent.Hide();
                }
                else
                {
                    // #494 gem, point가 아닌데 가격이 없는 캐쉬템일 경우 티켓 카운트 처리
                    if (data.GemPrice == 0 && data.PointPrice == 0)
                    {
                        // Example: BasicTicket 2 and SpecialTicket 1 run two Basic gachas and then
                        // one Special, each waiting for its result dialog to close, and the alert
                        // is skipped.
                        if (data.BasicTicket > 0 || data.SpecialTicket > 0)
                        {
                            if (data.BasicTicket > 0)
                            {
                                for (var i=0; i<data.BasicTicket; ++i)
                                {
                                    yield return ProcessBuyBlueprintGacha(BlueprintGachaType.Basic);
                                }
                            }

                            if (data.SpecialTicket > 0)
                            {
                                for (var i=0; i<data.SpecialTicket; ++i)
                                {
                                    yield return ProcessBuyBlueprintGacha(BlueprintGachaType.Special);
                                }
                            }
                            yield break;
                        }
                    }
                    
                    // Shown for every product that is neither timed play nor on the ticket path,
                    // including ticket rows that carry a gem or point price.
                    IfMsgBox.ShowMsgBox(data.Desc, "#sb(Alert)", UiManager.ModalOption.BlackCurtain);
                }
            }

            /// <summary>
            /// One gacha draw: returns at once if the user has no ticket of that type, shows a wait
            /// dialog around the server call, and on failure ends without a message. Results are
            /// shown in the gacha dialog and then sent out as a GeBuildingStatGacha event.
            /// </summary>
            private IEnumerator ProcessBuyBlueprintGacha(BlueprintGachaType gachaType)
            {
                // && binds tighter than ||, so this reads as (Basic and no basic ticket) or
                // (Special and no special ticket).
                if (gachaType == BlueprintGachaType.Basic && G.UserContext.User.BasicTicket == 0 ||
                    gachaType == BlueprintGachaType.Special && G.UserContext.User.SpecialTicket == 0)
                {
                    yield break;
                }

                UiManager.ShowWaitDialog(false);

                var t = G.User.BuyBlueprintGacha(gachaType);
                yield return t.WaitHandle;

                UiManager.HideWaitDialog(false);

                if (t.Exception != null)
                {
                    yield break;
                }

                var param = new IfBlueprintGachaDialog.Param
                {
                    ResultList = t.Result.Item2
                };

                yield return G.UiManager.ShowModalPrefab("Prefab/Ui/BlueprintGachaDialog", UiManager.ModalOption.BlackCurtain, param).WaitForHide();

                G.GameEventSystem.TriggerEvent(new GeBuildingStatGacha
                {
                    ResultList = t.Result.Item2
                });
            }
            
            /// <summary>
            /// Shows a rewarded ad and, in the callback passed to it, starts the purchase of the
            /// given product on the dialog.
            /// </summary>
            private void ShowNormalAds(int shopProductDataId)
            {
                G.PelvarelEsManager.DoShowRewardedAd("photo", () =>
                {
                    Parent.StartCoroutine(ProcessPurchaseByAds(shopProductDataId));
                });
            }

            /// <summary>
            /// Same follow-up as a normal purchase minus the ticket branch: a timed-play product
            /// raises its event and closes the shop, others show their description.
            /// </summary>
            private IEnumerator ProcessPurchaseByAds(int shopProductDataId)
            {
                yield return Parent.ProcessBuyShopProduct(shopProductDataId);
                Parent.Refresh();

                var data = ShopProductData.Table.TryGet(shopProductDataId);
                if (data.GameTime > 0)
                {
                    G.GameEventSystem.TriggerEvent(new GeGameTimeProductBuyPlay
                    {
                        DataId = data.Id
                    });
                    Parent.Hide();
                }
                else
                {
                    IfMsgBox.ShowMsgBox(data.Desc, "#sb(Alert)", UiManager.ModalOption.BlackCurtain);
                }
            }

            /// <summary>
            /// Same cooldown rule as the gem tab's free ad, refreshed once a second.
            /// </summary>
            private IEnumerator UpdateFreeAds()
            {
                while (true)
                {
                    var now = G.MainContext.C2S(DateTime.UtcNow);
                    var remainTime = TimeSpan.FromMinutes(GameConst.Data.FreeAdsInterval) - (now - G.UserContext.GetLastFreeAdsTime());
                    var isWatchable = remainTime.TotalSeconds < 0.5;
                    FreeAdsButton.interactable = isWatchable;
                    FreeAdsButtonImageGo.SetActive(isWatchable);
                    FreeAdsButtonText.gameObject.SetActive(!isWatchable);
                    if (!isWatchable)
                    {
                        FreeAdsButtonText.text = StringHelper.ConvertTimeSpanToString(remainTime, true, false, false);
                    }

                    yield return new WaitForSeconds(1.0f);
                }
            }

            /// <summary>
            /// Per-product ad cooldown: AdsInterval minutes minus the time since the user's stored
            /// time value for this product id, checked once a second; with under half a second left
            /// the ad button unlocks.
            /// </summary>
            private IEnumerator UpdateAdsProduct(ShopProductData data, Product product)
            {
                while (true)
                {
                    var now = G.MainContext.C2S(DateTime.UtcNow);
                    var remainTime = TimeSpan.FromMinutes(data.AdsInterval) - (now - G.UserContext.GetTimeValue(data.Id));
                    var isWatchable = remainTime.TotalSeconds < 0.5;
                    product.AdsButton.interactable = isWatchable;
                    product.AdsButtonImageGo.SetActive(isWatchable);
                    product.AdsButtonText.gameObject.SetActive(!isWatchable);
                    if (!isWatchable)
                    {
                        product.AdsButtonText.text = StringHelper.ConvertTimeSpanToString(remainTime, true, false, false);
                    }

                    yield return new WaitForSeconds(1.0f);
                }
            }
        }
        #endregion

        /// <summary>
        /// Name shadow and outline colours per grade, read by GetFontShadowColor; as public fields
        /// on the component they are serialised by Unity and set there.
        /// </summary>
        public Color NormalFontShadowColor;
        public Color RareFontShadowColor;
        public Color LegendaryFontShadowColor;
        
        /// <summary>
        /// Options from the last OnShow; null when none or another type was passed.
        /// </summary>
        private Param _param;

        /// <summary>
        /// Tab root, off and on objects, indexed by the enum value of their category; this needs
        /// ShopCategoryType values to run 0, 1, 2 and so on without gaps.
        /// </summary>
        private List<GameObject> _tabButtonRootList = new List<GameObject>();
        private List<GameObject> _tabButtonOffList = new List<GameObject>();
        private List<GameObject> _tabButtonOnList = new List<GameObject>();

        /// <summary>
        /// Badge on the Normal tab showing how many periodic products remain.
        /// </summary>
        private GameObject _shopTicketCountGo;
        private Text _shopTicketCountText;

        /// <summary>
        /// The active tab; it holds the enum's default value until OnTabButtonClick changes it.
        /// </summary>
        private ShopCategoryType _currentCategory;
        private SpecialContent _specialContent = new SpecialContent();
        private BlueprintContent _blueprintContent = new BlueprintContent();
        private AdviserContent _adviserContent = new AdviserContent();
        private GemContent _gemContent = new GemContent();
        private NormalContent _normalContent = new NormalContent();

        public override UiDialogAnchor ShowAndHideAnchor => UiDialogAnchor.RightBottom;

        /// <summary>
        /// Finds one tab under TabButtons per category, by the category's name. Only the off button
        /// gets a click handler, since a tab in its on state is already current.
        /// </summary>
        private void Awake()
        {
            var closeButton = transform.Find("CloseButton").GetComponent<Button>();
            closeButton.onClick.AddListener(OnDialogCloseButtonClick);

            var tabButtons = transform.Find("TabButtons");
            foreach (ShopCategoryType category in Enum.GetValues(typeof(ShopCategoryType)))
            {
                var tf = tabButtons.Find(category.ToString());
                var buttonOff = tf.Find("OffButton").GetComponent<Button>();
                // The lambda captures the foreach variable, which is fresh per iteration in C# 5
                // and later, so each button gets its own category.
                buttonOff.onClick.AddListener(() => { OnTabButtonClick(category); });
                var buttonOn = tf.Find("OnButton").GetComponent<Button>();
                _tabButtonRootList.Add(tf.gameObject);
                _tabButtonOffList.Add(buttonOff.gameObject);
                _tabButtonOnList.Add(buttonOn.gameObject);

                if (category == ShopCategoryType.Normal)
                {
                    _shopTicketCountGo = tf.transform.Find("TicketCount").gameObject;
                    _shopTicketCountText = _shopTicketCountGo.transform.Find("Text").GetComponent<Text>();
                }
            }
        }

        /// <summary>
        /// Inits all five contents each time the dialog opens, switches to OpenTab unless it is
        /// Special, then redraws, sets the tab buttons and the ticket badge. The inits have to come
        /// first because the tab switch and Refresh call Show on the contents.
        /// </summary>
        public override void OnShow(object param)
        {
            _param = param as Param;

            var contentsTf = transform.Find("Contents");
            // A null param gives snap town 0, which means no scrolling.
            _specialContent.Init(this, contentsTf, _param?.SnapTownDataId ?? 0);
            _blueprintContent.Init(this, contentsTf);
            _adviserContent.Init(this, contentsTf);
            _gemContent.Init(this, contentsTf);
            _normalContent.Init(this, contentsTf);

            if (_param != null)
            {
                if (_param.OpenTab != ShopCategoryType.Special)
                {
                    OnTabButtonClick(_param.OpenTab);
                }
            }

            Refresh();
            RefreshButtonState();
            UpdateTicketCount();
            
            G.PelvarelEsManager.DoShowAnnouncement("storelaunch");

            UpdateShopQuestMissions();
        }

        /// <summary>
        /// Handlers are registered while the dialog is enabled and removed on disable, so a
        /// disabled dialog does not react to purchases or value changes.
        /// </summary>
        private void OnEnable()
        {
            G.GameEventSystem.RegisterHandler(typeof(GeShopProductPurchaseCompleted), OnGeShopProductPurchaseCompleted);
            G.GameEventSystem.RegisterHandler(typeof(GeUserValueChanged), OnGeUserValueChanged);
        }
        
        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeShopProductPurchaseCompleted), OnGeShopProductPurchaseCompleted);
            G.GameEventSystem.UnregisterHandler(typeof(GeUserValueChanged), OnGeUserValueChanged);
        }

        // 에너지 구매, 에너지 프리미엄 구매시 퀘스트 갱신요청
        private void UpdateShopQuestMissions()
        {
            // Sends the quest update if any of the town mission or the three time missions has
            // type SPECKPOT; null missions are skipped, and nothing is sent otherwise.
            var townQuestMission = G.UserContext.TownQuestMission.GetMissionData();
            var timeQuestMission0 = G.UserContext.TimeQuestMission0.GetMissionData();
            var timeQuestMission1 = G.UserContext.TimeQuestMission1.GetMissionData();
            var timeQuestMission2 = G.UserContext.TimeQuestMission2.GetMissionData();

            if (townQuestMission != null && townQuestMission.Type == MissionType.SPECKPOT ||
                timeQuestMission0 != null && timeQuestMission0.Type == MissionType.SPECKPOT ||
                timeQuestMission1 != null && timeQuestMission1.Type == MissionType.SPECKPOT ||
                timeQuestMission2 != null && timeQuestMission2.Type == MissionType.SPECKPOT)
            {
                // WithNoReply sends the call without waiting for a reply, so OnShow carries on at
                // once.
                G.User.WithNoReply().UpdateShopQuest();
            }
        }

        /// <summary>
        /// A completed purchase redraws the current tab and may play the package reveal.
        /// </summary>
        private void OnGeShopProductPurchaseCompleted(IGameEvent arg)
        {
            var e = arg as GeShopProductPurchaseCompleted;
            Refresh();
            StartCoroutine(ShowShopPackageGachaDialog(e.ShopProductDataId));
        }

        private void OnGeUserValueChanged(IGameEvent arg)
        {
            UpdateTicketCount();
        }

        /// <summary>
        /// A click on the current tab is ignored; otherwise the old content is hidden first, which
        /// also stops the gem and normal tabs' cooldown coroutines, before Refresh shows the new
        /// one.
        /// </summary>
        private void OnTabButtonClick(ShopCategoryType category)
        {
            if (_currentCategory == category)
            {
                return;
            }

            switch (_currentCategory)
            {
                case ShopCategoryType.Special:
                    _specialContent.Hide();
                    break;
                case ShopCategoryType.Blueprint:
                    _blueprintContent.Hide();
                    break;
                case ShopCategoryType.Adviser:
                    _adviserContent.Hide();
                    break;
                case ShopCategoryType.Gem:
                    _gemContent.Hide();
                    break;
                case ShopCategoryType.Normal:
                    _normalContent.Hide();
                    break;
            }

            _currentCategory = category;
            Refresh();
            RefreshButtonState();
        }

        /// <summary>
        /// Shows the blueprint and adviser tabs only from TownRouteChangeableChapter on, then
        /// redraws the current content. Special and Normal rebuild their lists here, blueprint and
        /// adviser reuse their stored ids, and gem reuses the rows read in Init.
        /// </summary>
        private void Refresh()
        {
            var isAdviserShopOpen = G.UserContext.User.Chapter >= GameConst.Data.TownRouteChangeableChapter;
            
            _tabButtonRootList[(int)ShopCategoryType.Blueprint].SetActive(isAdviserShopOpen);
            _tabButtonRootList[(int)ShopCategoryType.Adviser].SetActive(isAdviserShopOpen);
            
            switch (_currentCategory)
            {
                case ShopCategoryType.Special:
                    _specialContent.RefreshSaleList();
                    _specialContent.Show();
                    break;
                case ShopCategoryType.Blueprint:
                    _blueprintContent.Show();
                    break;
                case ShopCategoryType.Adviser:
                    _adviserContent.Show();
                    break;
                case ShopCategoryType.Gem:
                    _gemContent.Show();
                    break;
                case ShopCategoryType.Normal:
                    _normalContent.RefreshSaleList();
                    _normalContent.Show();
                    break;
            }
        }

        /// <summary>
        /// Exactly one tab shows its on state: with the current category at index 2, tab 2 shows on
        /// and every other tab shows off.
        /// </summary>
        private void RefreshButtonState()
        {
            for (var i = 0; i < Enum.GetNames(typeof(ShopCategoryType)).Length; i++)
            {
                _tabButtonOffList[i].SetActive(i != (int)_currentCategory);
                _tabButtonOnList[i].SetActive(i == (int)_currentCategory);
            }
        }

        /// <summary>
        /// Grades other than Normal, Rare and Legend fall back to white.
        /// </summary>
        public Color GetFontShadowColor(TownBuildingGradeType gradeType)
        {
            switch (gradeType)
            {
                case TownBuildingGradeType.Normal: return NormalFontShadowColor;
                case TownBuildingGradeType.Rare: return RareFontShadowColor;
                case TownBuildingGradeType.Legend: return LegendaryFontShadowColor;
            }
            
            return Color.white;
        }

        /// <summary>
        /// Adviser counterpart of the building overload, using the same three colours.
        /// </summary>
        public Color GetFontShadowColor(TownPeopleGradeType gradeType)
        {
            switch (gradeType)
            {
                case TownPeopleGradeType.Normal: return NormalFontShadowColor;
                case TownPeopleGradeType.Rare: return RareFontShadowColor;
                case TownPeopleGradeType.Legend: return LegendaryFontShadowColor;
            }
            
            return Color.white;
        }
        
        /// <summary>
        /// Starts a buy on the dialog without redrawing afterwards.
        /// </summary>
        public void StartBuyShopProduct(ShopProductData data)
        {
            StartCoroutine(ProcessBuyShopProduct(data));
        }
        
        /// <summary>
        /// Not an iterator itself: the row lookup runs when this is called, and the returned
        /// coroutine ends at once if the row is null.
        /// </summary>
        public IEnumerator ProcessBuyShopProduct(int id)
        {
            var data = ShopProductData.Table.TryGet(id);
            return ProcessBuyShopProduct(data);
        }

        /// <summary>
        /// In-app purchase products go to the IAP manager and the coroutine ends without waiting.
        /// Other products are checked locally, where only ContentsOutOfDate stops the buy, then
        /// bought on the server; once the returned change set is applied, blueprint gacha results
        /// open the gacha dialog.
        /// </summary>
        public IEnumerator ProcessBuyShopProduct(ShopProductData data)
        {
            if (data == null)
            {
                yield break;
            }
            
            if (ShopProductDataUtil.IsIap(data))
            {
                G.IapManager.BuyProduct(data);
            }
            else
            {
                // 구매 상황이 가능한지 판단
                if (G.UserContext.IsPurchaseAvailable(data) == ResultCode.ContentsOutOfDate)
                {
                    yield break;
                }
            
                var t = G.User.BuyShopProduct(data.Id);
                yield return t.WaitHandle;

                if (t.Exception != null)
                {
                    var re = t.Exception as ResultException;
                    if (re != null)
                    {
                        yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                    }

                    yield break;
                }

                // Waiting here means callers that Refresh after this coroutine see the updated
                // user state.
                yield return G.WaitForUserContextChanged(t.Result.Item1);
                
                var blueprintGachaResultList = t.Result.Item2;
                // Gacha results are shown only while the blueprint tab is current and only when
                // the list is non-empty.
                if (_currentCategory == ShopCategoryType.Blueprint && blueprintGachaResultList != null && blueprintGachaResultList.Count > 0)
                {
                    var param = new IfBlueprintGachaDialog.Param
                    {
                        ResultList = t.Result.Item2,
                    };

                    yield return G.UiManager.ShowModalPrefab("Prefab/Ui/BlueprintGachaDialog", UiManager.ModalOption.BlackCurtain, param).WaitForHide();
                }
            }
        }

        /// <summary>
        /// Plays the package reveal for a Special product, and only while the special tab is
        /// current; other categories or unknown ids end at once.
        /// </summary>
        public IEnumerator ShowShopPackageGachaDialog(int shopProductDataId) // #232 패키지 상품 구매 시 획득 연출
        {
            var data = ShopProductData.Table.TryGet(shopProductDataId);
            if (data == null || data.Category != ShopCategoryType.Special || _currentCategory != ShopCategoryType.Special)
            {
                yield break;
            }

            var param = new IfShopPackageGachaDialog.Param
            {
                DataId = shopProductDataId,
            };

            yield return G.UiManager.ShowModalPrefab("Prefab/Ui/ShopPackageGachaDialog", UiManager.ModalOption.BlackCurtain, param).WaitForHide();
        }

        /// <summary>
        /// Shows the free-gem rewarded ad and, in the callback passed to it, claims the reward with
        /// the effect starting at fxStartPos.
        /// </summary>
        public void ShowFreeAds(Vector3 fxStartPos)
        {
            G.PelvarelEsManager.DoShowRewardedAd("freegem", () =>
            {
                StartCoroutine(ProcessGiveFreeAdsReward(fxStartPos));
            });
        }

        /// <summary>
        /// Claims the reward behind a wait dialog and shows any result error, then plays one gem
        /// effect per rewarded gem 0.1 s apart and ends with an alert naming the amount; with
        /// FreeAdsGem 10 the effects take about one second.
        /// </summary>
        private IEnumerator ProcessGiveFreeAdsReward(Vector3 fxStartPos)
        {
            UiManager.ShowWaitDialog(false);
            var t = G.User.GiveFreeAdsReward();
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (t.Exception != null)
            {
                var re = t.Exception as ResultException;
                if (re != null)
                {
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                }
            }

            yield return new WaitForSeconds(0.5f);
            
            for (int i = 0; i < GameConst.Data.FreeAdsGem; i++)
            {
                IfAsset.PlayGemFx(fxStartPos, 1.0f);
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitForSeconds(0.5f);
            IfMsgBox.ShowMsgBox(StringBagHelper.Translate("#sb(FreeGemRewarded_d)", GameConst.Data.FreeAdsGem), "#sb(Alert)", UiManager.ModalOption.None);
        }

        /// <summary>
        /// Hides the Normal tab badge when no periodic products remain, else shows the remaining
        /// count.
        /// </summary>
        private void UpdateTicketCount()
        {
            var remainCount = ShopProductDataUtil.GetShopPeriodicProductRemainCount();
            if (remainCount <= 0)
            {
                _shopTicketCountGo.SetActive(false);
                return;
            }
            
            _shopTicketCountGo.SetActive(true);
            _shopTicketCountText.text = remainCount.ToString();
        }


        /// <summary>
        /// Public tab switch with the same rules as a tab click, including ignoring the current
        /// tab.
        /// </summary>
        public void ChangeCategory(ShopCategoryType category)
        {
            OnTabButtonClick(category);
        }
    }
}
