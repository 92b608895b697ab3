/*
 * Collects a new nickname, filtering spaces and emoji while typing, and asks the player to confirm
 * it. It then sends the nickname to the server and closes on success. Awake binds the input field
 * and the Confirm and Alert panels. The main button opens Confirm, whose OK starts the
 * ProcessNickname coroutine. The field stores its trimmed text in _nickname only when editing
 * ends, and the later steps read that stored value.
 */
using Akka.Interfaced;
using Domain;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
	public class IfNicknameDialog : UiDialog
	{
		#region Ui element members
		private InputField _inputField;

		private GameObject _confirmGo;
		private Text _confirmMessageText;

		private GameObject _alertGo;
		private Text _alertMessageText;
		#endregion Ui element members

		private string _nickname;

		#region Overriden UiDialog methods
		public override bool IsHidableByEscapeInput
		{
			// Escape cannot close this dialog; the shown code hides it only after the server
			// accepts a nickname.
			get { return false; }
		}
		#endregion Overriden UiDialog methods

		private void Awake()
		{
			_inputField = transform.Find("Content/InputField").GetComponent<InputField>();
			_inputField.characterLimit = GameConst.UserNameMaxValue;
			_inputField.placeholder.GetComponent<Text>().text = StringBagHelper.Translate("#sb(NicknameMinMax_dd)", GameConst.UserNameMinValue, GameConst.UserNameMaxValue);
			_inputField.onValidateInput += (input, charIndex, addedChar) =>
			{
				// The new character is tested together with the text before it, and returning '\0'
				// makes the field drop that character.
				return (StringHelper.CheckEmoji(input += addedChar)) ? '\0' : addedChar;
			};
			_inputField.onValueChanged.AddListener(text => 
			{
				if (text.IndexOf(" ") >= 0)
				{	// space 제거
					_alertMessageText.text = StringBagHelper.Translate(ResultCode.BadPlayerName);
					_alertGo.SetActive(true);

					// Setting the text fires this listener again, but the new text has no spaces,
					// so the alert is not raised a second time.
					_inputField.text = text.Replace(" ", string.Empty);
				}
			});
			_inputField.onEndEdit.AddListener(text => _nickname = text.Trim());

			transform.Find("Button").GetComponent<Button>().onClick.AddListener(OnButtonClick);

			_confirmGo = transform.Find("Confirm").gameObject;
			_confirmMessageText = _confirmGo.transform.Find("Content/MessageText").GetComponent<Text>();
			_confirmGo.transform.Find("OkButton").GetComponent<Button>().onClick.AddListener(OnConfirmOkButtonClick);
			_confirmGo.transform.Find("CancelButton").GetComponent<Button>().onClick.AddListener(OnConfirmCancelButtonClick);

			_alertGo = transform.Find("Alert").gameObject;
			_alertMessageText = _alertGo.transform.Find("Content/MessageText").GetComponent<Text>();
			_alertGo.transform.Find("OkButton").GetComponent<Button>().onClick.AddListener(OnAlertOkButtonClick);
		}

		private void OnButtonClick()
		{
			// Nothing happens until some non-blank text has been committed by ending the edit,
			// since blank input trims to empty.
			if (string.IsNullOrEmpty(_nickname) == true)
			{
				return;
			}

			_confirmMessageText.text = StringBagHelper.Translate("ConfirmNickname_s", _nickname);
			_confirmGo.SetActive(true);
		}

		private void OnConfirmOkButtonClick()
		{
			StartCoroutine(ProcessNickname());
		}

		private void OnConfirmCancelButtonClick()
		{
			_confirmGo.SetActive(false);
		}

		private void OnAlertOkButtonClick()
		{
			_alertGo.SetActive(false);
		}

		private IEnumerator ProcessNickname()
		{
			// A rejected name shows an alert and stops with the Confirm panel still open.
			if (Enumerable.Any(NameChars.Instance.GetNotAvailableChars(_nickname)))
			{
				yield return IfMsgBox.ShowMsgBox("닉네임에는 이모지, 기호를 사용할 수 없습니다.", "#sb(Alert)").WaitForHide();
				yield break;
			}
			// The wait dialog covers the server call and is removed before any result is shown.
			UiManager.ShowWaitDialog(false);
			var task = G.User.SetNickname(_nickname);
			yield return task.WaitHandle;
			UiManager.HideWaitDialog(false);
			if (task.Exception != null)
			{
				var resultException = task.Exception as ResultException;
				if (resultException != null)
				{
					yield return IfMsgBox.ShowMsgBox(resultException.ResultCode).WaitForHide();
					yield break;
				}

				// Failures other than ResultException end the coroutine silently, leaving the
				// Confirm panel open for another try.
				yield break;
			}
			_confirmGo.SetActive(false);
			Hide();
		}
	} // class IfNicknameDialog
} // namespace Mivorio
