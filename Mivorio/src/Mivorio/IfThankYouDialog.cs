/*
 * Shows a thank-you cut-in along with a town's relocation point reward. OnShow stores the town and
 * writes the reward amount. The Start coroutine plays a random voice, switches the cut-in to idle,
 * plays the reward effect, reveals the close button, and closes the dialog by itself two seconds
 * later.
 */
using System;
using System.Collections;
using Domain;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Mivorio
{
    public class IfThankYouDialog : UiDialog
    {
        private Button _closeButton;
        private SkeletonGraphic _thankYouCutSpine;
        private Transform _rewardIconTf;
        private Text _rewardText;
        private TownData _townData;

        public override bool IsHidableByEscapeInput { get { return false; } }

        void Awake()
        {
            _closeButton = transform.Find("CloseButton").GetComponent<Button>();
            _closeButton.onClick.AddListener(OnDialogCloseButtonClick);
            _thankYouCutSpine = transform.Find("ThankYouCutSpine").GetComponent<SkeletonGraphic>();
            _rewardIconTf = transform.Find("Content/RewardBox/Image");
            _rewardText = transform.Find("Content/RewardBox/ValueText").GetComponent<Text>();
        }

        private IEnumerator Start()
        {
            // Unity's integer Random.Range excludes its upper bound, so one of ThankYou1 to
            // ThankYou4 plays.
            G.SoundManager.PlaySfx("Sound/Sfx/ThankYou" + (Random.Range(1, 5)));
            yield return new WaitForSeconds(1.2f);
            _thankYouCutSpine.AnimationState.SetAnimation(0, "idle", true);
            yield return new WaitForSeconds(1.0f);
            // The reward effect waits until OnShow has set the town, whichever of OnShow and Start
            // runs first.
            yield return new WaitUntil(() => _townData != null);
            IfAsset.PlayRewardFx(new Domain.RewardBox {Point = G.UserContext.GetRelocationPoint(_townData)}, _rewardIconTf.transform.position, 1f);
            yield return new WaitForSeconds(2f);
            _closeButton.gameObject.SetActive(true);
            yield return new WaitForSeconds(2f);
            Hide();
        }

        public override void OnShow(object param)
        {
            // The parameter must be a boxed int town id; any other type throws on the cast.
            var townId = (int)param;
            _townData = TownData.Table.TryGet(townId);
            _rewardText.text = $"X{G.UserContext.GetRelocationPoint(_townData)}";
        }
    }
}
