/*
 * Offers Google, Game Center and Facebook binding plus guest login. Each provider has a connected
 * and a not-connected button, and both lead to the same handler. A click starts
 * ProcessSocialBinding, which runs one binding at a time and refreshes the buttons when it ends.
 * Update meanwhile mirrors G.PelvarelSocial.IsConnectingBusy into the shared wait dialog.
 */
using System.Collections;
using System.Collections.Generic;
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
	public class IfSocialBindingDialog : UiDialog
	{
		private Button _closeButton;
		private Button _guestLoginButton;

		private SocialBindingButtonControl _socialBindingButtonControl;

		private bool _isSocialBindingProcessing;

		private bool _isShowWaitDialog;

		public override void OnShow(object param)
		{
			_closeButton = TransformExt.FindChildDeep(transform, "CloseButton").GetComponent<Button>();
			_closeButton.onClick.AddListener(OnCloseButtonClick);

			_guestLoginButton = TransformExt.FindChildDeep(transform, "GuestLoginButton").GetComponent<Button>();
			_guestLoginButton.onClick.AddListener(OnGuestLoginButtonClick);

			var ctrl = new SocialBindingButtonControl();
			_socialBindingButtonControl = ctrl;
			ctrl.Initialize(transform);
			ctrl.RefreshButtons();

			ctrl.SocialGgConnectedButton.onClick.AddListener(OnSocialGgButtonClick);
			ctrl.SocialGcConnectedButton.onClick.AddListener(OnSocialGcButtonClick);
			ctrl.SocialFbConnectedButton.onClick.AddListener(OnSocialFbButtonClick);
			ctrl.SocialGgNotConnectedButton.onClick.AddListener(OnSocialGgButtonClick);
			ctrl.SocialGcNotConnectedButton.onClick.AddListener(OnSocialGcButtonClick);
			ctrl.SocialFbNotConnectedButton.onClick.AddListener(OnSocialFbButtonClick);
		}

		public override void OnHide()
		{
		}

		void Update()
		{
			// Acts only when the busy flag changes, so the wait dialog is shown or hidden once per
			// change rather than every frame.
			if (_isShowWaitDialog != G.PelvarelSocial.IsConnectingBusy)
			{
				if (G.PelvarelSocial.IsConnectingBusy)
				{
					UiManager.ShowWaitDialog(false);
				}
				else
				{
					UiManager.HideWaitDialog(false);
				}
				_isShowWaitDialog = G.PelvarelSocial.IsConnectingBusy;
			}
		}

		void OnCloseButtonClick()
		{
			Hide(null);
		}

		void OnGuestLoginButtonClick()
		{
			StartCoroutine(ConfirmGuestLogin());
		}

		private IEnumerator ConfirmGuestLogin()
		{
			// Guest login asks for confirmation first. The dialog hides only when the question box
			// returns OK; otherwise it stays open.
			UiDialogHandle msgBox = IfMsgBox.ShowQuestionBox(
				StringBagHelper.Translate("#sb(GuestLoginWarning)"),
				"#sb(Alert)");
			yield return msgBox.WaitForHide();
			if ((IfMsgBox.QuestionResult)msgBox.ReturnValue == IfMsgBox.QuestionResult.OK)
			{
				Hide();
			}
		}

		void OnSocialGgButtonClick()
		{
			StartCoroutine(ProcessSocialBinding(Domain.SocialBindType.Google));
		}

		void OnSocialGcButtonClick()
		{
			StartCoroutine(ProcessSocialBinding(Domain.SocialBindType.GameCenter));
		}

		void OnSocialFbButtonClick()
		{
			StartCoroutine(ProcessSocialBinding(Domain.SocialBindType.Facebook));
		}

		private IEnumerator ProcessSocialBinding(SocialBindType type)
		{
			if (type == SocialBindType.None)
			{
				yield break;
			}
			// A second click while a binding is still running is dropped, not queued.
			if (_isSocialBindingProcessing)
			{
				yield break;
			}
			_isSocialBindingProcessing = true;

			yield return SocialBindingProcessor.ProcessSocialBinding(type);

			_isSocialBindingProcessing = false;
			// Refreshes the buttons so the connected and not-connected variants match the outcome
			// of the binding.
			_socialBindingButtonControl.RefreshButtons();
		}
	}
}
