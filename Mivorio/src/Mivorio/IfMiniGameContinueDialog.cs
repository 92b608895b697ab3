/*
 * Asks whether to continue a mini game and passes the choice to Hide as a Result: stop, watch an
 * ad, or pay the gem cost read from GameConst.Data.MiniGameContinueGemCost.
 */
using Domain;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfMiniGameContinueDialog : UiDialog
    {
        public enum Result
        {
            Stop,
            Ad,
            Gem,
        }

        private Button _stop;
        private Button _ad;
        private Button _gem;
        private Text _gemCount;

        #region UiDialog

        /// <summary>
        /// Buttons are found and wired each time OnShow runs. The cost uses the "N0" format, so
        /// 1500 shows as "1,500" under a culture with comma grouping, with no decimals.
        /// </summary>
        public override void OnShow(object param)
        {
            _stop = transform.FindChildDeep("CloseButton").GetComponent<Button>();
            _stop.onClick.AddListener(OnStopButtonClick);
            _ad = transform.FindChildDeep("AdButton").GetComponent<Button>();
            _ad.onClick.AddListener(OnAdButtonClick);
            _gem = transform.FindChildDeep("GemButton").GetComponent<Button>();
            _gem.onClick.AddListener(OnGemButtonClick);

            _gemCount = transform.FindChildDeep("Gem").GetComponent<Text>();
            _gemCount.text = GameConst.Data.MiniGameContinueGemCost.ToString("N0");
        }

        #endregion

        private void OnStopButtonClick()
        {
            Hide(Result.Stop);
        }

        /// <summary>
        /// Hide is called only from the rewarded-ad callback, so the dialog stays open until that
        /// callback runs.
        /// </summary>
        private void OnAdButtonClick()
        {
            G.PelvarelEsManager.DoShowRewardedAd("minigame", () =>
                {
                    Hide(Result.Ad);
                });
        }

        private void OnGemButtonClick()
        {
            Hide(Result.Gem);
        }
    }
}
