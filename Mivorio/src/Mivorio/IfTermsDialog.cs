/*
 * Asks the player to accept the terms of use and the privacy policy. Three toggles stay in step:
 * agree-all sets both of the others, and each single toggle turns agree-all on or off. The OK
 * button is enabled only while agree-all is on. OK sends the terms version received in OnShow to
 * the server and hides the dialog once that call succeeds.
 */
using System.Collections;
using Akka.Interfaced;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mivorio
{
	public class IfTermsDialog : UiDialog
	{
		private Button _gameUseTermsViewButton;
		private Toggle _gameUseTermsToggle;
		private Button _privatePolicyViewButton;
		private Toggle _privatePolicyToggle;
		private Toggle _agreeAllToggle;
		private Button _okButton;
		private Image _okButtonImage;

		public override bool IsHidableByEscapeInput { get { return false; } }

		private int _agreeTermsVersion;

		private void Awake()
		{
            Transform contentTrans = transform.Find("Content/GameUseTerms");
            _gameUseTermsViewButton = contentTrans.Find("ViewButton").GetComponent<Button>();
			_gameUseTermsViewButton.onClick.AddListener(OnGameUseTermsViewButtonClick);
            _gameUseTermsToggle = contentTrans.Find("CheckToggle").GetComponent<Toggle>();
			_gameUseTermsToggle.onValueChanged.AddListener(OnGameUseTermsToggleValueChanged);

            Transform content2Trans = transform.Find("Content/PrivatePolicy");
            _privatePolicyViewButton = content2Trans.Find("ViewButton").GetComponent<Button>();
			_privatePolicyViewButton.onClick.AddListener(OnPrivatePolicyViewButtonClick);
            _privatePolicyToggle = content2Trans.Find("CheckToggle").GetComponent<Toggle>();
			_privatePolicyToggle.onValueChanged.AddListener(OnPrivatePolicyToggleValueChanged);

            _agreeAllToggle = transform.Find("AgreeAll/CheckToggle").GetComponent<Toggle>();
			_agreeAllToggle.onValueChanged.AddListener(OnAgreeAllToggleValueChanged);

            _okButton = transform.Find("OkButton").GetComponent<Button>();
			_okButton.onClick.AddListener(OnOkButtonClick);
            _okButtonImage = _okButton.GetComponent<Image>();
		}

		public override void OnShow(object param)
		{
			// The show parameter must be a boxed int; any other value makes this cast throw.
			_agreeTermsVersion = (int)param;
		}

		private void OnAgreeAllToggleValueChanged(bool value)
		{
			// Setting isOn fires each toggle's own handler, so these two lines cascade through
			// both single-toggle handlers before the OK button is set.
			_gameUseTermsToggle.isOn = value;
			_privatePolicyToggle.isOn = value;

			SetOkButton(_agreeAllToggle.isOn);
		}

		private void OnGameUseTermsToggleValueChanged(bool value)
		{
			// Changing agree-all below fires OnAgreeAllToggleValueChanged, which overwrites both
			// toggles, so the other toggle is saved here and restored afterwards. Example: with
			// all three on, unchecking this one turns agree-all off, which clears both toggles.
			// The privacy toggle is then put back on, which leaves only it checked and OK
			// disabled.
			bool isOn2 = _privatePolicyToggle.isOn;
			if (value == true && _privatePolicyToggle.isOn)
			{
				_agreeAllToggle.isOn = true;
			}
			if (_agreeAllToggle.isOn == true && value == false)
			{
				_agreeAllToggle.isOn = false;
			}

			_gameUseTermsToggle.isOn = value;
			_privatePolicyToggle.isOn = isOn2;

			SetOkButton(_agreeAllToggle.isOn);
		}

		private void OnGameUseTermsViewButtonClick()
		{
			// Korean players get the Korean page, and every other language gets the English one.
			if (G.Language == Domain.Language.Ko)
			{
                Application.OpenURL("http://www.gamestudio.example/helpstipulation");
			}
			else
			{
                Application.OpenURL("http://www.gamestudio.example/termsofuse-en");
			}
		}

		private void OnPrivatePolicyToggleValueChanged(bool value)
		{
			// Same as the terms-of-use handler, with the roles of the two toggles swapped.
			bool isOn2 = _gameUseTermsToggle.isOn;
			if (value == true && _gameUseTermsToggle.isOn)
			{
				_agreeAllToggle.isOn = true;
			}
			if (_agreeAllToggle.isOn == true && value == false)
			{
				_agreeAllToggle.isOn = false;
			}

			_privatePolicyToggle.isOn = value;
			_gameUseTermsToggle.isOn = isOn2;

			SetOkButton(_agreeAllToggle.isOn);
		}

		private void OnPrivatePolicyViewButtonClick()
		{
			if (G.Language == Domain.Language.Ko)
			{
                Application.OpenURL("http://www.gamestudio.example/privatepolicy");
			}
			else
			{
                Application.OpenURL("http://www.gamestudio.example/privatepolicy-en");
			}
		}

		private void OnOkButtonClick()
		{
			StartCoroutine(ProcessTerms());
		}

		private void SetOkButton(bool interactable)
		{
			_okButton.interactable = interactable;
			// The sprite follows the state: "Btn_Main" when the button is usable, "Btn_OFF" when
			// it is not.
			_okButtonImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/{0}", _okButton.interactable ? "Btn_Main" : "Btn_OFF"));
		}

		private IEnumerator ProcessTerms()
		{
			UiManager.ShowWaitDialog();
			Akka.Interfaced.Task<int> t = G.User.AgreeTerms(_agreeTermsVersion);
			yield return t.WaitHandle;
			UiManager.HideWaitDialog();
			// On failure the dialog stays open, so OK can be pressed again. Only a ResultException
			// shows its result code in a message box; other errors show nothing.
			if (t.Exception != null)
			{
				Domain.ResultException re = t.Exception as Domain.ResultException;
				if (re != null)
				{
					yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
				}
				yield break;
			}
			
			Hide();
		}
	}
}
