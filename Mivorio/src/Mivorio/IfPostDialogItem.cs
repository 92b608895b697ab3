/*
 * Draws one row of the post list, either a promotion announcement or a claimable gift, from an
 * integer index supplied by the pooled scroll list. Setup reads the index at its Placement and
 * fetches the entry from the parent IfPostDialog's PromotionDataList or GiftIdList. It then turns
 * on only the matching section. Rows are reused, so each Setup overwrites the fields of its
 * section, and the buttons read those fields when clicked. The detail button opens the promotion's
 * link, and the reward button hands the gift id back to the parent dialog.
 */
using System;
using System.Collections.Generic;
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfPostDialogItem : PooledScrollRectElement
    {
        // Variables

        private GameObject _gmPostGo;
        private TextLocalizer _gmPostTitleText;
        private TextLocalizer _gmPostTimeText;
        private TextLocalizer _gmPostMessageText;
        private Image _gmPostPortraitImage;
        private Button _gmPostDetailButton;

        private GameObject _giftPostGo;
        private TextLocalizer _giftPostTitleText;
        private TextLocalizer _giftPostTimeText;
        private TextLocalizer _giftPostMessageText;
        private Image _giftPostPortraitImage;
        private Image _giftPostRewardImage;
        private Text _giftPostRewardValueText;
        private Button _giftPostRewardButton;

        /// <summary>
        /// Set again on every Setup from the parent object passed by the pooled list; the reward
        /// button calls back into it.
        /// </summary>
        private IfPostDialog _parent;
        /// <summary>
        /// Setup refreshes only the field of the active section, so the other may still hold an
        /// older row's value. Its button sits under an inactive object, though, and gets no clicks.
        /// </summary>
        private long _giftId;
        private FePromotion.ParamData _promotionData;

        // Unity methods

        /// <summary>
        /// Unity calls 'Awake' method automatically.
        /// </summary>
        private void Awake()
        {
            _gmPostGo = transform.Find("GmPost").gameObject;
            _gmPostTitleText = _gmPostGo.transform.Find("Info/TitleText").GetComponent<TextLocalizer>();
            _gmPostTimeText = _gmPostGo.transform.Find("Info/TimeText").GetComponent<TextLocalizer>();
            _gmPostMessageText = _gmPostGo.transform.Find("MessageText").GetComponent<TextLocalizer>();
            _gmPostPortraitImage = _gmPostGo.transform.Find("Portrait/Image").GetComponent<Image>();
            _gmPostDetailButton = _gmPostGo.transform.Find("DetailButton").GetComponent<Button>();
            _gmPostDetailButton.onClick.AddListener(OnGmPostDetailButtonClick);

            _giftPostGo = transform.Find("GiftPost").gameObject;
            _giftPostTitleText = _giftPostGo.transform.Find("Info/TitleText").GetComponent<TextLocalizer>();
            _giftPostTimeText = _giftPostGo.transform.Find("Info/TimeText").GetComponent<TextLocalizer>();
            _giftPostMessageText = _giftPostGo.transform.Find("MessageText").GetComponent<TextLocalizer>();
            _giftPostPortraitImage = _giftPostGo.transform.Find("Portrait/Image").GetComponent<Image>();
            _giftPostRewardImage = _giftPostGo.transform.Find("RewardBox/Image").GetComponent<Image>();
            _giftPostRewardValueText = _giftPostGo.transform.Find("RewardBox/ValueText").GetComponent<Text>();
            _giftPostRewardButton = _giftPostGo.transform.Find("RewardButton").GetComponent<Button>();
            _giftPostRewardButton.onClick.AddListener(OnGiftPostRewardButtonClick);
        }

        protected override void Setup(List<int> dataList, object parent)
        {
            _parent = parent as IfPostDialog;

            // Placement is this element's slot in the list data. Negative values are promotions
            // and zero or above are gifts, as written by IfPostDialog.Refresh.
            int index = dataList[Placement];
            if (index < 0)
            {
                // Undoes the negative encoding: -1 reads promotion 0 and -3 reads promotion 2.
                _promotionData = _parent.PromotionDataList[-(index + 1)];

                bool isGift = false;
                _gmPostGo.SetActive(!isGift);
                _giftPostGo.SetActive(isGift);

                // The remaining time is clamped at zero, so a promotion past its EndTime shows
                // zero rather than a negative span.
                var remainingTimeSpan = _promotionData.EndTime - DateTime.UtcNow;
                if (remainingTimeSpan < TimeSpan.Zero) remainingTimeSpan = TimeSpan.Zero;
                _gmPostTitleText.Text = _promotionData.Title;
                _gmPostTimeText.Text = StringBagHelper.Translate("#sb(RemainDate_s)", StringHelper.ConvertTimeSpanToString(remainingTimeSpan));
                _gmPostMessageText.Text = _promotionData.Message;
                _gmPostPortraitImage.sprite = G.ResourceManager.Load<Sprite>(_promotionData.Icon);
            }
            else
            {
                _giftId = _parent.GiftIdList[index];
                // The id must still be a key of G.UserContext.Gifts, because the dictionary is
                // indexed directly.
                var gift = G.UserContext.Gifts[_giftId];

                bool isGift = true;
                _gmPostGo.SetActive(!isGift);
                _giftPostGo.SetActive(isGift);

                // A gift expires at RegDate plus UcGift.ExpirationPeriod, the same window
                // IfPostDialog filters on. If the period were 7 days, a gift registered 5 days ago
                // would show 2 days left.
                var remainingTimeSpan = gift.RegDate + UcGift.ExpirationPeriod - DateTime.UtcNow;
                if (remainingTimeSpan < TimeSpan.Zero) remainingTimeSpan = TimeSpan.Zero;
                _giftPostTitleText.Text = gift.Msg0;
                _giftPostTimeText.Text = StringBagHelper.Translate("#sb(RemainDate_s)", StringHelper.ConvertTimeSpanToString(remainingTimeSpan));
                _giftPostMessageText.Text = gift.Msg1;
                _giftPostPortraitImage.sprite = G.ResourceManager.Load<Sprite>(gift.Icon);

                string giftRewardIconPath = string.Empty;
                // The reward icon follows the gift type; a type not listed here keeps string.Empty
                // as its path.
                if (gift.Type == (byte)GiftType.Gold)
                {
                    giftRewardIconPath = "Texture/Ui/IC_Gold";
                }
                else if (gift.Type == (byte)GiftType.Gem)
                {
                    giftRewardIconPath = "Texture/Ui/IC_jewel";
                }
                else if (gift.Type == (byte)GiftType.Point)
                {
                    giftRewardIconPath = "Texture/Ui/IC_Heart";
                }
                else if (gift.Type == (byte)GiftType.BasicTicket)
                {
                    giftRewardIconPath = "Texture/Ui/IC_BasicTicket";
                }
                else if (gift.Type == (byte)GiftType.SpecialTicket)
                {
                    giftRewardIconPath = "Texture/Ui/IC_SpecialTicket";
                }
                _giftPostRewardImage.sprite = G.ResourceManager.Load<Sprite>(giftRewardIconPath);
                // The reward amount is the gift's Value shown as a plain number.
                _giftPostRewardValueText.text = gift.Value.ToString();
            }
        }

        private void OnGmPostDetailButtonClick()
        {
            // Opens the link of the promotion drawn by the last Setup.
            Application.OpenURL(_promotionData.ExternalLink);
        }

        private void OnGiftPostRewardButtonClick()
        {
            // The claim runs on the parent dialog, which refreshes the whole list afterwards.
            _parent.StartProcessRewardGift(_giftId);
        }
    }
}
