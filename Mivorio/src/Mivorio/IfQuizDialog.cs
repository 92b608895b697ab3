/*
 * Runs a two-choice quiz for a town character. It shows the character's portrait and question from
 * the TalkData passed in Param, shuffles two answers onto two buttons, and sends the result of the
 * pick to the server. The server's reply selects an entry from the correct or incorrect reward
 * list. That entry's message, sound and reward icon then replace the question. Closing returns a
 * Result saying whether the answer was right and whether a reward was shown. It also triggers the
 * big-reward announcement for correct answers whose reward index is 0 to 2.
 */
using System;
using System.Collections;
using Akka.Interfaced;
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfQuizDialog : UiDialog
    {
        /// <summary>
        /// OnShow expects this input, and its TalkData needs at least two choices or the dialog
        /// hides at once.
        /// </summary>
        public class Param
        {
            public int PeopleDataId { get; set; }
            public TalkData TalkData { get; set; }
        }
        /// <summary>
        /// Passed to Hide on close; IsRewarded becomes true only after a server reply has been
        /// applied.
        /// </summary>
        public class Result
        {
            public bool IsCorrect { get; set; }
            public bool IsRewarded { get; set; }
        }

        // Constants

        private const int _choiceCount = 2;

        // Variables

        private Param _param;

        private Image _portrait;
        private TextLocalizer _messageText;

        private GameObject _choiceGo;
        private Button _choice1Button;
        private TextLocalizer _choice1Text;
        private Button _choice2Button;
        private TextLocalizer _choice2Text;

        private GameObject _rewardBoxGo;
        private Image _rewardIcon;
        private TextLocalizer _rewardValueText;

        /// <summary>
        /// Holds the button number, 1 or 2, that carries the first entry of ChoiceList.
        /// </summary>
        private int _correctNumber;
        private bool _isCorrect;
        private bool _isRewarded;
        private bool _isBigReward;

        // Unity methods

        /// <summary>
        /// Unity calls 'Awake' method automatically.
        /// </summary>
        private void Awake()
        {
            transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnCloseButtonClick);

            _portrait = transform.Find("Portrait").GetComponent<Image>();
            _messageText = transform.Find("MessageText").GetComponent<TextLocalizer>();

            var content = transform.Find("Content");

            _choiceGo = content.Find("Choice").gameObject;
            _choice1Button = _choiceGo.transform.Find("Choice1Button").GetComponent<Button>();
            _choice1Button.onClick.AddListener(OnChoice1ButtonClick);
            _choice1Text = _choice1Button.transform.Find("Text").GetComponent<TextLocalizer>();
            _choice2Button = _choiceGo.transform.Find("Choice2Button").GetComponent<Button>();
            _choice2Button.onClick.AddListener(OnChoice2ButtonClick);
            _choice2Text = _choice2Button.transform.Find("Text").GetComponent<TextLocalizer>();

            _rewardBoxGo = content.Find("RewardBox").gameObject;
            _rewardIcon = _rewardBoxGo.transform.Find("Reward/Image").GetComponent<Image>();
            _rewardValueText = _rewardBoxGo.transform.Find("Reward/ValueText").GetComponent<TextLocalizer>();
        }

        public override void OnShow(object param)
        {
            _param = param as Param;
            // Fewer than two choices can't fill both buttons, so the dialog closes with a null
            // result before anything is drawn.
            if (_param.TalkData.ChoiceList.Count < _choiceCount)
            {
                Hide(null);
                return;
            }

            ShowQuiz();
        }

        //================================================================================
        // Event handlers
        //================================================================================

        private void OnCloseButtonClick()
        {
            // The result carries only what ProcessGiveQuizReward has set so far.
            Hide(new Result { IsCorrect = _isCorrect, IsRewarded = _isRewarded });

            if (_isRewarded && _isBigReward)
            {
                G.PelvarelEsManager.DoShowAnnouncement("bigreward");
            }
        }

        private void OnChoice1ButtonClick()
        {
            ShowReward(1);
        }

        private void OnChoice2ButtonClick()
        {
            ShowReward(2);
        }

        //================================================================================
        // User behaviours
        //================================================================================

	    private void ShowQuiz()
	    {
            var peopleData = TownPeopleData.Table.TryGet(_param.PeopleDataId);
            _portrait.sprite = G.ResourceManager.Load<Sprite>(peopleData.ImagePath);
            _messageText.Text = _param.TalkData.TalkItem.Message;
            G.SoundManager.PlaySfx(_param.TalkData.TalkItem.SoundList.PickRandom());

            // Range(0, 2) returns 0 or 1. On 0, ChoiceList[0] goes to button 2 and _correctNumber
            // is 2; on 1, it goes to button 1 and _correctNumber is 1. Either way ChoiceList[0] is
            // the answer counted as correct.
            bool correctChoice2 = UnityEngine.Random.Range(0, _choiceCount) % 2 == 0;
            _correctNumber = correctChoice2 ? 2 : 1;
            _choice1Text.Text = _param.TalkData.ChoiceList[correctChoice2 ? 1 : 0];
            _choice2Text.Text = _param.TalkData.ChoiceList[correctChoice2 ? 0 : 1];

            _rewardBoxGo.SetActive(false);
	    }

        private void ShowReward(int choiceNumber)
        {
            // Hiding the choices first stops a second answer while the request is pending.
            _choiceGo.SetActive(false);

            _isCorrect = _correctNumber == choiceNumber;
            StartCoroutine(ProcessGiveQuizReward(_param.TalkData.Id, _isCorrect));
        }

        private IEnumerator ProcessGiveQuizReward(int talkDataId, bool isCorrect)
        {
            UiManager.ShowWaitDialog();
            // The server picks the reward; of its reply only Item2 is read, as the index into the
            // reward list.
            Task<Tuple<int, int>> t = G.User.GiveQuizReward(_param.PeopleDataId, talkDataId, isCorrect);
            yield return t.WaitHandle;

            UiManager.HideWaitDialog();

            if (t.Exception != null)
            {
                var re = t.Exception as ResultException;
                if (re != null)
                {
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                }
                // On failure the choices stay hidden and nothing is rewarded, so closing is the
                // only step left.
                yield break;
            }

            int talkRewardIndex = t.Result.Item2;

            // The reply's index selects from CorrectRewardList or IncorrectRewardList depending on
            // the answer, so it must lie within that list.
            var talkRewardList = isCorrect ? _param.TalkData.CorrectRewardList : _param.TalkData.IncorrectRewardList;
            var talkReward = talkRewardList[talkRewardIndex];

            _messageText.Text = talkReward.TalkItem.Message;
            G.SoundManager.PlaySfx(talkReward.TalkItem.SoundList.PickRandom());

            string iconPath = string.Empty;
            string valueText = string.Empty;
            talkReward.Reward.GetIconPathAndValueText(out iconPath, out valueText);

            _rewardIcon.sprite = G.ResourceManager.Load<Sprite>(iconPath);
            _rewardValueText.Text = valueText;

            _isRewarded = true;
            // A big reward needs a correct answer with index 0, 1 or 2. A correct answer at index
            // 3, or any wrong answer, is not big.
            _isBigReward = isCorrect && (talkRewardIndex >= 0 && talkRewardIndex <= 2);

            _rewardBoxGo.SetActive(true);

            if (isCorrect)
            {
                // The star burst plays only for correct answers, while the reward effect below
                // plays in both cases, starting at the reward icon.
                G.ResourceManager.Instantiate("Prefab/Fx/SU Fun Star Pop", transform, false);
            }

            IfAsset.PlayRewardFx(talkReward.Reward, _rewardIcon.transform.position, 1f);
        }
    }
}
