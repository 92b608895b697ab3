/*
 * Shows one special shop product as a row inside its parent special content. Awake caches the
 * child widgets by fixed path and wires both buttons. Init fills the widgets from a
 * ShopProductData and records the parent. Hide deactivates the row and drops the data. Purchases,
 * whether from the row's button or confirmed in the detail dialog, are passed to the parent along
 * with the stored data.
 */
using System;
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfShopDialogSpecialItem : MonoBehaviour
    {
        public TextLocalizer NameText { get; set; }
        public Image ProductImage { get; set; }
        public TextLocalizer DescText { get; set; }
        public Button PurchaseButton { get; set; }
        public Text PriceText { get; set; }
        public Button DetailButton { get; set; }
        public IfShopDialog.SpecialContent Parent { get; private set; }

        /// <summary>
        /// Set by Init and cleared by Hide; purchase clicks are ignored while it is null.
        /// </summary>
        private ShopProductData _data;

        void Awake()
        {
            NameText = transform.Find("Name/Text").GetComponent<TextLocalizer>();
            ProductImage = transform.Find("ProductImage").GetComponent<Image>();
            DescText = transform.Find("Desc/Text").GetComponent<TextLocalizer>();
            PurchaseButton = transform.Find("PurchaseButton").GetComponent<Button>();
            PriceText = transform.Find("PurchaseButton/PriceText").GetComponent<Text>();
            DetailButton = transform.Find("DetailButton").GetComponent<Button>();

            PurchaseButton.onClick.AddListener(() => OnPurchaseButtonClick());
            DetailButton.onClick.AddListener(() => OnDetailButtonClick());
        }

        public void Init(IfShopDialog.SpecialContent parent, ShopProductData data)
        {
            Parent = parent;
            _data = data;
            // Reactivates the row in case an earlier Hide turned it off.
            gameObject.SetActive(true);

            NameText.Text = data.Name;
            ProductImage.gameObject.SetActive(true);
            ProductImage.sprite = G.ResourceManager.Load<Sprite>(data.ImagePath);
            ProductImage.SetNativeSize();

            // The same converted time feeds both the description and the availability check, so
            // both judge the product at one instant.
            var now = G.MainContext.C2S(DateTime.UtcNow);
            DescText.Text = ShopProductDataUtil.GetProductDescription(data, G.UserContext, now);

            PurchaseButton.gameObject.SetActive(true);
            // The button stays visible but is clickable only when the availability check returns
            // ResultCode.Success.
            PurchaseButton.interactable = G.UserContext.IsPurchaseAvailable(data, now) == ResultCode.Success;
            PriceText.text = ShopProductDataUtil.GetPriceText(data);
        }

        public void Hide()
        {
            _data = null;
            gameObject.SetActive(false);
        }

        private void OnPurchaseButtonClick()
        {
            if (_data != null)
            {
                Parent.OnPurchaseButtonClick(_data);
            }
        }

        private void OnDetailButtonClick()
        {
            var param = new IfShopDetailDialog.Param { DataId = _data.Id };
            // Special-category products with a nonzero TownDataId open the package detail prefab;
            // every other product opens the plain detail dialog.
            var prefabPath = _data.Category == ShopCategoryType.Special && _data.TownDataId != 0 ?
                "Prefab/Ui/ShopDetailPackageDialog" :
                "Prefab/Ui/ShopDetailDialog"; 
            var dialogHandle = G.UiManager.ShowModalPrefab(prefabPath, UiManager.ModalOption.BlackCurtain, param);
            // A non-null return value from the detail dialog counts as a purchase request and goes
            // through the same null-guarded path as the row's own button.
            dialogHandle.Hidden += (dlg, returnValue) =>
            {
                if (returnValue != null)
                {
                    OnPurchaseButtonClick();
                }
            };
        }

        public void UpdateProduct()
        {
            if (_data == null)
            {
                return;
            }
        }
    }
}
