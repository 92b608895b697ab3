/*
 * Shows one town totem's buff and lets the user switch it on. OnShow takes the totem DataId from a
 * Param and starts ProcessUpdate, which fills in the title and description. ProcessUpdate then
 * loops over two states based on whether the user's buffs hold the totem Id. While the buff is
 * active it shows a countdown, and while it is absent it offers the work button. The work button
 * sends AddTotemTimeBuff directly during the started totem tutorial. Otherwise the request goes in
 * a callback handed to the rewarded-ad call.
 */
using Akka.Interfaced;
using Domain;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfTotemDialog : UiDialog
    {
        public class Param
        {
            public int DataId { get; set; }
        }

        public override bool IsHidableByEscapeInput
        {
            // Escape cannot close the dialog while the tutorial is on the Totem step.
            get { return !IsOnTutorial; }
        }

        public bool IsOnTutorial
        {
            get { return G.UserContext.User.TutorialStep == TutorialStep.Totem; }
        }

        private Param _param;

        private TextLocalizer _titleText;
        private TextLocalizer _messageText;
        private TextLocalizer _stateText;
        private Button _workButton;
        private Image _workButtonImage;
        private Text _workTimeText;

        void Awake()
        {
            transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);

            _titleText = transform.Find("Title/Text").GetComponent<TextLocalizer>();
            _messageText = transform.Find("MessageText").GetComponent<TextLocalizer>();
            _stateText = transform.Find("Content/StateText").GetComponent<TextLocalizer>();
            _workButton = transform.Find("Content/WorkButton").GetComponent<Button>();
            _workButton.onClick.AddListener(OnWorkButtonClick);
            _workButtonImage = _workButton.transform.Find("Image").GetComponent<Image>();
            _workTimeText = _workButton.transform.Find("Text").GetComponent<Text>();
        }

        public override void OnShow(object param)
        {
            _param = param as Param;
            StartCoroutine(ProcessUpdate());
        }

        private void OnWorkButtonClick()
        {
            // Both conditions must hold to skip the ad. On the Totem step before the tutorial has
            // started, the ad path is used.
            if (IsOnTutorial && G.MainContext.IsTutorialStarted())
            {
                StartCoroutine(ProcessAddTotemTimeBuff(_param.DataId));
            }
            else
            {
                G.PelvarelEsManager.DoShowRewardedAd("totem", () =>
                {
                    StartCoroutine(ProcessAddTotemTimeBuff(_param.DataId));
                });
            }
        }

        IEnumerator ProcessUpdate()
        {
            TownTotemData totemData = TownTotemData.Table.TryGet(_param.DataId);
            BuffData buffData = BuffData.Table.TryGet(totemData.BuffDataId);

            _titleText.Text = totemData.Name;
            // The buff Duration is divided by 60 and passed as minutes, so a Duration of 1800
            // shows as 30 minutes.
            _messageText.Text = StringBagHelper.Translate(totemData.Desc, buffData.GetValue(0), StringHelper.ConvertTimeSpanToString(TimeSpan.FromMinutes(buffData.Duration / 60), false, false, false));

            while (true)
            {
                // Buffs are keyed by the totem's Id, so an active buff disables the button and
                // swaps its icon for the countdown text.
                if (G.UserContext.Buffs.ContainsKey(totemData.Id))
                {
                    UcBuff buff = G.UserContext.Buffs[totemData.Id];
                    _stateText.Text = totemData.DescOn;
                    _workButton.interactable = false;
                    _workButtonImage.gameObject.SetActive(false);
                    _workTimeText.gameObject.SetActive(true);

                    while (true)
                    {
                        // Remaining time is measured at the current UTC time after it passes
                        // through C2S. The inner loop exits once less than a second is left, and
                        // the outer loop re-checks the buff.
                        TimeSpan remainTime = buff.GetRemainTime(G.MainContext.C2S(DateTime.UtcNow));
                        if (remainTime.TotalSeconds < 1)
                        {
                            break;
                        }
                        _workTimeText.text = StringHelper.ConvertTimeSpanToString(remainTime, true, true, false);
                        yield return new WaitForSeconds(0.5f);
                    }
                }
                else
                {
                    _stateText.Text = totemData.DescOff;
                    _workButton.interactable = true;
                    _workButtonImage.gameObject.SetActive(true);
                    _workTimeText.gameObject.SetActive(false);

                    // Waits here until the buff appears, for example after the add request
                    // succeeds, and then the outer loop redraws the active state.
                    while (G.UserContext.Buffs.ContainsKey(totemData.Id) == false)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }
                }

                // Yields one frame so the outer loop never spins without yielding.
                yield return null;
            }
        }

        private IEnumerator ProcessAddTotemTimeBuff(int dataId)
        {
            UiManager.ShowWaitDialog(false);
            Task<int> t = G.User.AddTotemTimeBuff(dataId);
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);
            
            // Any failure shows the totem's own FailedMessage, whatever the exception type.
            if (t.Exception != null)
            {
                TownTotemData totemData = TownTotemData.Table.TryGet(_param.DataId);
                yield return IfMsgBox.ShowMsgBox(totemData.FailedMessage, "#sb(Alert)").WaitForHide();
            }

            G.SoundManager.PlaySfx("Sound/Sfx/TotemOn");
        }
    }
}
