/*
 * Shows a two-stage photographer prompt: a question panel whose OK button sends a photo request,
 * and a suggestion panel, reached by the No button, that offers record or skip. Every choice ends
 * in the same coroutine, which calls G.User.RequestPhoto with true for OK and Record and false for
 * Skip. On success the dialog waits for the user context change tied to the returned value and
 * then hides itself. On failure it stays open, so the player can choose again.
 */
using System.Collections;
using Akka.Interfaced;
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// UI for trial of photographer.
    /// </summary>
    public class IfPhotographerDialog : UiDialog
    {
        // Variables
        private GameObject _questionGo;
        private GameObject _suggestionGo;

        // Properties
        public override bool IsHidableByEscapeInput
        {
            // Escape closes the dialog except during the PhotographerPhoto and PhotographerEnd
            // tutorial steps, so the player must answer with a button during those steps.
            get { return G.UserContext.User.TutorialStep != TutorialStep.PhotographerPhoto && G.UserContext.User.TutorialStep != TutorialStep.PhotographerEnd; }
        }

        // Unity methods

        /// <summary>
        /// Unity calls 'Awake' method automatically.
        /// </summary>
        private void Awake()
        {
            // Register callbacks
            transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);

            _questionGo = transform.Find("Question").gameObject;
            var okButton = _questionGo.transform.Find("OkButton").GetComponent<Button>();
            okButton.onClick.AddListener(OnOkButtonClick);

            var noButton = _questionGo.transform.Find("NoButton").GetComponent<Button>();
            noButton.onClick.AddListener(OnNoButtonClick);

            _suggestionGo = transform.Find("Suggestion").gameObject;
            var recordButton = _suggestionGo.transform.Find("RecordButton").GetComponent<Button>();
            recordButton.onClick.AddListener(OnRecordButtonClick);

            var skipButton = _suggestionGo.transform.Find("SkipButton").GetComponent<Button>();
            skipButton.onClick.AddListener(OnSkipButtonClick);
        }

        //================================================================================
        // Event handlers
        //================================================================================

	    private void OnOkButtonClick()
	    {
            StartCoroutine(ProcessRequestPhoto(true));
	    }

        private void OnNoButtonClick()
        {
            // The No button swaps panels in place instead of closing, and the request waits for
            // the suggestion panel's buttons.
            _questionGo.SetActive(false);
            _suggestionGo.SetActive(true);
        }

	    private void OnRecordButtonClick()
	    {
            StartCoroutine(ProcessRequestPhoto(true));
	    }

        private void OnSkipButtonClick()
        {
            StartCoroutine(ProcessRequestPhoto(false));
        }

        private IEnumerator ProcessRequestPhoto(bool isShoot)
        {
            UiManager.ShowWaitDialog();
            Task<int> t = G.User.RequestPhoto(isShoot);
            yield return t.WaitHandle;

            UiManager.HideWaitDialog();

            // Only ResultException failures are shown in a message box; any other exception ends
            // the coroutine silently, and in both cases the dialog stays open.
            if (t.Exception != null)
            {
                var re = t.Exception as ResultException;
                if (re != null)
                {
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                }
                yield break;
            }

            // The dialog hides only after G.WaitForUserContextChanged finishes for the returned
            // value, so closing follows the context update rather than the bare reply.
            yield return G.WaitForUserContextChanged(t.Result);
            Hide(true);
        }

	    private void OnBackButtonClick()
	    {
            _suggestionGo.SetActive(false);
            _questionGo.SetActive(true);
	    }
    }
}
