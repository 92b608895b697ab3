/*
 * Shows the carnival result: a message with the town name, trophy icons up to the reached goal, a
 * gold reward and an optional second reward. The gold reward is per-second proceeds times the
 * carnival's tapping-gold percent, scaled by any reward multiplier, times the tap count. When the
 * reward data allows it, the ads button plays a rewarded ad, then asks the server for the bonus;
 * on success the shown values count up to double. Awake caches children by fixed hierarchy paths,
 * so the prefab names must match. Hiding the dialog marks the carnival as rewarded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Mivorio {
	
	public class IfCarnivalRewardDialog : UiDialog
	{
		/// <summary>
		/// Filled in Awake from Trophy1..3 and TrophyNone1..3; Refresh indexes exactly three
		/// entries, so both lists must hold three.
		/// </summary>
		private List<GameObject> _trophyIconGoList = new List<GameObject>();
		private List<GameObject> _trophyIconGoNoneList = new List<GameObject>();
		
		private TextLocalizer _messageText;
		
		
		private Transform _trophyTf;
		private Transform _rewardsTf;
		private GameObject _reward0Go;
		private UnityEngine.UI.Image _reward0Icon;
		private UnityEngine.UI.Text _reward0Text;
		private GameObject _reward1Go;
		private UnityEngine.UI.Image _reward1Icon;
		private UnityEngine.UI.Text _reward1Text;
		private UnityEngine.UI.Button _adsButton;


		/// <summary>
		/// Built in Refresh and read again by ProcessBonusRewardCarnival to animate the doubled
		/// gold.
		/// </summary>
		private Domain.RewardBox _reward0Box;
		/// <summary>
		/// Set only when the reward data gives an item reward and no tapping multiplier; the bonus
		/// coroutine checks it for null before animating the second slot.
		/// </summary>
		private Domain.RewardBox _reward1Box;


		private void Awake()
		{
			transform.Find("CloseButton").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnDialogCloseButtonClick);

			_messageText = transform.Find("MessageText").GetComponent<TextLocalizer>();
			_trophyTf = transform.Find("Content/Trophies");
			for (int i = 1; i <= 3; i++) {
				_trophyIconGoList.Add(_trophyTf.Find(string.Format("Trophy{0}", i)).gameObject);
				_trophyIconGoNoneList.Add(_trophyTf.Find(string.Format("TrophyNone{0}", i)).gameObject);
			}
			_rewardsTf = transform.Find("Content/Rewards");
			_reward0Go = _rewardsTf.Find("Reward0").gameObject;
			_reward0Icon = _reward0Go.transform.Find("Reward/Image").GetComponent<UnityEngine.UI.Image>();
			_reward0Text = _reward0Go.transform.Find("Reward/Text").GetComponent<UnityEngine.UI.Text>();
			_reward1Go = _rewardsTf.Find("Reward1").gameObject;
			_reward1Icon = _reward1Go.transform.Find("Reward/Image").GetComponent<UnityEngine.UI.Image>();
			_reward1Text = _reward1Go.transform.Find("Reward/Text").GetComponent<UnityEngine.UI.Text>();
			_adsButton = transform.Find("Content/AdsButton").GetComponent<UnityEngine.UI.Button>();
			_adsButton.onClick.AddListener(OnAdsButtonClick);
		}
		
		public override void OnShow(object param)
		{
			Refresh();
		}

        public override void OnHide()
        {
            // Runs on every hide, whether or not the ad bonus was taken.
            G.MainContext.Carnival.SetRewarded();
        }

        private void Refresh()
		{
			Domain.TownData townData = Domain.TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
			_messageText.Text = Domain.StringBagHelper.Translate("#sb(CarnivalReward_s)", Domain.StringBagHelper.Translate(townData.Name));

			for (int i = 0; i < 3; i++) {
				// With GoalIndex 1, slots 0 and 1 show the trophy and slot 2 shows the empty icon;
				// a negative index shows only empty icons.
				_trophyIconGoList[i].SetActive(i <= G.MainContext.Carnival.GoalIndex);
				_trophyIconGoNoneList[i].SetActive(i > G.MainContext.Carnival.GoalIndex);
			}

			// Clamped so a carnival with zero taps still pays one tap's worth of gold.
			int tappingCount = Mathf.Max(G.MainContext.Carnival.TappingCount, 1);

			// Integer math truncates: 2000 per second at 5 percent gives 100 per tap.
			System.Numerics.BigInteger tappingGold = G.UserContext.ProceedsAllSumPerSecond * G.MainContext.Carnival.Data.TappingGoldPercent / 100;
			string iconPath = string.Empty;
			string valueText = string.Empty;
			bool isShowDoubleAds = false;
			Domain.CarnivalRewardData rewardData = G.MainContext.Carnival.GetReward();
			if (rewardData != null) {
				isShowDoubleAds = rewardData.IsShowDoubleAds;
				// A multiplier replaces the item reward: 300 turns 100 per tap into 300 and hides
				// the second slot.
				if (rewardData.TappingGoldMultiplePercent > 0) {
					tappingGold = tappingGold * rewardData.TappingGoldMultiplePercent / 100;
					_reward1Go.SetActive(false);
				} else {
					_reward1Box = rewardData.Reward;
					_reward1Box.GetIconPathAndValueText(out iconPath, out valueText);
					_reward1Icon.sprite = G.ResourceManager.Load<Sprite>(iconPath);
					_reward1Text.text = valueText;
					StartCoroutine(PlayRewardFx(_reward1Box, _reward1Icon.transform, 0.5f));
				}
			} else {
				_reward1Go.SetActive(false);
			}

			// Total gold is per-tap gold times the clamped count, for example 100 × 12 = 1200.
			_reward0Box = new Domain.RewardBox { Gold = tappingGold * tappingCount };
			_reward0Box.GetIconPathAndValueText(out iconPath, out valueText);
			_reward0Icon.sprite = G.ResourceManager.Load<Sprite>(iconPath);
			_reward0Text.text = valueText;
			StartCoroutine(PlayRewardFx(_reward0Box, _reward0Icon.transform, 0.5f));

			// HideAdsButton also shifts the layout down to close the button's gap.
			if (!isShowDoubleAds) {
				HideAdsButton();
			}
			G.SoundManager.PlaySfx("Sound/Sfx/CarnivalResult");
		}
		
		private void OnAdsButtonClick() 
		{
			// The bonus request starts only from the completion callback given to the ad manager.
			G.PelvarelEsManager.DoShowRewardedAd("carnival", () => 
			{
                StartCoroutine(ProcessBonusRewardCarnival());
            });
		}
		
		private IEnumerator ProcessBonusRewardCarnival()
		{
			UiManager.ShowWaitDialog(true);
			// Sends the raw tap count, not the clamped value used for display.
			var t = G.User.BonusRewardCarnival(G.MainContext.Carnival.GoalIndex, G.MainContext.Carnival.TappingCount);
			yield return t.WaitHandle;
			UiManager.HideWaitDialog(true);
			
			// A server error is shown, and the doubled animation below is skipped.
			if (t.Exception != null) {
				var re = t.Exception as Domain.ResultException;
				if (re != null) {
					yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
				}
				yield break;
			}

			// The effect uses a new box with twice the gold, while _reward0Box keeps the base
			// amount that the counter starts from.
			StartCoroutine(PlayRewardFx(new Domain.RewardBox { Gold = _reward0Box.Gold * 2 }, _reward0Icon.transform, 0.5f));
			if (_reward1Box != null) {
				StartCoroutine(PlayRewardFx(_reward1Box, _reward1Icon.transform, 0.5f));
			}

			IfAsset.NumberCounter reward0Counter = new IfAsset.NumberCounter();
			reward0Counter.AttachUi(_reward0Text, true);
			reward0Counter.SetImmediate(_reward0Box.Gold);
			reward0Counter.Play(_reward0Box.Gold * 2, 1);
			
			if (_reward1Box != null) {
				IfAsset.NumberCounter reward1Counter = new IfAsset.NumberCounter();
				reward1Counter.AttachUi(_reward1Text, true);
				// Only the first nonzero amount among Gem, Point, BasicTicket and SpecialTicket is
				// counted up; if all are zero, the counter is attached but never set.
				if (_reward1Box.Gem > 0) {
					reward1Counter.SetImmediate(_reward1Box.Gem);
					reward1Counter.Play(_reward1Box.Gem * 2, 1);
				} else if (_reward1Box.Point > 0) {
					reward1Counter.SetImmediate(_reward1Box.Point);
					reward1Counter.Play(_reward1Box.Point * 2, 1);
				} else if (_reward1Box.BasicTicket > 0) {
					reward1Counter.SetImmediate(_reward1Box.BasicTicket);
					reward1Counter.Play(_reward1Box.BasicTicket * 2, 1);
				} else if (_reward1Box.SpecialTicket > 0) {
					reward1Counter.SetImmediate(_reward1Box.SpecialTicket);
					reward1Counter.Play(_reward1Box.SpecialTicket * 2, 1);
				}
			}

			// Reached only on success, so the button stays for another try after a server error.
			HideAdsButton();
		}

		private void HideAdsButton() {
			_adsButton.gameObject.SetActive(false);
			// The offsets are added to the current positions, so each call moves trophies 30 and
			// rewards 50 units further down.
			_trophyTf.localPosition += Vector3.down * 30;
			_rewardsTf.localPosition += Vector3.down * 50;
		}

		/// <summary>
		/// Waits delay seconds, then plays the effect at the transform's world position at that
		/// moment.
		/// </summary>
		private IEnumerator PlayRewardFx(Domain.RewardBox rewardBox, Transform tf, float delay) 
		{
			yield return new WaitForSeconds(delay);
			IfAsset.PlayRewardFx(rewardBox, tf.position);
		}
	}
}
