/*
 * Drives the chapter progress widget. Scene start or a finished town relocation starts a loop that
 * refreshes the bar, percent text and relocation state once per second; a relocation that is not
 * yet initialized stops it. At 100 percent a fill pattern scrolls endlessly and a finger hint
 * plays. It shows again whenever gold progress passes the next multiple of 100. A button toggles a
 * mission panel listing the gold and quest conditions plus a relocation button. Whether the panel
 * is open is encoded only in its Y scale.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Mivorio
{
	public class IfChapter : MonoBehaviour, IPointerDownHandler
	{
		private UnityEngine.UI.Slider _chapterProgressBar;
		private UnityEngine.UI.RawImage _chapterProgressFillPatternImage;
		private TextLocalizer _chapterText;
		private UnityEngine.UI.Text _progressText;
		private RectTransform _progressFinger;
		private RectTransform _chapterMissionRt;
		private TextLocalizer _condition1Text;
		private TextLocalizer _condition2Text;
		private UnityEngine.UI.Button _relocationButton;
		private TextLocalizer _relocationButtonText;
		
		/// <summary>
		/// The untouched uv rect from Awake, used to reset the pattern exactly after scrolling.
		/// </summary>
		private Rect _chapterProgressFillPatternImageUvRect;

        private void Awake()
        {
            _chapterProgressBar = transform.Find("ChapterProgressBar").GetComponent<UnityEngine.UI.Slider>();
            _chapterProgressFillPatternImage = _chapterProgressBar.transform.Find("Fill Area/Fill/Pattern").GetComponent<UnityEngine.UI.RawImage>();
			_chapterProgressFillPatternImageUvRect = _chapterProgressFillPatternImage.uvRect;
            _chapterText = _chapterProgressBar.transform.Find("ChapterText").GetComponent<TextLocalizer>();
            _progressText = _chapterProgressBar.transform.Find("ProgressText").GetComponent<UnityEngine.UI.Text>();
            _progressFinger = _chapterProgressBar.transform.Find("Finger").GetComponent<RectTransform>();

            _chapterMissionRt = transform.Find("ChapterMission").GetComponent<RectTransform>();
            _condition1Text = _chapterMissionRt.Find("Condition1Text").GetComponent<TextLocalizer>();
            _condition2Text = _chapterMissionRt.Find("Condition2Text").GetComponent<TextLocalizer>();
            _relocationButton = _chapterMissionRt.Find("RelocationButton").GetComponent<UnityEngine.UI.Button>();
            _relocationButton.onClick.AddListener(OnRelocationButtonClick);
            // Stays disabled until progress reaches 100 or the condition panel finds the town
            // relocatable.
            _relocationButton.interactable = false;
            _relocationButtonText = _relocationButton.transform.Find("Text").GetComponent<TextLocalizer>();

            UnityEngine.UI.Button chapterProgressBarButton = transform.Find("Button").GetComponent<UnityEngine.UI.Button>();
            chapterProgressBarButton.onClick.AddListener(OnButtonClick);

            // The widget starts hidden; OnGeGameUIModeChanged shows it for any mode other than the
            // three it hides in.
            TweenHelper.PlayHide(transform, true);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // During the QuestPanelClick tutorial step, pointer down leaves the panel open.
            if (G.UserContext.User.TutorialStep == Domain.TutorialStep.QuestPanelClick)
                return;
            
            if (IsShowConditionPanel())
                HideConditionPanel();
        }

        void OnDestroy()
		{
			// Kills the finger's looping tween so it does not outlive the object.
			if (DOTween.IsTweening(_progressFinger))
				_progressFinger.DOKill();
		}
		
		void OnEnable()
		{
			// Handlers exist only while enabled, so events fired while inactive are missed.
			G.GameEventSystem.RegisterHandler(typeof(GeGameSceneStart), OnGeGameSceneStart);
			G.GameEventSystem.RegisterHandler(typeof(GeGameUIModeChanged), OnGeGameUIModeChanged);
			G.GameEventSystem.RegisterHandler(typeof(GeTownRelocating), OnGeTownRelocating);
			G.GameEventSystem.RegisterHandler(typeof(GeLanguageChanged), OnGeLanguageChanged);
		}

		void OnDisable()
		{
			G.GameEventSystem.UnregisterHandler(typeof(GeGameSceneStart), OnGeGameSceneStart);
			G.GameEventSystem.UnregisterHandler(typeof(GeGameUIModeChanged), OnGeGameUIModeChanged);
			G.GameEventSystem.UnregisterHandler(typeof(GeTownRelocating), OnGeTownRelocating);
			G.GameEventSystem.UnregisterHandler(typeof(GeLanguageChanged), OnGeLanguageChanged);
		}
		
		private void OnGeGameSceneStart(IGameEvent arg)
		{
			// UpdateChapter never ends by itself; StopAllCoroutines in OnGeTownRelocating or
			// deactivating the object stops it.
			StartCoroutine(UpdateChapter());
		}
		
		private void OnGeGameUIModeChanged(IGameEvent arg)
		{
			GeGameUIModeChanged geGameUIModeChanged = arg as GeGameUIModeChanged;
			// Cart, tutorial and manager modes hide the widget; other modes replay the show only
			// if it is currently hidden.
			if (geGameUIModeChanged.Mode == Domain.GameUIMode.FullScreenMovingCart || geGameUIModeChanged.Mode == Domain.GameUIMode.Tutorial || geGameUIModeChanged.Mode == Domain.GameUIMode.Manager) {
				TweenHelper.PlayHide(transform, false);
			} else {
				if (TweenHelper.IsHide(transform))
					TweenHelper.PlayShow(transform, false);
			}

			if (IsShowConditionPanel())
			{
				HideConditionPanel();
			}
		}
		
		private void OnGeTownRelocating(IGameEvent arg)
		{
			GeTownRelocating geTownRelocating = arg as GeTownRelocating;
			if (geTownRelocating.IsInitialized)
			{
				StartCoroutine(UpdateChapter());
			}
			else
			{
				StopAllCoroutines();
			}
		}
		
		private void OnGeLanguageChanged(IGameEvent arg)
		{
			UpdateChapterName();
		}
		
		private void OnButtonClick()
		{
			// The panel toggles only in Normal mode.
			if (G.MainContext.GameUIMode != Domain.GameUIMode.Normal)
				return;
			
			if (IsShowConditionPanel())
				HideConditionPanel();
			else
			{
				UpdateConditionPanel();
				ShowConditionPanel();
			}
		}
		
		private void OnRelocationButtonClick()
		{
			// Acts only when the town has no photo state yet; the panel closes only if the handle
			// already carries a return value here.
			if (G.UserContext.PlayTown.PhotoState == Domain.TownPhotoState.None)
			{
				UiDialogHandle handle = G.UiManager.ShowModalPrefab("Prefab/Ui/PhotographerDialog", UiManager.ModalOption.BlackCurtain);
				if (handle.ReturnValue != null)
				{
					HideConditionPanel();
				}
			}
		}
		
		private void UpdateChapterName()
		{
			Domain.TownData townData = Domain.TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
			// Chapter 3 in a town named Harbor gives "# 3. Harbor".
			_chapterText.Text = string.Format("# {0}. {1}", G.UserContext.User.Chapter, Domain.StringBagHelper.Translate(townData.Name));
		}
		
		private IEnumerator UpdateChapter()
		{
			UpdateChapterName();
			
			// Starting at 100 makes the first threshold 1; if gold progress goes from 100 to 250,
			// then 1 < 2 replays the finger and stores 250, so the next replay needs 300.
			System.Numerics.BigInteger oldGoldProgress = 100;
			for (;;) {
				int progress = G.UserContext.GetChapterProgress();
				// Progress is an integer percent mapped to the slider range, for example 75 to
				// 0.75.
				_chapterProgressBar.value = progress / 100.0f;
				_progressText.text = string.Format("{0} %", progress);
				if (progress >= 100) {
					_relocationButton.interactable = true;
					
					// The first tick at 100 percent starts the pattern and finger; later ticks
					// take the else branch while the pattern keeps running.
					if (!DOTween.IsTweening(_chapterProgressFillPatternImage)) {
						_chapterProgressFillPatternImage.gameObject.SetActive(true);
						Rect uvRect = _chapterProgressFillPatternImageUvRect;
						// Moving uv x by -1 over 0.5 s, linear and looping forever, scrolls the
						// texture one full repeat every half second.
						uvRect.x -= 1;
						DOTween.To(() => { return _chapterProgressFillPatternImage.uvRect; }, rt => { _chapterProgressFillPatternImage.uvRect = rt; }, uvRect, 0.5f)
							.SetTarget(_chapterProgressFillPatternImage).SetEase(Ease.Linear).SetLoops(-1);

						TryShowFingerAnimation();
					} else {
						System.Numerics.BigInteger goldProgress = G.UserContext.GetChapterGoldProgress();
						if ((oldGoldProgress / 100) < (goldProgress / 100)) {
							TryShowFingerAnimation();
							oldGoldProgress = goldProgress;
						}

					}
				} else {
					// Dropping below 100 stops the scroll, restores the saved uv rect and hides
					// the pattern.
					if (DOTween.IsTweening(_chapterProgressFillPatternImage)) {
						_chapterProgressFillPatternImage.DOKill();
						_chapterProgressFillPatternImage.uvRect = _chapterProgressFillPatternImageUvRect;
						_chapterProgressFillPatternImage.gameObject.SetActive(false);
					}
				}

				if (IsShowConditionPanel())
				{
					UpdateConditionPanel();
				}

				// Checked every tick, so the finger hides soon after its repeats finish.
				TryHideFingerAnimation();
				yield return new WaitForSeconds(1.0f);
			}
		}
		
		private void UpdateConditionPanel()
		{
			System.Numerics.BigInteger condition = Domain.GameConst.Data.GetTownRelocationGoldCondition(G.UserContext.User.Chapter);
			string goldText = StringHelper.ConvertUnitNumberToString(condition);
			// Shows the chapter's gold condition followed by current proceeds over that condition
			// in magenta.
			_condition1Text.Text = Domain.StringBagHelper.Translate("RelocationConditionGold_d", goldText) + string.Format(" <color=magenta>({0}/{1})</color>", 
			                                                                                                              StringHelper.ConvertUnitNumberToString(G.UserContext.User.ChapterTotalProceeds), goldText);
			
			// The quest line is hidden only in the tutorial while the chapter is below 1.
			if (G.UserContext.IsTutorial() == false || G.UserContext.User.Chapter >= 1)
			{
				Domain.QuestData questData = Domain.QuestData.Table.TryGet(G.UserContext.TownQuest.DataId);
				_condition2Text.Text = Domain.StringBagHelper.Translate("RelocationConditionTownQuest") + string.Format(" <color=magenta>({0}/{1})</color>", 
                                                                                                         G.UserContext.GetCompletedTownQuestMissionCount(), questData.MissionList.Count);
				// SetActive is called only when the state actually changes.
				if (_condition2Text.gameObject.activeSelf == false)
				{
					_condition2Text.gameObject.SetActive(true);
				}
			}
			else
			{
				_condition2Text.Text = string.Empty;
				if (_condition2Text.gameObject.activeSelf == true)
				{
					_condition2Text.gameObject.SetActive(false);
				}
			}

			// The button's state and label follow IsTownRelocatable on every update, overriding
			// the enable set by the progress loop.
			if (G.UserContext.IsTownRelocatable())
			{
				_relocationButton.interactable = true;
				_relocationButtonText.Text = "#sb(Leave)";
			}
			else
			{
				_relocationButton.interactable = false;
				_relocationButtonText.Text = "#sb(Traveling)";
			}
		}
		
		private void ShowConditionPanel()
		{
			// Show panel
			_chapterMissionRt.DOScaleY(1.0f, 0.25f).SetEase(Ease.OutBack);
		}
		
		private void HideConditionPanel()
		{
			// Until the scale reaches exactly 0, IsShowConditionPanel still reports the panel as
			// open.
			_chapterMissionRt.DOScaleY(0.0f, 0.25f).SetEase(Ease.OutQuint);
		}
		
		private bool IsShowConditionPanel()
		{
			// Any height above zero counts as shown, including partway through either tween.
			return _chapterMissionRt.localScale.y > 0;
		}
		
		private void TryShowFingerAnimation()
		{
			// Does not restart the hint while its tween is still running.
			if (DOTween.IsTweening(_progressFinger))
				return;
			
			// No hint during the QuestPanelClick tutorial step.
			if (G.UserContext.User.TutorialStep != Domain.TutorialStep.QuestPanelClick)
			{
				FingerAnimation.SetFinger(_progressFinger, FingerTweenType.Click, repeatCount: 5);
			}
		}
		
		private void TryHideFingerAnimation()
		{
			// Hides only a visible finger whose click tween has finished.
			if (_progressFinger.gameObject.activeSelf && DOTween.IsTweening(_progressFinger) == false)
				FingerAnimation.HideFinger(_progressFinger);
		}
	}
}
