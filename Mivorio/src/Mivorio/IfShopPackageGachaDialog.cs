/*
 * Plays the reveal of a package product's contents. OnShow looks up the product by id, creates one
 * item slot per nonzero reward field, and starts the Play coroutine. Play hides the buttons, pops
 * the slots in one at a time, then plays confetti and shows the OK button. Update watches the
 * modal count recorded once the reveal starts and hides this dialog when that count changes. Hide
 * resets the count so the check stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfShopPackageGachaDialog : UiDialog
    {
        public class Param
        {
            public int DataId { get; set; }
        }

        private Param _param;
        private Transform _itemsTf;
        private Transform _buttonRoot;
        /// <summary>
        /// Modal count recorded by Play after its first wait. Zero turns the watch in Update off,
        /// which also happens if the recorded count itself is zero.
        /// </summary>
        private int _modalCount;

        private List<ShopPackageItemSlot> _packageItemSlots = new List<ShopPackageItemSlot>();

        void Awake()
        {
            _itemsTf = transform.Find("Items");
            _buttonRoot = transform.Find("ButtonRoot");

            _buttonRoot.Find("OkButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);
        }

        public override void OnShow(object param)
        {
            _param = param as Param;

            // Slots are added in a fixed order: gem, point, basic and special tickets, up to three
            // blueprints, up to three advisers, then the town. Currency slots use data id 0, and
            // the town always counts 1.
            var info = ShopProductData.Table.TryGet(_param.DataId);
            if (info.Gem > 0) AddSlotData(ShopPackageItemSlot.ItemType.Gem, 0, info.Gem);
            if (info.Point > 0) AddSlotData(ShopPackageItemSlot.ItemType.Point, 0, info.Point);
            if (info.BasicTicket > 0) AddSlotData(ShopPackageItemSlot.ItemType.BasicTicket, 0, info.BasicTicket);
            if (info.SpecialTicket > 0) AddSlotData(ShopPackageItemSlot.ItemType.SpecialTicket, 0, info.SpecialTicket);
            if (info.TownBuildingDataId0 > 0) AddSlotData(ShopPackageItemSlot.ItemType.Blueprint, info.TownBuildingDataId0, info.TownBuildingCount0);
            if (info.TownBuildingDataId1 > 0) AddSlotData(ShopPackageItemSlot.ItemType.Blueprint, info.TownBuildingDataId1, info.TownBuildingCount1);
            if (info.TownBuildingDataId2 > 0) AddSlotData(ShopPackageItemSlot.ItemType.Blueprint, info.TownBuildingDataId2, info.TownBuildingCount2);
            if (info.AdviserDataId0 > 0) AddSlotData(ShopPackageItemSlot.ItemType.Adviser, info.AdviserDataId0, info.AdviserCount0);
            if (info.AdviserDataId1 > 0) AddSlotData(ShopPackageItemSlot.ItemType.Adviser, info.AdviserDataId1, info.AdviserCount1);
            if (info.AdviserDataId2 > 0) AddSlotData(ShopPackageItemSlot.ItemType.Adviser, info.AdviserDataId2, info.AdviserCount2);
            if (info.TownDataId > 0) AddSlotData(ShopPackageItemSlot.ItemType.Town, info.TownDataId, 1);

            StartCoroutine(Play());
        }

        public override void Hide(object returnValue = null)
        {
            _modalCount = 0;
            base.Hide(returnValue);
        }

        void Update()
        {
            // Example: if Play recorded 2 and another modal opens to make 3, or this one closes to
            // leave 1, the dialog hides.
            if (_modalCount != 0 && _modalCount != G.UiManager.GetModalCount())
            {
                Hide();
            }
        }

        private void AddSlotData(ShopPackageItemSlot.ItemType type, int dataId, int count)
        {
            _packageItemSlots.Add(new ShopPackageItemSlot
            {
                Tf = G.ResourceManager.Instantiate("Prefab/Ui/ShopDetailDialogPackageItem", _itemsTf).transform,
                SlotData = new ShopPackageItemSlot.Data
                {
                    Type = type,
                    DataId = dataId,
                    Count = count
                }
            });
        }

        private IEnumerator Play()
        {
            // Buttons and slots start hidden, the slots at scale zero, so the reveal below can
            // grow them in.
            TweenHelper.PlayHide(_buttonRoot, true);
            foreach (var slot in _packageItemSlots)
            {
                slot.Tf.localScale = Vector3.zero;
            }

            yield return new WaitForSeconds(0.5f);

            _modalCount = G.UiManager.GetModalCount();

            foreach (var slot in _packageItemSlots)
            {
                // Slots are revealed strictly one after another; each waits for the previous
                // slot's full sequence.
                yield return ShowEachSlot(slot);
            }
            
            var fx = G.ResourceManager.Instantiate("Prefab/Fx/Confetti_01", transform);
            G.UiManager.AdjustUiFx(fx.transform, -5);
            G.SoundManager.PlaySfx("Sound/Sfx/GachaOpen2");
            yield return new WaitForSeconds(0.4f);

            TweenHelper.PlayShow(_buttonRoot);
        }

        private IEnumerator ShowEachSlot(ShopPackageItemSlot slot)
        {
            {
                var fx = Pooled.SpawnFx("SmokeDust", slot.Tf);
                G.UiManager.AdjustUiFx(fx, 1);
            }

            G.SoundManager.PlaySfx("Sound/Sfx/Pop");
            slot.Show();

            // Grows the slot to full size over 0.4 seconds with a bounce, after a 0.05 second
            // delay, and waits for it to finish.
            yield return slot.Tf.DOScale(1f, 0.4f).SetEase(Ease.OutBounce).SetDelay(0.05f).WaitForCompletion();

            // ShowGacha returns a delay. When it is positive, the Idea sound plays 0.2 seconds
            // before that delay ends: for example, 1.0 gives a 0.8 second wait, then the sound,
            // then 0.2 seconds more.
            float gachaDelay = slot.ShowGacha();
            if (gachaDelay > 0f)
            {
                yield return new WaitForSeconds(gachaDelay - 0.2f);
                G.SoundManager.PlaySfx("Sound/Sfx/Idea");
                yield return new WaitForSeconds(0.2f);
            }

            yield return new WaitForSeconds(0.1f);
        }
    }
}
