/*
 * Shows a finished mini game's result, taken from the MiniGameResult passed to OnShow, and
 * animates it with DOTween. After one second the score counts up from 0, then the high-score line
 * and the rank scale in, followed by a high-score tag for a new best. Reward rows for gems and two
 * ticket kinds are spawned from detached templates with staggered delays, with bonus rows only for
 * positive counts. The adviser's result animation finally reveals the close button.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Domain;

namespace Mivorio
{
    public class IfMiniGameResultDialog : UiDialog
    {
        MiniGameResult _result;
        Button _close;
        TextLocalizer _rank;
        TextLocalizer _score;
        TextLocalizer _highScore;
        Transform _item;
        Transform _bonusItem;
        Transform _items;
        Transform _highScoreTag;
        Transform _adviser;

        MainContext.MiniGameContext MiniGameContext { get { return G.MainContext.CurrentMiniGameContext; } }

        MiniGameData MiniGameData { get { return MiniGameData.Table.TryGet(MiniGameContext.DataId); } }

        public override void OnShow(object param)
        {
            base.OnShow(param);

            _result = (MiniGameResult)param;

            _rank = transform.FindChildDeep("Rank").GetComponent<TextLocalizer>();
            // The rank text is shown only for ranks 1 to 99; 0, or 100 and above, leaves it empty.
            _rank.Text = (_result.Rank > 0 && _result.Rank < 100) ? StringBagHelper.Translate("#sb(Rank_d)", _result.Rank) : string.Empty;

            _score = transform.FindChildDeep("Score").GetComponent<TextLocalizer>();
            _score.Text = _result.Score.ToString("N0");

            _highScore = transform.FindChildDeep("HighScore").GetComponent<TextLocalizer>();
            _highScore.Text = StringBagHelper.Translate("#sb(HighScore_d)", _result.HighScore.ToString("N0"));

            _item = transform.FindChildDeep("Item");
            // The Item and BonusItem templates are detached and hidden so only their pooled copies
            // appear under Items.
            _item.SetParent(null, false);
            _item.hideFlags = HideFlags.HideInHierarchy;
            _item.gameObject.SetActive(false);

            _bonusItem = transform.FindChildDeep("BonusItem");
            _bonusItem.SetParent(null, false);
            _bonusItem.hideFlags = HideFlags.HideInHierarchy;
            _bonusItem.gameObject.SetActive(false);

            _items = transform.FindChildDeep("Items");
            _highScoreTag = transform.FindChildDeep("HighScoreTag");
            _highScoreTag.gameObject.SetActive(_result.IsHighScore);

            _adviser = transform.FindChildDeep("Adviser");

            _close = transform.FindChildDeep("CloseButton").GetComponent<Button>();
            _close.onClick.AddListener(OnCloseButtonClick);

            #region 演出

            // tv is the tween's start value of 0. The setter writes Score times the progress, so a
            // score of 1,000 shows about 500 halfway through the one-second count.
            float tv = 0.0f;
            _score.Text = string.Empty;

            // These elements start at zero scale. The sequence scales them to full size, except
            // the close button, which the adviser callback reveals.
            _rank.transform.localScale = Vector3.zero;
            _highScore.transform.localScale = Vector3.zero;
            _highScoreTag.transform.localScale = Vector3.zero;
            _close.transform.localScale = Vector3.zero;

            G.SoundManager.PlaySfx("Sound/SfxMiniGame01/End");

            DOTween.Sequence()
                .AppendInterval(1.0f)
                .AppendCallback(() => {
                    G.SoundManager.PlaySfx("Sound/SfxMiniGame/Score");
                })
                .Append(DOTween.To(
                    () => { return tv; }, 
                    (v) => { _score.Text = MathfZ.RoundToInt(_result.Score * v).ToString("N0"); },
                    1.0f, 
                    1.0f))
                .Append(_highScore.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCubic))
                .Append(_rank.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCubic))
                .OnComplete(() => {
                    if (_result.IsHighScore)
                    {
                        _highScoreTag.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCubic);
                        G.SoundManager.PlaySfx("Sound/SfxMiniGame/HighScore");
                    }
                });

            // Delay timeline: the item rows start at 2.9, 3.2 and 3.5 seconds, the bonus rows
            // together at 4.1, and the adviser's result animation at 4.7.
            float interval = 2.9f;

            InitItem("Texture/Ui/IC_jewel", _result.Gem, interval);
            InitItem("Texture/Ui/IC_BasicTicket", _result.BasicTicket, interval += 0.3f);
            InitItem("Texture/Ui/IC_SpecialTicket", _result.SpecialTicket, interval += 0.3f);

            interval += 0.6f;

            InitBonusItem("Texture/Ui/IC_jewel", _result.BonusGem, interval);
            InitBonusItem("Texture/Ui/IC_BasicTicket", _result.BonusBasicTicket, interval);
            InitBonusItem("Texture/Ui/IC_SpecialTicket", _result.BonusSpecialTicket, interval);

            interval += 0.6f;

            // The adviser prefab from the game's AdviserPath is created under the Adviser anchor.
            // Its completion callback is the only place the close button is revealed.
            GameObject adviser = G.ResourceManager.Instantiate(MiniGameData.AdviserPath, _adviser);
            adviser.GetComponent<IfMiniGameAdviser>().PlayResultAnimation(interval, () => {
                _close.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCubic);
                });

            #endregion
        }

        /// <summary>
        /// Spawns one reward row, shown even for a zero count, which dims the icon to 30% alpha.
        /// After the delay the icon turns from edge-on to flat in 0.3 seconds. The count then rises
        /// over 0.5 seconds, so 20 shows 10 halfway.
        /// </summary>
        void InitItem(string spritePath, int count, float interval)
        {
            Transform item = Pooled.Spawn("Ui", _item, _items);
            item.gameObject.SetActive(true);

            Image icon = item.FindChildDeep("Image").GetComponent<Image>();
            icon.sprite = G.ResourceManager.Load<Sprite>(spritePath);
            icon.color = icon.color.SetAlpha(count > 0 ? 1.0f : 0.3f);

            Text countText = item.FindChildDeep("Text").GetComponent<Text>();

            float tv = 0.0f;

            icon.transform.localRotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
            countText.text = string.Empty;
            DOTween.Sequence()
                .AppendInterval(interval)
                .Append(item.FindChildDeep("Image").DOLocalRotateQuaternion(Quaternion.identity, 0.3f))
                .Append(DOTween.To(
                    () => { return tv; }, 
                    (v) => { countText.text = MathfZ.RoundToInt(count * v).ToString("N0"); },
                    1.0f,
                    0.5f));
        }

        void InitBonusItem(string spritePath, int count, float interval)
        {
            // Bonus rows are not created at all for zero or negative counts.
            if (count <= 0)
            {
                return;
            }

            Transform item = Pooled.Spawn("Ui", _bonusItem, _items);
            // The row stays inactive and at zero scale until its delay passes. It is then
            // activated, scaled in, flipped and counted up, and on completion the Bonus badge is
            // set to full scale and shaken.
            item.gameObject.SetActive(false);

            Image icon = item.FindChildDeep("Image").GetComponent<Image>();
            icon.sprite = G.ResourceManager.Load<Sprite>(spritePath);
            icon.color = icon.color.SetAlpha(count > 0 ? 1.0f : 0.3f);

            Text countText = item.FindChildDeep("Text").GetComponent<Text>();
            Transform bonus = item.FindChildDeep("Bonus");

            float tv = 0.0f;

            item.localScale = Vector3.zero;

            icon.transform.localRotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
            countText.text = string.Empty;
            DOTween.Sequence()
                .AppendInterval(interval)
                .AppendCallback(() => { item.gameObject.SetActive(true); })
                .Append(item.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCubic))
                .Append(item.FindChildDeep("Image").DOLocalRotateQuaternion(Quaternion.identity, 0.3f))
                .Append(DOTween.To(
                    () => { return tv; }, 
                    (v) => { countText.text = MathfZ.RoundToInt(count * v).ToString("N0"); },
                    1.0f, 
                    0.5f))
                .OnComplete(() => {
                    bonus.localScale = Vector3.one;
                    bonus.DOShakeScale(1.0f, 0.5f, 10, 90, true);
                    });
        }

        void OnCloseButtonClick()
        {
            Hide();
        }
    }
}
