/*
 * Pause dialog for a running mini game. Showing it sets Time.timeScale to 0 and hiding it sets it
 * back to 1. Stop marks the current MiniGameContext as stopped before hiding, while Continue only
 * hides.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfMiniGamePauseDialog : UiDialog
    {
        Button _stop;
        Button _continue;

        MainContext.MiniGameContext MiniGameContext { get { return G.MainContext.CurrentMiniGameContext; } }

        public override void OnShow(object param)
        {
            _stop = transform.FindChildDeep("StopButton").GetComponent<Button>();
            _stop.onClick.AddListener(OnStopButtonClick);

            _continue = transform.FindChildDeep("ContinueButton").GetComponent<Button>();
            _continue.onClick.AddListener(OnContinueButtonClick);

            // Scaled-time updates stay frozen until OnHide runs, whichever button closes the
            // dialog.
            Time.timeScale = 0.0f;
        }

        public override void OnHide()
        {
            base.OnHide();

            Time.timeScale = 1.0f;
        }

        void OnStopButtonClick()
        {
            MiniGameContext.IsStop = true;
            Hide(true);
        }

        void OnContinueButtonClick()
        {
            Hide(true);
        }
    }
}
