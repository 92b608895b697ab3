using Akka.Interfaced;
using Domain;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// Dialog for the town quest, which offers one mission of the town at a time. The one button
    /// accepts the offered mission (New) and takes the reward of a completed one (Complete);
    /// while the mission is under way it only shows the progress. Every server call covers the
    /// screen with the wait dialog until the call returns.
    /// </summary>
    public class IfTownQuestDialog : UiDialog
    {
        /// <summary>
        /// During the town-quest tutorial step, Escape must not close the dialog.
        /// </summary>
        public override bool IsHidableByEscapeInput
        {
            get { return G.UserContext.User.TutorialStep != TutorialStep.TownQuest; }
        }

        private TextLocalizer _missionText;
        private Slider _progressBar;
        private Button _button;
        private Image _buttonImage;

        private Image _rewardImage;
        private TextLocalizer _rewardValueText;
        private TextLocalizer _totalText;

        void Awake()
        {
            transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);

            _missionText = transform.Find("Content/Text").GetComponent<TextLocalizer>();
            _progressBar = transform.Find("Content/ProgressBar").GetComponent<Slider>();
            _button = transform.Find("Content/Button").GetComponent<Button>();
            _button.onClick.AddListener(OnButtonClick);
            _buttonImage = _button.GetComponent<Image>();

            Transform trReward = transform.Find("Reward");
            _rewardImage = trReward.Find("RewardBox/Reward/Image").GetComponent<Image>();
            _rewardValueText = trReward.Find("RewardBox/Reward/ValueText").GetComponent<TextLocalizer>();
            _totalText = trReward.Find("Text").GetComponent<TextLocalizer>();
        }

        public override void OnShow(object param)
        {
            Refresh();
        }

        public void Refresh()
        {
            TrackableUcTownQuest townQuest = G.UserContext.TownQuest;
            TrackableUcQuestMission mission = G.UserContext.TownQuestMission;
            MissionData missionData = QuestData.Table.GetMissionData(townQuest.DataId, mission.Index);

            // An offered mission shows its accept message; one taken shows what to do and how far
            // it has gone.
            if (townQuest.State == QuestState.New)
            {
                _missionText.Text = missionData.AcceptMessage;
                _progressBar.gameObject.SetActive(false);
            }
            else
            {
                _missionText.Text = string.Format("{0} {1}", mission.GetMissionText(), mission.GetGoalText());
                _progressBar.gameObject.SetActive(true);
                _progressBar.value = mission.Progress;
            }

            _button.interactable = (townQuest.State == QuestState.New || townQuest.State == QuestState.Complete);
            // The button sprite follows interactable, so it has to be assigned after interactable
            // is set.
            _buttonImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/{0}", _button.interactable ? "Btn_Point" : "Btn_OFF"));

            string icon;
            string valueText;
            missionData.Reward.GetIconPathAndValueText(out icon, out valueText);
            _rewardImage.sprite = G.ResourceManager.Load<Sprite>(icon);
            _rewardValueText.Text = valueText;

            QuestData questData = QuestData.Table.TryGet(townQuest.DataId);
            _totalText.Text = string.Format("#sb(CompleteAllQuests) ({0}/{1})", G.UserContext.GetCompletedTownQuestMissionCount(), questData.MissionList.Count);
        }

        private void OnButtonClick()
        {
            TrackableUcTownQuest townQuest = G.UserContext.TownQuest;
            if (townQuest.State == QuestState.New)
            {
                StartCoroutine(ProcessAcceptTownQuest());
            }
            else if (townQuest.State == QuestState.Complete)
            {
                StartCoroutine(ProcessRewardTownQuest());
            }
        }

        private IEnumerator ProcessAcceptTownQuest()
        {
            UiManager.ShowWaitDialog(false);
            Task<int> t = G.User.AcceptTownQuest();
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (t.Exception != null)
            {
                ResultException re = t.Exception as ResultException;
                if (re != null) yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                yield break;
            }

            // Waits until the user context reflects the server change at t.Result, because Refresh
            // reads that context. A mission already met on accepting is complete by then.
            yield return G.WaitForUserContextChanged(t.Result);
            Refresh();
        }

        private IEnumerator ProcessRewardTownQuest()
        {
            // The reward is captured before the request, so the effect can still show it after the
            // server has moved the quest on to its next mission.
            TrackableUcTownQuest townQuest = G.UserContext.TownQuest;
            RewardBox rewardData = QuestData.Table.GetMissionData(townQuest.DataId, G.UserContext.TownQuestMission.Index).Reward;

            UiManager.ShowWaitDialog(false);
            Task<int> t = G.User.RewardTownQuest();
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (t.Exception != null)
            {
                ResultException re = t.Exception as ResultException;
                if (re != null) yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                yield break;
            }

            yield return G.WaitForUserContextChanged(t.Result);

            IfAsset.PlayRewardFx(rewardData, _rewardImage.transform.position, 1f);
            Hide();
        }
    }
}
