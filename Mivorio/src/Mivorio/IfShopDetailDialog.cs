/*
 * Displays one shop product's name, price and bundled rewards in a dialog. Awake finds the child
 * widgets by name and wires the buttons. OnShow looks up the product by the id in its Param, fills
 * the texts, adds one package item slot per reward field with a positive value, then calls Refresh
 * to display them. OnEnable passes enabling on to the slots already created.
 */
using System;
using System.Collections.Generic;
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfShopDetailDialog : UiDialog
    {
        public class Param
        {
            public int DataId { get; set; }
        }

        /// <summary>
        /// Holds the parameter from the latest OnShow call; it is null if OnShow received something
        /// other than a Param.
        /// </summary>
        Param _param;
        TextLocalizer _nameText;
        Transform _contentTf;
        Text _priceText;

        /// <summary>
        /// Filled by AddSlotData in the order OnShow checks the reward fields; Refresh and OnEnable
        /// walk this list.
        /// </summary>
        List<ShopPackageItemSlot> _packageItemSlots = new List<ShopPackageItemSlot>();

        /// <summary>
        /// The children are found by name, so renaming CloseButton, NameText, Content or
        /// PurchaseButton in the prefab breaks these lookups.
        /// </summary>
        void Awake()
        {
            base.transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);
            _nameText = base.transform.Find("NameText").GetComponent<TextLocalizer>();
            _contentTf = base.transform.Find("Content");

            var purchaseButton = base.transform.Find("PurchaseButton").GetComponent<Button>();
            // The purchase button only hides the dialog here; its label Text is reused below to
            // show the price.
            purchaseButton.onClick.AddListener(() =>
            {
                Hide(true);
            });
            _priceText = purchaseButton.GetComponentInChildren<Text>();
        }

        void OnEnable()
        {
            foreach (var e in _packageItemSlots)
            {
                e.OnEnable();
            }
        }

        public override void OnShow(object param)
        {
            _param = param as Param;

            var data = ShopProductData.Table.TryGet(_param.DataId);
            _nameText.Text = data.Name;
            _priceText.text = ShopProductDataUtil.GetPriceText(data);
            
            // Currency-like rewards pass data id 0. For example, Gem 100 and TownBuildingDataId0 5
            // with count 2 give two slots: Gem (0, 100), then Blueprint (5, 2).
            if (data.Gem > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.Gem, 0, data.Gem);
            }
            
            if (data.Point > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.Point, 0, data.Point);
            }
            
            if (data.BasicTicket > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.BasicTicket, 0, data.BasicTicket);
            }
            
            if (data.SpecialTicket > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.SpecialTicket, 0, data.SpecialTicket);
            }

            if (data.TownBuildingDataId0 > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.Blueprint, data.TownBuildingDataId0, data.TownBuildingCount0);
            }
            
            if (data.TownBuildingDataId1 > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.Blueprint, data.TownBuildingDataId1, data.TownBuildingCount1);
            }
            
            if (data.TownBuildingDataId2 > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.Blueprint, data.TownBuildingDataId2, data.TownBuildingCount2);
            }

            if (data.AdviserDataId0 > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.Adviser, data.AdviserDataId0, data.AdviserCount0);
            }
            
            if (data.AdviserDataId1 > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.Adviser, data.AdviserDataId1, data.AdviserCount1);
            }
            
            if (data.AdviserDataId2 > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.Adviser, data.AdviserDataId2, data.AdviserCount2);
            }

            // A town reward has no count field, so its count is fixed at 1.
            if (data.TownDataId > 0)
            {
                AddSlotData(ShopPackageItemSlot.ItemType.Town, data.TownDataId, 1);
            }

            Refresh();
        }

        /// <summary>
        /// Instantiates the item prefab under Content and pairs its transform with the slot data;
        /// nothing is displayed until Refresh runs.
        /// </summary>
        void AddSlotData(ShopPackageItemSlot.ItemType type, int dataId, int count)
        {
            _packageItemSlots.Add(new ShopPackageItemSlot()
            {
                Tf = G.ResourceManager.Instantiate("Prefab/Ui/ShopDetailDialogPackageItem", _contentTf).transform,
                SlotData = new ShopPackageItemSlot.Data()
                {
                    Type = type,
                    DataId = dataId,
                    Count = count,
                },
            });
        }

        /// <summary>
        /// Calls Show and then ShowGacha on each slot, in list order.
        /// </summary>
        void Refresh()
        {
            foreach (var e in _packageItemSlots)
            {
                e.Show();
                e.ShowGacha();
            }
        }
    }
}
