/*
 * Shows the start screen that waits for a tap to log in, with a blinking prompt and a button that
 * opens the social binding dialog. During the LoginView tutorial step it can also open that dialog
 * by itself as it is shown.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable Unity.PerformanceCriticalCodeInvocation

namespace Mivorio
{
	public class IfLoginWaitDialog : UiDialog
	{
		private Button _loginButton;
		private Button _socialBindingButton;

		private Text _touchToStartText;

		/// <summary>
		/// Escape cannot dismiss this dialog, so only the login button hides it.
		/// </summary>
		public override bool IsHidableByEscapeInput { get { return false; } }

		public override void OnShow(object param)
		{
			_loginButton = TransformExt.FindChildDeep(transform, "LoginButton").GetComponent<Button>();
			_socialBindingButton = TransformExt.FindChildDeep(transform, "SocialBindingButton").GetComponent<Button>();
			_loginButton.onClick.AddListener(OnLoginButtonClick);
			_socialBindingButton.onClick.AddListener(OnSocialBindingButtonClick);

			_touchToStartText = TransformExt.FindChildDeep(transform, "TouchToStartText").GetComponent<Text>();
			if (_touchToStartText != null)
			{
				// Fades out over 0.2s, back in over 0.2s, holds for 0.4s and repeats without end.
				// Targeting the text lets OnHide stop it with DOKill.
				DOTween.Sequence().
						Append(_touchToStartText.DOFade(0, 0.2f)).
						Append(_touchToStartText.DOFade(1, 0.2f)).AppendInterval(0.4f).
						SetLoops(-1).SetTarget(_touchToStartText);
			}

			if (G.UserContext.User.TutorialStep == Domain.TutorialStep.LoginView &&
				!G.MainContext.IsFacebookLoggedInAndMatchWithUserSocial)
			{
				// The automatic opening happens only on Android or iOS, and only when the platform
				// login does not match the user's social binding.
				if (G.IsAndroid && !G.MainContext.IsLoggedInAndMatchWithUserSocial ||
					G.IsIOS && !G.MainContext.IsLoggedInAndMatchWithUserSocial)
				{
					OnSocialBindingButtonClick();
				}
			}
		}

		public override void OnHide()
		{
			if (_touchToStartText != null)
			{
				_touchToStartText.DOKill();
			}
		}

		public void OnLoginButtonClick()
		{
			Hide();
		}

		public void OnSocialBindingButtonClick()
		{
			StartCoroutine(ShowSocialBindingDialog());
		}

		private IEnumerator ShowSocialBindingDialog()
		{
			// The prompt is hidden while the modal binding dialog is open and shown again once
			// that dialog hides.
			_touchToStartText.gameObject.SetActive(false);
			UiDialogHandle dlgHandle = G.UiManager.ShowModalPrefab("Prefab/Ui/LoginScene/SocialBindingDialog");
			yield return dlgHandle.WaitForHide();

			_touchToStartText.gameObject.SetActive(true);
		}
	}
}
