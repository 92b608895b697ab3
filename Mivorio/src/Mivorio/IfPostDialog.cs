/*
 * Lists announcements from active promotion fun events together with unexpired gifts in one pooled
 * scroll list, and lets the player claim one gift or all of them. OnShow builds a fresh
 * PooledScrollRect and starts a loop that calls Refresh every 30 seconds. Refresh writes
 * promotions as negative indices and gifts as non-negative ones into the list data. Each
 * IfPostDialogItem decodes its index against the public PromotionDataList and GiftIdList. Claims
 * run as coroutines that show a wait dialog, report ResultException codes in a message box, and
 * refresh on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Akka.Interfaced;
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfPostDialog : UiDialog
    {
        // Variables

        public IfPostDialogItem ChildItem;

        private ScrollRect _scrollRect;
        private PooledScrollRect _pooledScrollRect;
        private TableLayoutGroup _tableLayoutGroup;
        private GameObject _emptyText;

        /// <summary>
        /// Item rows read these lists when they decode their index, so they are replaced together
        /// with the scroll list data in Refresh.
        /// </summary>
        public List<FePromotion.ParamData> PromotionDataList = new List<FePromotion.ParamData>();
        public List<long> GiftIdList = new List<long>();

        // Properties

        public override UiDialogAnchor ShowAndHideAnchor
        {
            get { return UiDialogAnchor.RightTop; }
        }

        // Unity methods

        /// <summary>
        /// Unity calls 'Awake' method automatically.
        /// </summary>
        private void Awake()
        {
            // Register callbacks
            transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);

            _scrollRect = transform.Find("PostList").GetComponent<ScrollRect>();
            _tableLayoutGroup = _scrollRect.content.GetComponent<TableLayoutGroup>();

            var allGetButton = transform.Find("AllGetButton").GetComponent<Button>();
            allGetButton.onClick.AddListener(OnAllGetButtonClick);

            _emptyText = transform.Find("EmptyText").gameObject;
        }

        public override void OnShow(object param)
        {
            _pooledScrollRect = new PooledScrollRect(this, _scrollRect, _tableLayoutGroup);
            _pooledScrollRect.ListData = new List<int>();
            // Row height is taken from the first entry of the table layout's ColumnHeights.
            _pooledScrollRect.ElementSize = _tableLayoutGroup.ColumnHeights[0];
            _pooledScrollRect.Spacing = _tableLayoutGroup.RowSpacing;
            _pooledScrollRect.Template = ChildItem;
            _pooledScrollRect.Setup();

            Refresh();

            StartCoroutine(ProcessUpdate());
        }

        public void Refresh()
        {
            // Promotion data is gathered and the current promotions are marked seen on every
            // refresh, including the periodic ones.
            List<IFunEventAffector> fes = G.MainContext.GetFunEventAffectors(typeof(FePromotion));
            List<FePromotion.ParamData> promotionDataList = fes
                .Select(e => (e as FePromotion.Affector).GetParamData()).ToList();
            G.MainContext.SetCurrentFePromotionSeen();

            // A gift counts as live while its RegDate lies within UcGift.ExpirationPeriod of now.
            // Live gifts are sorted by RegDate, oldest first, so the soonest to expire come first.
            var minRegDate = DateTime.UtcNow - UcGift.ExpirationPeriod;
            var giftIdList = G.UserContext.Gifts
                .Where(v => v.Value.RegDate > minRegDate)
                .OrderBy(v => v.Value.RegDate)
                .Select(v => v.Key)
                .ToList();

            // The empty notice depends on both sources, so it shows only when there are neither
            // promotions nor live gifts.
            if ((giftIdList.Count + promotionDataList.Count) == 0)
            {
                _emptyText.SetActive(true);
            }
            else
            {
                _emptyText.SetActive(false);
            }

            // The pooled list is left alone when both new lists match the stored ones element by
            // element, so the 30-second loop rebuilds it only when content changed.
            if (giftIdList.SequenceEqual(GiftIdList) &&
                promotionDataList.SequenceEqual(PromotionDataList))
            {
                return;
            }

            PromotionDataList = promotionDataList;
            GiftIdList = giftIdList;

            // Promotions map to -1..-N and gifts to 0..M-1, with promotions listed first. With 2
            // promotions and 3 gifts the data is [-1, -2, 0, 1, 2]; a row decodes -2 as promotion
            // 1 and 2 as gift 2.
            var announcementIndexList = Enumerable.Range(1, PromotionDataList.Count).Select(v => -v);
            var messageIndexList = Enumerable.Range(0, GiftIdList.Count);
            var refreshList = announcementIndexList.Concat(messageIndexList).ToList();

            _pooledScrollRect.ListData = refreshList;
            _pooledScrollRect.Refresh();
        }

        private void OnAllGetButtonClick()
        {
            StartCoroutine(ProcessRewardGiftAll());
        }

        /// <summary>
        /// A row's reward button calls this with the gift id it shows.
        /// </summary>
        public void StartProcessRewardGift(long giftId)
        {
            StartCoroutine(ProcessRewardGift(giftId));
        }

        private IEnumerator ProcessUpdate()
        {
            while (true)
            {
                // The loop has no exit of its own and runs until the coroutine is stopped, so
                // expiry and new gifts appear within 30 seconds.
                yield return new WaitForSeconds(30);
                Refresh();
            }
        }

        private IEnumerator ProcessRewardGift(long giftId)
        {
            UiManager.ShowWaitDialog();
            Task<int> t = G.User.RewardGift(giftId);
            yield return t.WaitHandle;

            UiManager.HideWaitDialog();

            // Only ResultException failures reach the player; any failure ends the coroutine
            // without a refresh.
            if (t.Exception != null)
            {
                var re = t.Exception as ResultException;
                if (re != null)
                {
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                }
                yield break;
            }

            Debug.Log("ProcessRewardGift");

            // Refresh rereads G.UserContext.Gifts and redraws the list after the claim.
            Refresh();
        }

        private IEnumerator ProcessRewardGiftAll()
        {
            UiManager.ShowWaitDialog();
            Task<int> t = G.User.RewardGiftAll();
            yield return t.WaitHandle;

            UiManager.HideWaitDialog();

            if (t.Exception != null)
            {
                var re = t.Exception as ResultException;
                if (re != null)
                {
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                }
                yield break;
            }

            Debug.Log("ProcessRewardGiftAll");

            // The same refresh follows a claim of all gifts.
            Refresh();
        }
    }
}
