/*
 * Drives a dialog that shows one chapter's statistics and lets the player turn the main camera
 * view into a photo card, then save or share it. OnShow reads a Param, picks which controls are
 * visible for the current chapter, an album chapter or a preview, slides the panels in and calls
 * Refresh to fill the statistics. Shooting captures a screenshot, plays a flash, instantiates a
 * photo card prefab and swaps the menu from shoot to share through SetUIMode, and ClosePhotoCard
 * reverses that. A non-null _photoCardGo marks an open card, and the close, escape, chapter and
 * share handlers all branch on it. Update closes the card when the modal count recorded at shoot
 * time changes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Domain;

namespace Mivorio
{
	public class IfPhotoShootDialog : UiDialog
	{
		/// <summary>
		/// Set only in OnShow when the shown chapter is not the user's current chapter, so escape
		/// never closes the dialog while the current chapter is shown.
		/// </summary>
		private bool _isHidableByEscapeInput;

		public override bool IsHidableByEscapeInput
		{
			get { return _isHidableByEscapeInput; }
		}

		/// <summary>
		/// Chapter also selects the mode: equal to the user's chapter means live data, any other
		/// value of 0 or more is an index into TownAlbums, and a negative value is preview mode
		/// using PreviewTownDataId. PrevTown and NextTown map a chapter to its neighbour for the
		/// arrow buttons.
		/// </summary>
		public class Param
		{
			public int Chapter { get; set; }
			public Func<int, int> PrevTown { get; set; }
			public Func<int, int> NextTown { get; set; }

			public int PreviewTownDataId { get; set; }

			public bool IsPreviewMode { get { return Chapter < 0; } }
		}
		private Param _param;
		/// <summary>
		/// Trimmed text of the card's message field, updated on end of edit and reset for each new
		/// card; OnAlbumSaveButtonClick passes it to Hide.
		/// </summary>
		private string _cardMessage = string.Empty;

		private Button _closeButton;

		private RectTransform _chapterInfoRt;
		private TextLocalizer _chapterNameText;
		private RectTransform _statisticRt;
		private Text _totalProceedsValueText;
		private Text _totalLevelValueText;
		private Text _harvestCountValueText;
		private Text _talkCountValueText;
		private Text _quizCountValueText;

		private Image _blackCurtainImage;

		private Button _albumSaveButton;


		private RectTransform _menuRt;
		
		private RectTransform _menuShootRt;
		private Button _previousButton;
		private Button _shootButton;
		private Button _nextButton;
		private Image _filterButtonImage;
		private Text _filterButtonText;

		private RectTransform _menuShareRt;
		private Button _faceBookButton;
		private Button _instagramButton;
		private Button _twitterButton;
		private Button _saveButton;

		private GameObject _photoCardGo;

		private Image _flashImage;
		private CameraController _cameraController;
		private Texture2D _captureTexture;

		/// <summary>
		/// 0 means no filter; OnFilterButtonClick steps through 1 to 8 and wraps back to 0.
		/// </summary>
		private int _filterIndex;
		/// <summary>
		/// The filter component currently on the main camera; it is destroyed before another is
		/// added and when the dialog hides.
		/// </summary>
		private MonoBehaviour _filterScript;

		/// <summary>
		/// UI manager modal count recorded when a shot is taken; 0 means Update does not watch it.
		/// </summary>
		private int _modalCount;

		/// <summary>
		/// Children are looked up by fixed hierarchy paths, so renaming or moving one makes Find
		/// return null and the GetComponent call throw.
		/// </summary>
		private void Awake()
		{
			_closeButton = transform.Find("CloseButton").GetComponent<Button>();
			_closeButton.onClick.AddListener(OnCloseButtonClick);

			_chapterInfoRt = transform.Find("ChapterInfo").GetComponent<RectTransform>();
			_chapterInfoRt.Find("Chapter").GetComponent<Button>().onClick.AddListener(OnChapterButtonClick);
			_chapterNameText = _chapterInfoRt.Find("Chapter/NameText").GetComponent<TextLocalizer>();
			_statisticRt = _chapterInfoRt.Find("Statistic").GetComponent<RectTransform>();
			_totalProceedsValueText = _statisticRt.Find("TotalProceeds/Value/Text").GetComponent<Text>();
			_totalLevelValueText = _statisticRt.Find("TotalLevel/ValueText").GetComponent<Text>();
			_harvestCountValueText = _statisticRt.Find("HarvestCount/ValueText").GetComponent<Text>();
			_talkCountValueText = _statisticRt.Find("TalkCount/ValueText").GetComponent<Text>();
			_quizCountValueText = _statisticRt.Find("QuizCount/ValueText").GetComponent<Text>();

			_blackCurtainImage = transform.Find("BlackCurtain").GetComponent<Image>();

			_albumSaveButton = transform.Find("AlbumSaveButton").GetComponent<Button>();
			_albumSaveButton.onClick.AddListener(OnAlbumSaveButtonClick);


			_menuRt = transform.Find("Menu").GetComponent<RectTransform>();

			_menuShootRt = _menuRt.Find("Shoot").GetComponent<RectTransform>();
			_previousButton = _menuShootRt.Find("PreviousButton").GetComponent<Button>();
			_previousButton.onClick.AddListener(OnPreviousButtonClick);
			_shootButton = _menuShootRt.Find("ShootButton").GetComponent<Button>();
			_shootButton.onClick.AddListener(OnShootButtonClick);
			_nextButton = _menuShootRt.Find("NextButton").GetComponent<Button>();
			_nextButton.onClick.AddListener(OnNextButtonClick);

			var filterButton = _menuShootRt.Find("FilterButton").GetComponent<Button>();
			filterButton.onClick.AddListener(OnFilterButtonClick);

			_filterButtonImage = filterButton.GetComponent<Image>();
			_filterButtonText = filterButton.transform.Find("Text").GetComponent<Text>();

			_menuShareRt = _menuRt.Find("Share").GetComponent<RectTransform>();
			_faceBookButton = _menuShareRt.Find("FacebookButton").GetComponent<Button>();
			_faceBookButton.onClick.AddListener(OnFaceBookButtonClick);
			_instagramButton = _menuShareRt.Find("InstagramButton").GetComponent<Button>();
			_instagramButton.onClick.AddListener(OnInstagramButtonClick);
			_twitterButton = _menuShareRt.Find("TwitterButton").GetComponent<Button>();
			_twitterButton.onClick.AddListener(OnTwitterButtonClick);
			_saveButton = _menuShareRt.Find("SaveButton").GetComponent<Button>();
			_saveButton.onClick.AddListener(OnSaveButtonClick);

			_flashImage = transform.Find("Flash").GetComponent<Image>();
		}

		public override void OnShow(object param)
		{
			_param = param as Param;

			// For the current chapter the close and arrow buttons are hidden, so the dialog is
			// left through the photo card flow, where SetUIMode shows the close button in share
			// mode.
			if (_param.Chapter == G.UserContext.User.Chapter)
			{
				_closeButton.gameObject.SetActive(false);
				_previousButton.gameObject.SetActive(false);
				_nextButton.gameObject.SetActive(false);
			}
			else
			{
				_isHidableByEscapeInput = true;
				if (_param.IsPreviewMode)
				{
					_menuRt.gameObject.SetActive(false);
				}
			}
			
			// Chapter info starts one panel width off to the left and slides in over 1 s; the menu
			// below does the same from one height under its place.
			_chapterInfoRt.anchoredPosition = new Vector2(-_chapterInfoRt.sizeDelta.x, _chapterInfoRt.anchoredPosition.y);
			_chapterInfoRt.DOAnchorPosX(0f, 1f);

			// Statistics start collapsed to zero height and are opened by the chapter button.
			_statisticRt.localScale = new Vector3(1f, 0f, 1f);

			_blackCurtainImage.gameObject.SetActive(false);

			_menuRt.anchoredPosition = new Vector2(_menuRt.anchoredPosition.x, -_menuRt.sizeDelta.y);
			_menuRt.DOAnchorPosY(0f, 1f);

			_albumSaveButton.gameObject.SetActive(false);
			// The album save button stays hidden until a card for the current chapter is made.
			TweenHelper.PlayHide(_albumSaveButton.transform, true);

			_cameraController = Camera.main.GetComponent<CameraController>();
			// Stays set for as long as the dialog is shown and is cleared in OnHide.
			_cameraController.IsIgnoreModalBlock = true;

			Refresh();
		}

		public override void OnHide()
		{
			ClosePhotoCard();

			if (_filterScript != null)
			{
				Destroy(_filterScript);
			}
			_cameraController.IsIgnoreModalBlock = false;
		}

		/// <summary>
		/// Escape first closes an open card and only otherwise falls back to the base behaviour.
		/// </summary>
		protected override void OnEscapeInput()
		{
			if (_photoCardGo != null)
			{
				ClosePhotoCard();
			}
			else
			{
				base.OnEscapeInput();
			}

		}

		private void Update()
		{
			// Closes the card once another dialog opens or closes after the shot, e.g. recorded 2,
			// a message box opens, count 3. The save path sets _modalCount to 0 around its own
			// message box so that box does not close the card.
			if (_modalCount != 0 && _modalCount != G.UiManager.GetModalCount())
			{
				ClosePhotoCard();
			}
		}

		private void OnCloseButtonClick()
		{
			if (_photoCardGo != null)
			{
				ClosePhotoCard();
				return;
			}

			Hide();
		}

		/// <summary>
		/// No-op without a card; otherwise returns to shoot mode, stops modal tracking and
		/// re-enables shooting.
		/// </summary>
		private void ClosePhotoCard()
		{
			if (_photoCardGo == null)
			{
				return;
			}

			TweenHelper.PlayHide(_albumSaveButton.transform, false);
			SetUIMode(true);
			Destroy(_photoCardGo);
			_photoCardGo = null;

			_modalCount = 0;

			_shootButton.interactable = true;
		}

		private void OnChapterButtonClick()
		{
			if (_photoCardGo != null || _param.IsPreviewMode)
			{
				return;
			}

			// Killing the running tween lets a quick second tap reverse from the current scale;
			// any height above 0, such as 0.1 mid-animation, counts as open and collapses.
			_statisticRt.DOKill(false);

			if (_statisticRt.localScale.y > 0f)
			{
				_statisticRt.DOScaleY(0f, 0.25f);
			}
			else
			{
				_statisticRt.DOScaleY(1f, 0.25f);
			}
		}

		private void OnPreviousButtonClick()
		{
			// Whatever PrevTown returns becomes the chapter with no range check here, and Refresh
			// reads it directly.
			_param.Chapter = _param.PrevTown(_param.Chapter);
			Refresh();
		}

		private void OnShootButtonClick()
		{
			// Disabled until ClosePhotoCard, so only one capture and card exist at a time.
			_shootButton.interactable = false;

			_modalCount = G.UiManager.GetModalCount();

			// The flash starts only in the capture callback, so it runs after the capture.
			_cameraController.CaptureScreenshot(TextureFormat.RGB24, delegate (Texture2D texture) {

				_captureTexture = texture;

				// 0.2 s wait, fade to 0.75 alpha in 0.2 s, back to 0 in 0.2 s, then the card is
				// built about 0.6 s after the capture.
				DOTween.Sequence().AppendInterval(0.2f).Append(_flashImage.DOFade(0.75f, 0.2f)).Append(_flashImage.DOFade(0f, 0.2f)).AppendCallback(delegate {

					_photoCardGo = G.ResourceManager.Instantiate("Prefab/Ui/PhotoCard", G.UiManager.GuiRoot.transform, false);
					var photoCardRt = _photoCardGo.transform.Find("Canvas/PhotoCard").GetComponent<RectTransform>();

					var photoImage = photoCardRt.Find("Photo").GetComponent<Image>();

					var playerNoTitleText = photoCardRt.Find("Memo/ChapterText").GetComponent<TextLocalizer>();
					var playerNoText = photoCardRt.Find("Memo/ChapterNameText").GetComponent<TextLocalizer>();
					var playerNameText = photoCardRt.Find("Memo/UserNameText").GetComponent<Text>();
					var cardMessageInputField = photoCardRt.Find("Memo/MessageInputField").GetComponent<InputField>();

					_cardMessage = string.Empty;
					// The listener sits on this card's own field; each shot makes a new card and a
					// new listener.
					cardMessageInputField.onEndEdit.AddListener((text) => {
						_cardMessage = text.Trim();
					});

					photoCardRt.gameObject.SetActive(true);
					// The card grows from 0.2 to full scale while turning a full 360 degrees, both
					// over 1 s.
					photoCardRt.localScale = Vector3.one * 0.2f;
					photoCardRt.DOScale(1f, 1f);
					photoCardRt.DOLocalRotate(new Vector3(0f, 0f, 360f), 1f, RotateMode.WorldAxisAdd);

					TownData townData;
					// Same chapter selection as Refresh; preview mode never gets here because its
					// menu is hidden.
					if (_param.Chapter == G.UserContext.User.Chapter)
					{
						townData = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
					}
					else
					{
						var album = G.UserContext.TownAlbums[_param.Chapter];
						townData = TownData.Table.TryGet(album.Id);
					}

					// The sprite covers the whole capture with its pivot at the bottom-left
					// corner.
					photoImage.sprite = Sprite.Create(_captureTexture, new Rect(0f, 0f, _captureTexture.width, _captureTexture.height), Vector2.zero);

					playerNoTitleText.Text = StringBagHelper.Translate("#sb(Chapter_d)", _param.Chapter);

					playerNoText.Text = townData.Name;
					playerNameText.text = G.UserContext.User.UserName;

					// Only a card of the current chapter offers the album save button.
					if (_param.Chapter == G.UserContext.User.Chapter)
						{
						_albumSaveButton.gameObject.SetActive(true);
						TweenHelper.PlayShow(_albumSaveButton.transform, false);
					}

					SetUIMode(false);
				});
			});
		}

		private void OnNextButtonClick()
		{
			_param.Chapter = _param.NextTown(_param.Chapter);
			Refresh();
		}
			
		/// <summary>
		/// Each click removes the previous filter and adds the next; from 8 the index becomes 9,
		/// hits default and resets to 0, leaving no filter, a white button and an empty label.
		/// </summary>
		private void OnFilterButtonClick()
		{
			if (_filterScript != null)
			{
				Destroy(_filterScript);
			}

			_filterIndex++;
			switch (_filterIndex)
			{
				case 1:
					{
						var amount = Camera.main.gameObject.AddComponent<CameraFilterPack_Blur_Bloom>();
						amount.Amount = 5f;
						amount.Glow = 0.15f;
						_filterScript = amount;
					}
					break;

				case 2:
					{
						var colorRgb = Camera.main.gameObject.AddComponent<CameraFilterPack_Color_RGB>();
						colorRgb.ColorRGB = new Color(1f, 0.78f, 0.78f, 1f);
						_filterScript = colorRgb;
					}
					break;

				case 3:
					{
						var sepia = Camera.main.gameObject.AddComponent<CameraFilterPack_Color_Sepia>();
						_filterScript = sepia;
					}
					break;

				case 4:
					{
						var nasVille = Camera.main.gameObject.AddComponent<CameraFilterPack_Colors_Adjust_PreFilters>();
						nasVille.filterchoice = CameraFilterPack_Colors_Adjust_PreFilters.filters.NashVille;
						_filterScript = nasVille;
					}
					break;

				case 5:
					{
						var glitch = Camera.main.gameObject.AddComponent<CameraFilterPack_TV_Distorted>();
						glitch.Distortion = 0f;
						glitch.RGB = 0f;
						_filterScript = glitch;
					}
					break;

				case 6:
					{
						var vintageTv = Camera.main.gameObject.AddComponent<CameraFilterPack_TV_Vintage>();
						vintageTv.Distortion = 1f;
						_filterScript = vintageTv;
					}
					break;

				case 7:
					{
						var cutting1 = Camera.main.gameObject.AddComponent<CameraFilterPack_OldFilm_Cutting1>();
						cutting1.Speed = 0.1f;
						// Luminosity 0.59 and Vignette 0.8.
						cutting1.Luminosity = 590f / 1000f;
						cutting1.Vignette = 800f / 1000f;
						cutting1.Negative = 0f;
						_filterScript = cutting1;
					}
					break;

				case 8:
					{
						var cutting2 = Camera.main.gameObject.AddComponent<CameraFilterPack_OldFilm_Cutting2>();
						cutting2.Speed = 0.1f;
						cutting2.Luminosity = 1f;
						cutting2.Vignette = 1f;
						cutting2.Negative = 0f;
						_filterScript = cutting2;
					}
					break;

				default:
					_filterIndex = 0;
					break;
			}

			_filterButtonImage.color = _filterIndex != 0 ? Color.cyan : Color.white;
			_filterButtonText.text = _filterIndex != 0 ? _filterIndex.ToString() : string.Empty;

			if (_filterIndex != 0)
			{
				_filterButtonImage.color = Color.cyan;
				_filterButtonText.text = _filterIndex.ToString();
			}
			else
			{
				_filterButtonImage.color = Color.white;
				_filterButtonText.text = string.Empty;
			}
		}

		private enum PhotoCardSaveOrShareType
		{
			Save,
			Facebook,
			Instagram,
			Twitter,
		}

		private void OnFaceBookButtonClick()
		{
			// Each share or save handler needs both a captured texture and an open card, because
			// ProcessPhotoCardSaveOrShare reads the card's hierarchy.
			if (_captureTexture == null || _photoCardGo == null)
			{
				return;
			}

			StartCoroutine(ProcessPhotoCardSaveOrShare(PhotoCardSaveOrShareType.Facebook));
		}

		private void OnInstagramButtonClick()
		{
			if (_captureTexture == null || _photoCardGo == null)
			{
				return;
			}

			StartCoroutine(ProcessPhotoCardSaveOrShare(PhotoCardSaveOrShareType.Instagram));
		}


		private void OnTwitterButtonClick()
		{
			if (_captureTexture == null || _photoCardGo == null)
			{
				return;
			}

			StartCoroutine(ProcessPhotoCardSaveOrShare(PhotoCardSaveOrShareType.Twitter));
		}

		private void OnSaveButtonClick()
		{
			if (_captureTexture == null || _photoCardGo == null)
			{
				return;
			}

			StartCoroutine(ProcessPhotoCardSaveOrShare(PhotoCardSaveOrShareType.Save));
		}

		/// <summary>
		/// Destroys the card directly rather than through ClosePhotoCard and hides with the trimmed
		/// message as the result; OnHide's ClosePhotoCard then finds no card.
		/// </summary>
		private void OnAlbumSaveButtonClick()
		{
			if (_photoCardGo != null)
			{
				Destroy(_photoCardGo);
				_photoCardGo = null;
			}

			Hide(_cardMessage);
		}

		/// <summary>
		/// Three branches match the Param modes: e.g. user chapter 5 and Chapter 3 shows "# 3.
		/// name" with TownAlbums[3]'s figures, while a negative chapter shows only the town name
		/// and scales the statistics to zero.
		/// </summary>
		private void Refresh()
		{
			if (_param.Chapter == G.UserContext.User.Chapter)
			{
				var townData = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);

				_chapterNameText.Text = string.Format("# {0}. {1}", G.UserContext.User.Chapter, townData.Name);
				_totalProceedsValueText.text = StringHelper.ConvertUnitNumberToString(G.UserContext.User.ChapterTotalProceeds);
				_totalLevelValueText.text = G.UserContext.TotalLevel.ToString();
				_harvestCountValueText.text = G.UserContext.HarvestCount.ToString();
				_talkCountValueText.text = G.UserContext.PlayTown.TalkCount.ToString();
				_quizCountValueText.text = G.UserContext.PlayTown.QuizCount.ToString();
			}
			else if (_param.Chapter >= 0)
			{
				var album = G.UserContext.TownAlbums[_param.Chapter];
				var townData = TownData.Table.TryGet(album.Id);

				_chapterNameText.Text = string.Format("# {0}. {1}", _param.Chapter, townData.Name);
				_totalProceedsValueText.text = StringHelper.ConvertUnitNumberToString(album.TotalProceeds);
				_totalLevelValueText.text = album.TotalLevel.ToString();
				_harvestCountValueText.text = album.HarvestCount.ToString();
				_talkCountValueText.text = album.TalkCount.ToString();
				_quizCountValueText.text = album.QuizCount.ToString();
			}
			else
			{
				var townData = TownData.Table.TryGet(_param.PreviewTownDataId);

				_chapterNameText.Text = townData.Name;

				_statisticRt.localScale = Vector3.zero;
			}
		}

		/// <summary>
		/// Renders the card through the prefab's own camera into a screen-sized render texture,
		/// captures the card's rect as ARGB32, then saves or shares that texture.
		/// </summary>
		private IEnumerator ProcessPhotoCardSaveOrShare(PhotoCardSaveOrShareType type)
		{
			var renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
			var material = new Material(Shader.Find("UI/Default"));
			material.mainTexture = renderTexture;

			var photoCardRt = _photoCardGo.transform.Find("Canvas/PhotoCard").GetComponent<RectTransform>();

			var photoCamera = _photoCardGo.transform.Find("Camera").GetComponent<Camera>();
			photoCamera.targetTexture = renderTexture;

			var cardMessageInputField = photoCardRt.Find("Memo/MessageInputField").GetComponent<InputField>();

			// Kept so the field's text can be put back after the capture.
			var message = cardMessageInputField.text;

			// An empty input field shows its placeholder, so a single space keeps the placeholder
			// out of the captured image.
			if (string.IsNullOrEmpty(cardMessageInputField.text))
			{
				cardMessageInputField.text = " ";
			}

			var screenCapturer = photoCamera.gameObject.AddComponent<ScreenCapturer>();
			yield return null;	// for invalidate canvas.

			screenCapturer.Shoot(photoCamera, photoCardRt, TextureFormat.ARGB32);

			// Polls once per frame until the capturer has produced its texture.
			yield return new WaitUntil(() => screenCapturer.Texture != null);

			Destroy(screenCapturer);
			photoCamera.targetTexture = null;

			if (type == PhotoCardSaveOrShareType.Save)
			{
				if (!SavePhoto(screenCapturer.Texture, string.Format("PhotoCardChapter{0}", _param.Chapter)))
				{
					IfMsgBox.ShowMsgBox("#sb(FailedToSavePhoto)", "#sb(Alert)", UiManager.ModalOption.None);
					SetUIMode(true);
				}
				else
				{
					// On success the card camera depth drops to 0 and the close button, album
					// button and menu are hidden while the notice box is up, then all are restored
					// and the modal count re-recorded once it hides.
					var backupPhotoCameraDepth = photoCamera.depth;

					_modalCount = 0;
					photoCamera.depth = 0f;

					_closeButton.gameObject.SetActive(false);

					TweenHelper.PlayHide(_albumSaveButton.transform, false);
					_menuRt.DOAnchorPosY(-_menuRt.sizeDelta.y, 0.5f);
					UiDialogHandle handle = IfMsgBox.ShowMsgBox("#sb(SavePhotoToDevice)", "#sb(Alert)", UiManager.ModalOption.None);

					yield return handle.WaitForHide();

					_modalCount = G.UiManager.GetModalCount();
					photoCamera.depth = backupPhotoCameraDepth;

					_closeButton.gameObject.SetActive(true);
					TweenHelper.PlayShow(_albumSaveButton.transform, false);
					_menuRt.DOAnchorPosY(0f, 0.5f);

				}
			}
			else if (type == PhotoCardSaveOrShareType.Facebook)
			{
				// Facebook and Twitter are given an empty text with the captured image.
				SPShareUtility.FacebookShare(string.Empty, screenCapturer.Texture);
			}
			else if (type == PhotoCardSaveOrShareType.Instagram)
			{
				SA.Common.Pattern.Singleton<SPInstagram>.Instance.Share(screenCapturer.Texture);
			}
			else if (type == PhotoCardSaveOrShareType.Twitter)
			{
				SPShareUtility.TwitterShare(string.Empty, screenCapturer.Texture);
			}

			// Restores the message replaced by the space placeholder, on every path.
			cardMessageInputField.text = message;
		}

		/// <summary>
		/// Returns false and logs when the gallery call throws, e.g. the name
		/// "PhotoCardChapter3_{0}" for chapter 3.
		/// </summary>
		private bool SavePhoto(Texture2D texture, string fileName)
		{
			try
			{
				NativeGallery.SaveToGallery(texture, "HelloMrBig", fileName + "_{0}");
				return true;
			}
			catch (System.Exception e)
			{
				Debug.LogErrorFormat("SavePhoto failed e={0}", e.ToString());
			}

			return false;
		}

		/// <summary>
		/// The menu slides down over 0.5 s, its contents swap while hidden and it slides back up
		/// over 0.5 s. The close button is shown in share mode or for a non-current chapter; the
		/// curtain fades to 0.5 alpha for share mode, and for shoot mode fades to 0 and is then
		/// deactivated.
		/// </summary>
		private void SetUIMode(bool isShootMode)
		{
			DOTween.Sequence().Append(_menuRt.DOAnchorPosY(-_menuRt.sizeDelta.y, 0.5f)).AppendCallback(delegate {

				_closeButton.gameObject.SetActive(isShootMode == false || _param.Chapter != G.UserContext.User.Chapter);

				_menuShootRt.gameObject.SetActive(isShootMode);
				_menuShareRt.gameObject.SetActive(isShootMode == false);

				if (isShootMode == false)
				{
					_blackCurtainImage.gameObject.SetActive(true);
				}

				_blackCurtainImage.DOFade(isShootMode ? 0f : 0.5f, 0.5f).OnComplete(delegate {
					if (isShootMode)
					{
						_blackCurtainImage.gameObject.SetActive(false);
					}
				});
			
			}).Append(_menuRt.DOAnchorPosY(0f, 0.5f));
		}
	}
}
