/*
 * Settings dialog anchored at the top right, with two tabs: a support tab whose buttons open web
 * pages, and a game tab with social account binding, an information toggle, effect and music
 * toggles, a language picker and credits. Awake finds each child by path and wires its click
 * handler once. OnShow fills in the nickname and version and calls Refresh, which redraws every
 * toggle from the global state held in G and G.SoundManager. Each toggle handler flips that global
 * state first and then calls Refresh, so the display follows the stored value. OnHide saves the
 * configuration through G.SaveConfig.
 */
namespace Mivorio
{
	using Domain;

	public class IfConfigDialog : UiDialog
	{
		/// <summary>
		/// Escape cannot hide the dialog while the user's tutorial step is House_03_amazement; at
		/// any other step it can.
		/// </summary>
		public override bool IsHidableByEscapeInput
		{
			get
			{
				return G.UserContext.User.TutorialStep != TutorialStep.House_03_amazement;
			}
		}

		public override UiDialogAnchor ShowAndHideAnchor { get { return UiDialogAnchor.RightTop; } }

		/// <summary>
		/// Tab button images; the two tab handlers swap their sprites to mark which content panel
		/// is showing.
		/// </summary>
		private UnityEngine.UI.Image _csButtonImage;
		private UnityEngine.UI.Image _gameButtonImage;

		private UnityEngine.UI.Text _nicknameText;

		/// <summary>
		/// Content panels for the two tabs; each tab handler activates one panel and deactivates
		/// the other.
		/// </summary>
		private UnityEngine.GameObject _csGo;
		private UnityEngine.GameObject _gameGo;

		/// <summary>
		/// Image and text pairs for each toggle, redrawn together by Refresh from the same boolean.
		/// </summary>
		private UnityEngine.UI.Image _informationButtonImage;
		private TextLocalizer _informationText;

		private UnityEngine.UI.Image _fxSoundButtonImage;
		private TextLocalizer _fxSoundText;

		private UnityEngine.UI.Image _bgSoundButtonImage;
		private TextLocalizer _bgSoundText;

		private SocialBindingButtonControl _socialBindingButtonControl;
		/// <summary>
		/// Set while a binding coroutine runs, so further clicks on any provider button are ignored
		/// until it finishes.
		/// </summary>
		private bool _isSocialBindingProcessing;

		private UnityEngine.UI.Text _languageText;

		private TextLocalizer _versionText;

		/// <summary>
		/// Children are found by fixed hierarchy paths, so renaming or moving one in the prefab
		/// makes Find return null and the chained GetComponent call throw. Listeners are added
		/// here, in Awake, rather than in OnShow, so showing the dialog again does not add
		/// duplicate handlers.
		/// </summary>
		private void Awake()
		{
			// header
			((UnityEngine.UI.Button)transform.Find("CloseButton").GetComponent<UnityEngine.UI.Button>()).onClick.AddListener(OnDialogCloseButtonClick);

			// GM
			UnityEngine.UI.Button csButton = transform.Find("CSButton").GetComponent<UnityEngine.UI.Button>();
			csButton.onClick.AddListener(OnCSButtonClick);
			_csButtonImage = csButton.GetComponent<UnityEngine.UI.Image>();

			UnityEngine.UI.Button gameButton = transform.Find("GameButton").GetComponent<UnityEngine.UI.Button>();
			gameButton.onClick.AddListener(OnGameButtonClick);
			_gameButtonImage = gameButton.GetComponent<UnityEngine.UI.Image>();

			// nickname
			_nicknameText = transform.Find("NicknameText").GetComponent<UnityEngine.UI.Text>();

			// main content
			_csGo = transform.Find("Content/CS").gameObject;
			{
				UnityEngine.UI.Button button = _csGo.transform.Find("FAQButton").GetComponent<UnityEngine.UI.Button>();
				button.onClick.AddListener(OnFAQButtonClick);

				button = _csGo.transform.Find("QAButton").GetComponent<UnityEngine.UI.Button>();
				button.onClick.AddListener(OnQAButtonClick);

				button = _csGo.transform.Find("OfficialPageButton").GetComponent<UnityEngine.UI.Button>();
				button.onClick.AddListener(OnOfficialPageButtonClick);

				button = _csGo.transform.Find("PrivacyPolicyButton").GetComponent<UnityEngine.UI.Button>();
				button.onClick.AddListener(OnPrivacyPolicyButtonClick);

				button = _csGo.transform.Find("TermsButton").GetComponent<UnityEngine.UI.Button>();
				button.onClick.AddListener(OnTermsButtonClick);

				UnityEngine.UI.Button couponButton = _csGo.transform.Find("CouponButton").GetComponent<UnityEngine.UI.Button>();
				// Both branches deactivate the coupon button, so it stays hidden on every
				// platform.
				if (G.IsIOS)
				{
					// apple 정책상 쿠폰은 제공할 수 없음
					couponButton.gameObject.SetActive(false);
				}
				else
				{
					couponButton.gameObject.SetActive(false);
				}
			}

			_gameGo = transform.Find("Content/Game").gameObject;
			{
				// RefreshButtons is called here for the initial state and again after each binding
				// attempt finishes.
				var control = new SocialBindingButtonControl();
				_socialBindingButtonControl = control;
				control.Initialize(_gameGo.transform);
				control.RefreshButtons();

				// social binding buttons
				control.SocialGgConnectedButton.onClick.AddListener(OnSocialGgButtonClick);
				control.SocialGcConnectedButton.onClick.AddListener(OnSocialGcButtonClick);
				control.SocialFbConnectedButton.onClick.AddListener(OnSocialFbButtonClick);

				control.SocialGgNotConnectedButton.onClick.AddListener(OnSocialGgButtonClick);
				control.SocialGcNotConnectedButton.onClick.AddListener(OnSocialGcButtonClick);
				control.SocialFbNotConnectedButton.onClick.AddListener(OnSocialFbButtonClick);

				// infomation
				UnityEngine.UI.Button button = _gameGo.transform.Find("InformationButton").GetComponent<UnityEngine.UI.Button>();
				button.onClick.AddListener(OnInformationButtonClick);
				_informationButtonImage = button.GetComponent<UnityEngine.UI.Image>();
				_informationText = button.transform.Find("Text").GetComponent<TextLocalizer>();

				// FX sound
				button = _gameGo.transform.Find("FxSoundButton").GetComponent<UnityEngine.UI.Button>();
				button.onClick.AddListener(OnFxSoundButtonClick);
				_fxSoundButtonImage = button.GetComponent<UnityEngine.UI.Image>();
				_fxSoundText = button.transform.Find("Text").GetComponent<TextLocalizer>();

				// BG sound
				button = _gameGo.transform.Find("BgSoundButton").GetComponent<UnityEngine.UI.Button>();
				button.onClick.AddListener(OnBgSoundButtonClick);
				_bgSoundButtonImage = button.GetComponent<UnityEngine.UI.Image>();
				_bgSoundText = button.transform.Find("Text").GetComponent<TextLocalizer>();

				// language
				button = _gameGo.transform.Find("LanguageButton").GetComponent<UnityEngine.UI.Button>();
				button.onClick.AddListener(OnLanguageButtonClick);
				_languageText = button.transform.Find("Text").GetComponent<UnityEngine.UI.Text>();

				// credit
				UnityEngine.UI.Button creditButton = _gameGo.transform.Find("CreditButton").GetComponent<UnityEngine.UI.Button>();
				creditButton.onClick.AddListener(OnCreditButtonClick);
			}

			_versionText = transform.Find("VersionText").GetComponent<TextLocalizer>();
		}

		/// <summary>
		/// Nickname and version are read again on every show. The #sb(...) markers, like the On and
		/// Off markers, are set through TextLocalizer rather than a plain UnityEngine.UI.Text.
		/// </summary>
		public override void OnShow(object param)
		{
			_nicknameText.text = G.UserContext.User.UserName;
			_versionText.Text = string.Format("#sb(CurrentVersion) {0}", Version.Current.ToString());
			Refresh();
		}

		/// <summary>
		/// Toggle changes made while the dialog is open are saved here through G.SaveConfig, when
		/// it hides.
		/// </summary>
		public override void OnHide()
		{
			G.SaveConfig();
		}

		/// <summary>
		/// The sound toggles show "on" when the matching Disabled flag is false, so both flags are
		/// inverted before drawing, while the information flag is used directly. Each image and its
		/// text get the same value, so they always agree.
		/// </summary>
		void Refresh()
		{
			// on/off
			SetOnOffImage(_informationButtonImage, G.IsShowInformation);
			SetOnOffText(_informationText, G.IsShowInformation);

			SetOnOffImage(_fxSoundButtonImage, !G.SoundManager.IsSfxSoundDisabled);
			SetOnOffText(_fxSoundText, !G.SoundManager.IsSfxSoundDisabled);

			SetOnOffImage(_bgSoundButtonImage, !G.SoundManager.IsBgmSoundDisabled);
			SetOnOffText(_bgSoundText, !G.SoundManager.IsBgmSoundDisabled);

			// language
			_languageText.text = GetLanguageText();
		}

		/// <summary>
		/// Shows the support panel and hides the game panel, then takes each tab's sprite from
		/// activeSelf, so the highlighted tab matches the visible panel.
		/// </summary>
		void OnCSButtonClick()
		{
			_csGo.SetActive(true);
			_gameGo.SetActive(false);
			SetOnOffImage(_csButtonImage, _csGo.activeSelf);
			SetOnOffImage(_gameButtonImage, _gameGo.activeSelf);
		}

		/// <summary>
		/// Mirror of OnCSButtonClick with the panels swapped.
		/// </summary>
		void OnGameButtonClick()
		{
			_csGo.SetActive(false);
			_gameGo.SetActive(true);
			SetOnOffImage(_csButtonImage, _csGo.activeSelf);
			SetOnOffImage(_gameButtonImage, _gameGo.activeSelf);
		}

		void OnFAQButtonClick()
		{
			UnityEngine.Application.OpenURL("https://support.example");
		}

		void OnQAButtonClick()
		{
			UnityEngine.Application.OpenURL("https://support.example/hc/requests/new");
		}

		void OnOfficialPageButtonClick()
		{
			UnityEngine.Application.OpenURL("https://social.example/gamepage");
		}

		void OnPrivacyPolicyButtonClick()
		{
			// Korean selects the Korean page; any other language opens the English one.
			if (G.Language == Language.KoKr)
			{
				UnityEngine.Application.OpenURL("http://www.studio.example/privatepolicy");
			}
			else
			{
				UnityEngine.Application.OpenURL("http://www.studio.example/privatepolicy-en");
			}
		}

		void OnTermsButtonClick()
		{
			if (G.Language == Language.KoKr)
			{
				UnityEngine.Application.OpenURL("http://www.studio.example/helpstipulation");
			}
			else
			{
				UnityEngine.Application.OpenURL("http://www.studio.example/termsofuse-en");
			}
		}

		void OnCouponButtonClick()
		{
			UnityEngine.Application.OpenURL("http://www.studio.example/");
		}

		/// <summary>
		/// Each provider button starts its own coroutine on this component; the guard in
		/// ProcessSocialBinding drops a start that overlaps a running one.
		/// </summary>
		void OnSocialGgButtonClick()
		{
			StartCoroutine(ProcessSocialBinding(SocialBindType.GoggleGames));
		}

		void OnSocialGcButtonClick()
		{
			StartCoroutine(ProcessSocialBinding(SocialBindType.GameCenter));
		}

		void OnSocialFbButtonClick()
		{
			StartCoroutine(ProcessSocialBinding(SocialBindType.Facebook));
		}

		/// <summary>
		/// Returns at once for None, or while another binding is in progress. The flag is cleared
		/// only after SocialBindingProcessor's coroutine completes, and then the buttons are
		/// refreshed so they show the new binding state.
		/// </summary>
		System.Collections.IEnumerator ProcessSocialBinding(SocialBindType type)
		{
			if (type == SocialBindType.None)
				yield break;
			if (_isSocialBindingProcessing)
				yield break;
			_isSocialBindingProcessing = true;

			yield return SocialBindingProcessor.ProcessSocialBinding(type);
			_isSocialBindingProcessing = false;
			_socialBindingButtonControl.RefreshButtons();
		}

		void OnInformationButtonClick()
		{
			// Flips the global flag, raises GeShowEfficiencyChanged for other listeners, then
			// redraws this dialog.
			G.IsShowInformation = !G.IsShowInformation;
			G.GameEventSystem.TriggerEvent(new GeShowEfficiencyChanged());
			Refresh();
		}

		void OnFxSoundButtonClick()
		{
			G.SoundManager.IsSfxSoundDisabled = !G.SoundManager.IsSfxSoundDisabled;
			Refresh();
		}

		void OnBgSoundButtonClick()
		{
			G.SoundManager.IsBgmSoundDisabled = !G.SoundManager.IsBgmSoundDisabled;

			// Turning music back on restarts the current town's music, which is looked up in
			// TownData by the play town's DataId.
			if (!G.SoundManager.IsBgmSoundDisabled)
			{
				var data = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
				G.SoundManager.PlayBgm(data.TownBgm, true);
			}

			Refresh();
		}

		void OnLanguageButtonClick()
		{
			// The language dialog is modal. A null return value leaves the language unchanged. Any
			// other value is cast to Language, stored in G, announced through GeLanguageChanged
			// and shown on the button by Refresh.
			UiDialogHandle handle = G.UiManager.ShowModalPrefab("Prefab/Ui/LanguageDialog", UiManager.ModalOption.BlackCurtain);
			handle.Hidden += (dlg, returnValue) =>
			{
				if (returnValue != null)
				{
					G.Language = (Language)returnValue;
					G.GameEventSystem.TriggerEvent(new GeLanguageChanged());
					this.Refresh();
				}
			};
		}
		 
		void OnCreditButtonClick()
		{
			G.UiManager.ShowModalPrefab("Prefab/Ui/CreditDialog", UiManager.ModalOption.BlackCurtain);
		}


		/// <summary>
		/// Sets a localizer marker, not display text.
		/// </summary>
		void SetOnOffText(TextLocalizer textLo, bool isOn)
		{
			textLo.Text = isOn ? "#sb(On)" : "#sb(Off)";
		}

		void SetOnOffImage(UnityEngine.UI.Image image, bool isOn)
		{
			// Loads the sprite by resource path on each call: Btn_Point for on, Btn_OFF for off.
			image.sprite = G.ResourceManager.Load<UnityEngine.Sprite>(isOn ? "Texture/Ui/Btn_Point" : "Texture/Ui/Btn_OFF");
		}

		/// <summary>
		/// Names each language in its own script, whatever the current UI language is, and reads
		/// LanguageConfig.Current rather than G.Language. The Indonesian label has a line break.
		/// Any value not listed falls through to "Unknown".
		/// </summary>
		string GetLanguageText()
		{
			switch (LanguageConfig.Current)
			{
				case Language.English:
					return "English";
				case Language.KoKr:
					return "한국어";
				case Language.Spain:
					return "Español";
				case Language.France:
					return "Français";
				case Language.Italy:
					return "Italiano";
				case Language.Portugal:
					return "Português";
				case Language.Turkish:
					return "Türkçe";
				case Language.Indonesia:
					return "Bahasa\nIndonesia";
				case Language.Russia:
					return "Русский";
				case Language.ChinaZhCN:
					return "中文简体";
				case Language.ChinaZhTW:
					return "中文繁體";
				case Language.Japan:
					return "日本語";
			}

			return "Unknown";
		}
	}
}
