using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// The HUD of the fruit mini game ("DashBoard" under the HUD root): the curtain the scene
    /// fades in and out behind, the combo count, the notice of a new goal fruit and the roll-up
    /// messages of what a caught item gave.
    /// </summary>
    public class IfMiniGame01DashBoard : MonoBehaviour
    {
        private const float ComboShowTime = 1f;
        private const float GoalNoticeTime = 2f;

        private Image _curtainImage;
        private Transform _comboTf;
        private Text _comboText;
        private Transform _goalNoticeTf;
        private Image _goalItemImage;
        private Text _goalCountText;

        void Awake()
        {
            _curtainImage = transform.Find("Curtain").GetComponent<Image>();
            _comboTf = transform.Find("Combo");
            _comboText = _comboTf.Find("Text").GetComponent<Text>();
            _goalNoticeTf = transform.Find("GoalNotice");
            _goalItemImage = _goalNoticeTf.Find("ItemImage").GetComponent<Image>();
            _goalCountText = _goalNoticeTf.Find("CountText").GetComponent<Text>();

            TweenHelper.PlayHide(_comboTf, true);
            TweenHelper.PlayHide(_goalNoticeTf, true);
        }

        /// <summary>
        /// The black curtain clears over duration, then gets out of the way.
        /// </summary>
        public IEnumerator Fadein(float duration)
        {
            _curtainImage.gameObject.SetActive(true);
            _curtainImage.color = Color.black;
            yield return _curtainImage.DOFade(0f, duration).WaitForCompletion();
            _curtainImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// The curtain darkens to black over duration.
        /// </summary>
        public IEnumerator Fadeout(float duration)
        {
            _curtainImage.gameObject.SetActive(true);
            _curtainImage.color = Color.clear;
            yield return _curtainImage.DOFade(1f, duration).WaitForCompletion();
        }

        /// <summary>
        /// Shows the count of goal fruit caught in a row for a moment; a streak that scored a
        /// bonus punches.
        /// </summary>
        public void ShowCombo(int streak, bool bonus)
        {
            _comboText.text = string.Format("x{0}", streak);
            _comboText.DOKill();
            TweenHelper.PlayShow(_comboTf);
            if (bonus)
            {
                TweenHelper.PlayMagPunch(_comboTf);
            }
            DOTween.Sequence().SetTarget(_comboText)
                .AppendInterval(ComboShowTime)
                .AppendCallback(() => TweenHelper.PlayHide(_comboTf));
        }

        /// <summary>
        /// Shows the new goal fruit and how many to catch, and ends when the notice has gone.
        /// </summary>
        public IEnumerator ShowGoalNotice()
        {
            var miniGame = GameObject.Find("MiniGame").GetComponent<MiniGame01>();
            _goalItemImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/MiniGame01/{0}", miniGame.GoalItemType));
            _goalCountText.text = string.Format("x{0}", miniGame.GoalItemCount);

            yield return TweenHelper.PlayShow(_goalNoticeTf).WaitForCompletion();
            yield return new WaitForSeconds(GoalNoticeTime);
            yield return TweenHelper.PlayHide(_goalNoticeTf).WaitForCompletion();
        }

        /// <summary>
        /// A message that rises from the HUD and goes; iconPath null shows no icon.
        /// </summary>
        public void ShowRollUpMessage(string iconPath, string text, Color color)
        {
            var rollUpMessage = Pooled.SpawnUi("RollUpMessage", transform).GetComponent<IfRollUpMessage>();
            rollUpMessage.Show(iconPath, text, color);
        }
    }
}
