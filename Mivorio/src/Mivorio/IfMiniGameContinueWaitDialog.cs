/*
 * Shows a continue prompt whose text blinks while the dialog is open, and closes it with a null
 * result when the continue button is pressed.
 */
using DG.Tweening;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfMiniGameContinueWaitDialog : UiDialog
    {
        private Button _continueButton;
        private Text _touchToStartText;

        #region UiDialog

        public override void OnShow(object param)
        {
            _continueButton = transform.FindChildDeep("ContinueButton").GetComponent<Button>();
            _continueButton.onClick.AddListener(OnContinueButtonClick);
            _touchToStartText = transform.FindChildDeep("TouchToStartText").GetComponent<Text>();
            if (_touchToStartText != null)
            {
                // One blink is a 0.2s fade out, a 0.2s fade in and a 0.4s hold, 0.8s in all,
                // repeated forever by SetLoops(-1). SetTarget ties the sequence to the text, so
                // DOKill in OnHide can stop it.
                DOTween.Sequence()
                    .Append(_touchToStartText.DOFade(0.0f, 0.2f))
                    .Append(_touchToStartText.DOFade(1.0f, 0.2f))
                    .AppendInterval(0.4f)
                    .SetLoops(-1)
                    .SetTarget(_touchToStartText);
            }
        }

        public override void OnHide()
        {
            if (_touchToStartText != null)
            {
                _touchToStartText.DOKill();
            }
        }

        #endregion

        public void OnContinueButtonClick()
        {
            Hide(null);
        }
    }
}
