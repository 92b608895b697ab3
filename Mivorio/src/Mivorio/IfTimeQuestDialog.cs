/*
 * Runs the timed-quest dialog, which has three phases driven by the quest state in the user
 * context. In Wait it shows only an accept message. Otherwise it shows one row per mission, with
 * progress and a gem-priced instant-complete button, plus an overall completion bar and a reward
 * button. Awake caches every widget by hierarchy path. OnShow calls Refresh and starts the
 * UpdateTime polling loop. Each server action (accept, add time, complete a mission, claim the
 * reward) runs as a coroutine that shows the wait dialog, waits on the task, and then either shows
 * the failure or redraws or closes the dialog.
 */
using Akka.Interfaced;
using Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfTimeQuestDialog : UiDialog
    {
        /// <summary>
        /// One mission row's widgets, filled in by Awake. Index is both the row's slot and the
        /// mission index sent to the server. The class has no base type, so its coroutine is
        /// started on Parent.
        /// </summary>
        public class Mission
        {
            public Mission(int index, IfTimeQuestDialog parent)
            {
                Index = index;
                Parent = parent;
            }

            public int Index { get; private set; }
            public IfTimeQuestDialog Parent { get; private set; }
            public TextLocalizer MissionText { get; set; }
            public Slider ProgressBar { get; set; }
            public Button CompleteButton { get; set; }
            public Transform CostTf { get; set; }
            public Text CostValueText { get; set; }
            public GameObject CompletedGo { get; set; }

            /// <summary>
            /// Checks the gem balance before asking the server. With a cost of 30 and a balance of
            /// 20, it punches the cost label, offers the shop and sends nothing. A cost of 0 always
            /// proceeds. Cost comes from the quest's DataId plus this row's Index.
            /// </summary>
            public void OnClickCompleteButton()
            {
                TrackableUcTimeQuest timeQuest = G.UserContext.TimeQuest;
                MissionData missionData = QuestData.Table.GetMissionData(timeQuest.DataId, Index);
                if (missionData.CompletionGem > 0 && G.UserContext.User.Gem < missionData.CompletionGem)
                {
                    TweenHelper.PlayMagPunch(CostTf);
                    IfMsgBox.ShowGoToShopQuestionBox();
                    return;
                }

                Parent.StartCoroutine(Parent.ProcessCompleteTimeQuest(Index, missionData.CompletionGem));
            }
        }

        public override bool IsHidableByEscapeInput
        {
            // Escape cannot close the dialog during the TimeQuest tutorial step.
            get { return G.UserContext.User.TutorialStep != TutorialStep.TimeQuest; }
        }

        private Text _timeText;
        private Button _increaseTimeButton;
        TextLocalizer _increaseTimeText;
        private Transform _increaseTimeCostTf;
        private Text _increaseTimeCostValueText;

        private GameObject _acceptGo;
        private TextLocalizer _acceptText;

        private GameObject _missionsGo;
        private List<Mission> _missions = new List<Mission>();

        private TextLocalizer _rewardText;
        private Slider _totalProgressBar;
        private Image _rewardImage;
        private TextLocalizer _rewardValueText;
        private Button _rewardButton;
        private Image _rewardButtonImage;

        /// <summary>
        /// Every Find path must exist in the prefab. Otherwise GetComponent is called on a null
        /// Transform and Awake throws.
        /// </summary>
        void Awake()
        {
            transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);

            _timeText = transform.Find("Time/TimeText").GetComponent<Text>();
            _increaseTimeButton = transform.Find("Time/IncreaseTimeButton").GetComponent<Button>();
            _increaseTimeButton.onClick.AddListener(OnIncreaseTimeButtonClick);
            _increaseTimeText = _increaseTimeButton.transform.Find("IncreaseTimeText").GetComponent<TextLocalizer>();
            _increaseTimeCostTf = _increaseTimeButton.transform.Find("Cost");
            _increaseTimeCostValueText = _increaseTimeCostTf.Find("ValueText").GetComponent<Text>();

            _acceptGo = transform.Find("Content/Accept").gameObject;
            _acceptText = _acceptGo.transform.Find("Text").GetComponent<TextLocalizer>();
            Button _acceptButton = _acceptGo.transform.Find("Button").GetComponent<Button>();
            _acceptButton.onClick.AddListener(OnAcceptButtonClick);
            
            _missionsGo = transform.Find("Content/Missions").gameObject;
            // Expects children named Mission0 up to Mission{count-1}, one Mission object each,
            // stored in _missions in index order so Refresh can use _missions[i].
            for (int i = 0; i < GameConst.TimeQuestMissionCount; i++)
            {
                Transform t = _missionsGo.transform.Find(string.Format("Mission{0}", i));
                Mission mission = new Mission(i, this);
                mission.MissionText = t.Find("Text").GetComponent<TextLocalizer>();
                mission.ProgressBar = t.Find("ProgressBar").GetComponent<Slider>();
                mission.CompleteButton = t.Find("CompleteButton").GetComponent<Button>();
                // The listener is bound to this mission instance, so each button reports its own
                // Index without capturing the loop variable.
                mission.CompleteButton.onClick.AddListener(mission.OnClickCompleteButton);
                mission.CostTf = mission.CompleteButton.transform.Find("Cost");
                mission.CostValueText = mission.CostTf.Find("ValueText").GetComponent<Text>();
                mission.CompletedGo = t.Find("Completed").gameObject;
                _missions.Add(mission);
            }

            Transform trReward = transform.Find("Reward");
            _rewardText = trReward.Find("Text").GetComponent<TextLocalizer>();
            _totalProgressBar = trReward.Find("TotalProgressBar").GetComponent<Slider>();
            _rewardImage = trReward.Find("RewardBox/Reward/Image").GetComponent<Image>();
            _rewardValueText = trReward.Find("RewardBox/Reward/ValueText").GetComponent<TextLocalizer>();
            _rewardButton = trReward.Find("Button").GetComponent<Button>();
            _rewardButton.onClick.AddListener(OnRewardButtonClick);
            _rewardButtonImage = _rewardButton.GetComponent<Image>();
        }

        public override void OnShow(object param)
        {
            Refresh();
            StartCoroutine(UpdateTime());
        }

        public void Refresh()
        {
            TrackableUcTimeQuest timeQuest = G.UserContext.TimeQuest;
            // The accept panel and the mission list are mutually exclusive.
            _acceptGo.SetActive(timeQuest.State == QuestState.Wait);
            _missionsGo.SetActive(timeQuest.State != QuestState.Wait);
            if (timeQuest.State == QuestState.Wait)
            {
                // Before acceptance there are no per-mission records, so the accept text is taken
                // from mission slot 0 of the quest.
                var missionData = QuestData.Table.GetMissionData(timeQuest.DataId, 0);
                _acceptText.Text = missionData.AcceptMessage;
            }
            else
            {
                for (int i = 0; i < GameConst.TimeQuestMissionCount; i++)
                {
                    TrackableUcQuestMission timeQuestMission = G.UserContext.GetTimeQuestMission(i);
                    Mission mission = _missions[i];
                    MissionData missionData = QuestData.Table.GetMissionData(timeQuestMission.DataId, i);

                    // A completed row swaps its button for the Completed marker, so its cost text
                    // is left as it is.
                    mission.CompleteButton.gameObject.SetActive(!timeQuestMission.IsComplete);
                    mission.CompletedGo.SetActive(timeQuestMission.IsComplete);
                    mission.MissionText.Text = string.Format("{0} {1}", timeQuestMission.GetMissionText(), timeQuestMission.GetGoalText());
                    mission.ProgressBar.value = timeQuestMission.Progress;
                    if (!timeQuestMission.IsComplete)
                    {
                        mission.CostValueText.text = missionData.CompletionGem.ToString();
                    }
                }
            }

            int currentCount = G.UserContext.CompleteMissionCount;
            _rewardText.Text = string.Format("#sb(CompleteAllQuests) ({0}/{1})", currentCount, GameConst.TimeQuestMissionCount);
            // The float cast avoids integer division. With 2 of 3 missions done, the bar is 0.667
            // rather than 0.
            _totalProgressBar.value = ((float)currentCount / GameConst.TimeQuestMissionCount);

            QuestData questData = QuestData.Table.TryGet(timeQuest.DataId);
            string icon;
            string valueText;
            questData.ClearReward.GetIconPathAndValueText(out icon, out valueText);
            _rewardImage.sprite = G.ResourceManager.Load<Sprite>(icon);
            _rewardValueText.Text = valueText;
            // The reward can be claimed only in the Reward state. The button sprite is switched to
            // match its interactable flag.
            _rewardButton.interactable = (timeQuest.State == QuestState.Reward);
            _rewardButtonImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/{0}", _rewardButton.interactable ? "Btn_Point" : "Btn_OFF"));
        }

        /// <summary>
        /// Polls every half second for as long as the dialog runs the coroutine. Outside Progress
        /// it only yields, so it picks up a quest that becomes Progress later.
        /// </summary>
        IEnumerator UpdateTime()
        {
            TrackableUcTimeQuest timeQuest = G.UserContext.TimeQuest;
            QuestData questData = QuestData.Table.TryGet(timeQuest.DataId);
            // Until the quest starts, the text shows the full quest length, questData.Time in
            // hours, instead of a countdown.
            if (timeQuest.State != QuestState.Progress)
            {
                _timeText.text = StringHelper.ConvertTimeSpanToString(TimeSpan.FromHours(questData.Time), true, false, false);
            }

            // The add-time button starts hidden and is shown by the loop only when less than an
            // hour remains.
            _increaseTimeButton.gameObject.SetActive(false);
            _increaseTimeText.Text = string.Format("+{0} #sb(TimeHour)", questData.IncreaseTime);
            _increaseTimeCostValueText.text = questData.IncreaseTimeGem.ToString();

            while (true)
            {
                if (timeQuest.State == QuestState.Progress)
                {
                    TimeSpan remainTime = (timeQuest.EndTime - DateTime.UtcNow);
                    // At one second or less remaining, the dialog closes itself and the loop ends.
                    if (remainTime.TotalSeconds <= 1)
                    {
                        Hide();
                        break;
                    }

                    _timeText.text = StringHelper.ConvertTimeSpanToString(remainTime, true, true, false);
                    // Toggles on both sides of one hour. At 0:59:30 the button appears. If added
                    // time raises the remainder above 1 hour, it hides again.
                    if (!_increaseTimeButton.gameObject.activeSelf && remainTime.TotalHours < 1)
                    {
                        _increaseTimeButton.gameObject.SetActive(true);
                    }
                    else if (_increaseTimeButton.gameObject.activeSelf && remainTime.TotalHours > 1)
                    {
                        _increaseTimeButton.gameObject.SetActive(false);
                    }
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Clicks outside Progress are ignored. The gem check mirrors the one for completing a
        /// mission.
        /// </summary>
        private void OnIncreaseTimeButtonClick()
        {
            TrackableUcTimeQuest timeQuest = G.UserContext.TimeQuest;
            QuestData questData = QuestData.Table.TryGet(timeQuest.DataId);
            if (timeQuest.State != QuestState.Progress)
                return;

            if (questData.IncreaseTimeGem > 0 && G.UserContext.User.Gem < questData.IncreaseTimeGem)
            {
                TweenHelper.PlayMagPunch(_increaseTimeCostTf);
                IfMsgBox.ShowGoToShopQuestionBox();
                return;
            }

            // Hiding the button first stops a second click from starting another purchase while
            // this one is pending. UpdateTime shows it again if less than an hour still remains.
            _increaseTimeButton.gameObject.SetActive(false);
            StartCoroutine(ProcessIncreaseTimeQuest(questData.IncreaseTimeGem));
        }

        /// <summary>
        /// Asks for confirmation showing the gem cost. A No answer ends the coroutine before any
        /// request is sent.
        /// </summary>
        private IEnumerator ProcessIncreaseTimeQuest(int gem)
        {
            UiDialogHandle handle = IfMsgBox.ShowQuestionBox(StringBagHelper.Translate("#sb(ConfirmBuyTimeQuestIncTime_d)", gem), "#sb(Alert)", null);
            yield return handle.WaitForHide();
            if ((IfMsgBox.QuestionResult)handle.ReturnValue == IfMsgBox.QuestionResult.No)
                yield break;

            UiManager.ShowWaitDialog(false);
            Task<int> t = G.User.IncreaseTimeQuest();
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);

            // Only a ResultException produces a message box with its result code. Any other
            // exception ends the coroutine without a message.
            if (t.Exception != null)
            {
                ResultException re = t.Exception as ResultException;
                if (re != null) yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                yield break;
            }
        }

        private void OnAcceptButtonClick()
        {
            TrackableUcTimeQuest timeQuest = G.UserContext.TimeQuest;
            // Only a quest in Wait can be accepted. Other states ignore the click.
            if (timeQuest.State == QuestState.Wait)
            {
                StartCoroutine(ProcessAcceptTimeQuest());
            }
        }

        private IEnumerator ProcessAcceptTimeQuest()
        {
            UiManager.ShowWaitDialog(false);
            Task<int> t = G.User.AcceptTimeQuest();
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (t.Exception != null)
            {
                ResultException re = t.Exception as ResultException;
                if (re != null) yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                yield break;
            }

            // Refresh reads the user context, so it runs only after this wait, which is keyed by
            // the task's result.
            yield return G.WaitForUserContextChanged(t.Result);
            Refresh();
        }

        private void OnRewardButtonClick()
        {
            TrackableUcTimeQuest timeQuest = G.UserContext.TimeQuest;
            if (timeQuest.State == QuestState.Reward)
            {
                StartCoroutine(ProcessRewardTimeQuest());
            }
        }

        private IEnumerator ProcessRewardTimeQuest()
        {
            TrackableUcTimeQuest timeQuest = G.UserContext.TimeQuest;
            QuestData questData = QuestData.Table.TryGet(timeQuest.DataId);
            // The reward is read before the request so that the effect shows the reward the dialog
            // displayed.
            RewardBox rewardData = questData.ClearReward;

            UiManager.ShowWaitDialog(false);
            Task<int> t = G.User.RewardTimeQuest();
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (t.Exception != null)
            {
                ResultException re = t.Exception as ResultException;
                if (re != null) yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                yield break;
            }

            yield return G.WaitForUserContextChanged(t.Result);

            // The effect starts at the reward icon's position, and then the dialog closes instead
            // of refreshing.
            IfAsset.PlayRewardFx(rewardData, _rewardImage.transform.position, 1f);
            Hide();
        }

        /// <summary>
        /// Started by Mission.OnClickCompleteButton with that row's index and cost. It has the same
        /// confirm, request, wait and Refresh order as the other actions.
        /// </summary>
        private IEnumerator ProcessCompleteTimeQuest(int index, int gem)
        {
            UiDialogHandle handle = IfMsgBox.ShowQuestionBox(StringBagHelper.Translate("#sb(ConfirmBuyTimeQuestMission_d)", gem), "#sb(Alert)", null);
            yield return handle.WaitForHide();
            if ((IfMsgBox.QuestionResult)handle.ReturnValue == IfMsgBox.QuestionResult.No)
                yield break;

            UiManager.ShowWaitDialog(false);
            Task<int> t = G.User.CompleteTimeQuest(index);
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (t.Exception != null)
            {
                ResultException re = t.Exception as ResultException;
                if (re != null) yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                yield break;
            }

            // Waits until the user context reflects the server change at t.Result, as accept and
            // reward do, because Refresh reads that context.
            yield return G.WaitForUserContextChanged(t.Result);
            Refresh();
        }
    }
}
