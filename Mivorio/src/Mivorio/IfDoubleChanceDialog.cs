/*
 * Welcome-back dialog that adds up the sale price of every owned building at the time given by
 * G.MainContext.C2S. It animates that sum counting up in two labels and offers a rewarded ad to
 * claim it as a bonus. After the ad completes, ProcessDoubleChance passes the sum to
 * G.User.DoubleChance, plays gold effects and closes the dialog.
 */
namespace Mivorio
{
	using Domain;
	using DG.Tweening;

	public class IfDoubleChanceDialog : UiDialog
	{
		private UnityEngine.UI.Text _proceedsText;
		private UnityEngine.UI.Text _bonusProceedsText;
		private UnityEngine.UI.Button _adsButton;
		private System.Numerics.BigInteger _sumProceeds;

		private void Awake()
		{
			// header
			transform.Find("CloseButton").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnDialogCloseButtonClick);

			_proceedsText = transform.Find("Content/ProceedsText").GetComponent<UnityEngine.UI.Text>();
			_bonusProceedsText = transform.Find("Content/Bonus/ProceedsText").GetComponent<UnityEngine.UI.Text>();
			_adsButton = transform.Find("Content/AdsButton").GetComponent<UnityEngine.UI.Button>();
			_adsButton.onClick.AddListener(OnAdsButtonClick);
		}

		public override void OnShow(object param)
		{
			// Adds each building's price into _sumProceeds, which is the amount later passed to
			// DoubleChance.
			foreach (int buildingId in G.UserContext.PlayBuildings.Keys)
			{
				_sumProceeds += G.UserContext.GetPlayBuildingSalePrice(buildingId, G.MainContext.C2S(System.DateTime.UtcNow));
			}

			_proceedsText.text = "0";
			_bonusProceedsText.text = "0";

			IfAsset.NumberCounter proceedsCounter = new IfAsset.NumberCounter();
			proceedsCounter.AttachUi(_proceedsText, true);
			IfAsset.NumberCounter bonusProceedsCounter = new IfAsset.NumberCounter();
			bonusProceedsCounter.AttachUi(_bonusProceedsText, true);
			// The bonus label starts at one tenth scale and grows to full size over the same one
			// second as the count.
			_bonusProceedsText.transform.localScale = UnityEngine.Vector3.one * 0.1f;

			// The 1.1 s interval outlasts the 1 s count, so the plus sign is added in front of the
			// counter's final value.
			DG.Tweening.DOTween.Sequence()
				.AppendCallback(() =>
				{
					proceedsCounter.Play(_sumProceeds, 1f);
					bonusProceedsCounter.Play(_sumProceeds, 1f);
					_bonusProceedsText.transform.DOScale(1f, 1f);
				})
				.AppendInterval(1.1f)
				.OnComplete(()=> 
				{
					_bonusProceedsText.text = "+" + _bonusProceedsText.text;
				});
		}

		void OnAdsButtonClick()
		{
			// The binding coroutine starts only from the completion callback passed here.
			PelvarelEsExt.DoShowRewardedAd(G.PelvarelEsManager, "welcomeback",
			() =>
			{
				StartCoroutine(ProcessDoubleChance());
			});
		}

		private System.Collections.IEnumerator ProcessDoubleChance()
		{
			UiManager.ShowWaitDialog();
			var task = G.User.DoubleChance(_sumProceeds);
			yield return task.WaitHandle;
			UiManager.HideWaitDialog();

			// The wait dialog is already hidden at this point. A ResultException shows its code in
			// a message box before leaving; any other exception leaves without a message, and the
			// ads button stays usable.
			if (task.Exception != null)
			{
				Domain.ResultException re = task.Exception as Domain.ResultException;
				if (re != null)
				{
					yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
				}
				yield break;
			}

			// Disabled only after success, so this dialog cannot request the reward a second time.
			_adsButton.interactable = false;

			// The effect count comes from current gold and the sum, with 20 as the third argument.
			// The dialog waits for the returned duration before hiding.
			var fxCount = IfAsset.CalcGoldFxCount(G.UserContext.User.Gold, _sumProceeds, 20);
			var duration = IfAsset.PlayGoldFx(_bonusProceedsText.transform, fxCount);

			yield return new UnityEngine.WaitForSeconds(duration);

			Hide(null);
		}
	}
}
