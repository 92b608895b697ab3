/*
 * Shows the user's town albums as a book with four chapter slots per spread: top and bottom on the
 * left page, top and bottom on the right. Two full sets of page objects (Page1 and Page2) take
 * turns: one holds the visible spread while the other is filled with the target spread and
 * animated in. OnShow builds the album list from the user's town albums for chapters up to the
 * current one and works out the page count. The previous and next buttons clamp the page index,
 * fill the hidden set, re-anchor the four pages and run a two-phase turn tween. A slot's play
 * button raises a GeAlbumPlay event carrying that slot's chapter.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Domain;
using DG.Tweening;

namespace Mivorio
{
    public class IfAlbumDialog : UiDialog
    {
        /// <summary>
        /// One album slot. Init binds its child widgets once, Set fills it from an album, SetEmpty
        /// shows the placeholder, and the play button stays disabled after a click until OnEnable
        /// runs again.
        /// </summary>
        private class ChapterUi
        {
            public IfAlbumDialog Parent { get; set; }
            public int Chapter { get; set; }

            public Image Photo { get; set; }
            public GameObject Plus { get; set; }
            public Button PlayButton { get; set; }
            public TextLocalizer ChapterText { get; set; }
            public TextLocalizer ChapterNameText { get; set; }
            public Text UserMessageText { get; set; }
            public Text UserNameText { get; set; }
            public Text TimeText { get; set; }

            public void Init(IfAlbumDialog parent, Transform root)
            {
                this.Parent = parent;
                this.Photo = root.Find("Photo/Image").GetComponent<Image>();
                this.Plus = root.Find("Photo/Plus").gameObject;
                this.PlayButton = root.Find("Photo/PlayButton").GetComponent<Button>();
                this.PlayButton.onClick.AddListener(OnPlayButtonClick);
                this.ChapterText = root.Find("ChapterText").GetComponent<TextLocalizer>();
                this.ChapterNameText = root.Find("ChapterNameText").GetComponent<TextLocalizer>();
                this.UserMessageText = root.Find("UserMessageText").GetComponent<Text>();
                this.UserNameText = root.Find("UserNameText").GetComponent<Text>();
                this.TimeText = root.Find("TimeText").GetComponent<Text>();
            }

            public void Set(AlbumData albumData)
            {
                // The album's Id is used as the TownData key, and the thumbnail path is built from
                // that town's ground data id.
                TownData townData = TownData.Table.TryGet(albumData.Album.Id);
                this.Chapter = albumData.Chapter;
                this.Photo.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/MapThumbnail/{0}", townData.GroundDataId));
                this.Plus.SetActive(false);
                this.PlayButton.gameObject.SetActive(true);
                this.ChapterText.Text = StringBagHelper.Translate("#sb(Chapter_d)", albumData.Chapter);
                this.ChapterNameText.Text = townData.Name;
                this.UserMessageText.text = albumData.Album.Message;
                this.UserNameText.text = G.UserContext.User.UserName;
                this.TimeText.text = albumData.Album.Time.ToShortDateString();
            }

            public void SetEmpty()
            {
                this.Photo.sprite = null;
                this.Photo.color = new Color(0.85f, 0.85f, 0.85f, 1f);
                this.Plus.SetActive(true);
                this.PlayButton.gameObject.SetActive(false);
                this.ChapterText.Text = string.Empty;
                this.ChapterNameText.Text = string.Empty;
                this.UserMessageText.text = string.Empty;
                this.UserNameText.text = string.Empty;
                this.TimeText.text = string.Empty;
            }

            public void OnEnable()
            {
                this.PlayButton.interactable = true;
            }

            /// <summary>
            /// The button is disabled before the event is raised so it cannot fire twice; the
            /// dialog's OnEnable makes it clickable again.
            /// </summary>
            private void OnPlayButtonClick()
            {
                this.PlayButton.interactable = false;
                G.GameEventSystem.TriggerEvent(new GeAlbumPlay() { Chapter = this.Chapter });
            }
        }
        private class AlbumData
        {
            public int Chapter { get; set; }
            public UcTownAlbum Album { get; set; }
        }

        public class Param
        {
            public int PageIndex { get; set; }
        }

        /// <summary>
        /// Sets both the number of slots per spread and the stride into _albumList.
        /// </summary>
        private const int _photoCountOfFullPage = 4; // 한 페이지에 앨범 4개
        private const float _pageTurnOverTime = 0.25f; // 페이지 넘기는 시간 0.25초

        private Button _prevButton;
        private Button _nextButton;

        private RectTransform _leftPage1;
        private RectTransform _leftPage2;
        private RectTransform _rightPage1;
        private RectTransform _rightPage2;

        private Text _pageNumber;

        private float _pageWidth;

        private int _pageCount;
        private int _pageIndex;
        /// <summary>
        /// Tells which page set (group 1 or 2) holds the visible spread; every completed turn flips
        /// it.
        /// </summary>
        private bool _isShowPage1 = true;
        /// <summary>
        /// True when the last turn went backward. A turn in the opposite direction skips refilling
        /// the hidden set, because that set still holds the spread just left, which is exactly the
        /// target.
        /// </summary>
        private bool _isLastTurnOverLeft = false;

        /// <summary>
        /// Indexes 0 and 1 are the left page's top and bottom slots and 2 and 3 are the right
        /// page's, for Page1 and Page2 respectively.
        /// </summary>
        private ChapterUi[] _pageGroup1 = new ChapterUi[] { new ChapterUi(), new ChapterUi(), new ChapterUi(), new ChapterUi() };
        private ChapterUi[] _pageGroup2 = new ChapterUi[] { new ChapterUi(), new ChapterUi(), new ChapterUi(), new ChapterUi() };

        private List<AlbumData> _albumList = new List<AlbumData>();

        /// <summary>
        /// Escape cannot close the album while the tutorial is at the TpBattle step.
        /// </summary>
        public override bool IsHidableByEscapeInput { get { return (G.UserContext.User.TutorialStep != TutorialStep.TpBattle); } }
        public override UiDialogAnchor ShowAndHideAnchor { get { return UiDialogAnchor.Left; } }

        public int PageIndex
        {
            get { return _pageIndex; }
        }

        void Awake()
        {
            this.transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);
            _prevButton = this.transform.Find("PrevButton").GetComponent<Button>();
            _prevButton.onClick.AddListener(OnPrevButtonClick);
            _nextButton = this.transform.Find("NextButton").GetComponent<Button>();
            _nextButton.onClick.AddListener(() => OnNextButtonClick());

            Transform pages = this.transform.Find("Pages");
            _leftPage1 = pages.Find("Left/Page1").GetComponent<RectTransform>();
            _leftPage2 = pages.Find("Left/Page2").GetComponent<RectTransform>();
            _rightPage1 = pages.Find("Right/Page1").GetComponent<RectTransform>();
            _rightPage2 = pages.Find("Right/Page2").GetComponent<RectTransform>();

            _pageGroup1[0].Init(this, _leftPage1.Find("ChapterTop"));
            _pageGroup1[1].Init(this, _leftPage1.Find("ChapterBottom"));
            _pageGroup1[2].Init(this, _rightPage1.Find("ChapterTop"));
            _pageGroup1[3].Init(this, _rightPage1.Find("ChapterBottom"));

            _pageGroup2[0].Init(this, _leftPage2.Find("ChapterTop"));
            _pageGroup2[1].Init(this, _leftPage2.Find("ChapterBottom"));
            _pageGroup2[2].Init(this, _rightPage2.Find("ChapterTop"));
            _pageGroup2[3].Init(this, _rightPage2.Find("ChapterBottom"));

            _pageNumber = pages.Find("PageNumber/Text").GetComponent<Text>();

            // 각 페이지 너비
            _pageWidth = _leftPage1.sizeDelta.x;
        }

        /// <summary>
        /// Re-enables every play button whenever the dialog is enabled, undoing the lock set by a
        /// click.
        /// </summary>
        private void OnEnable()
        {
            foreach(ChapterUi ui in _pageGroup1)
            {
                ui.OnEnable();
            }
            foreach (ChapterUi ui in _pageGroup2)
            {
                ui.OnEnable();
            }
        }

        public override void OnShow(object param)
        {
            if(param != null)
            {
                Param paramData = param as Param;
                _pageIndex = paramData.PageIndex;
            }

            // 앨범 개수
            if (G.UserContext.TownAlbums.Count > 0)
            {
                // The page count uses the number of all albums, while the list below only takes
                // chapters 0 through the user's chapter, so later slots can come out empty.
                _pageCount = Mathf.CeilToInt(G.UserContext.TownAlbums.Count / (float)_photoCountOfFullPage); // Ex) 11 / 4 = 2.75, 3페이지

                for (int i = 0; i <= G.UserContext.User.Chapter; ++i)
                {
                    // 앨범 중 챕터 갯수(현재 플레이어 챕터) 까지만 리스트에 저장, 현재 플레이어 챕터의 앨범 까지만 표시
                    if (G.UserContext.TownAlbums.ContainsKey(i))
                    {
                        _albumList.Add(new AlbumData()
                        {
                            Chapter = i,
                            Album = G.UserContext.TownAlbums[i],
                        });
                    }
                }
            }
            // Opening at a saved page: the hidden set is filled with the target spread and the
            // visible set with the one before it; then an immediate next turn returns to the
            // target. For example, with PageIndex 2 the index drops to 1, and the instant turn
            // moves to page 2.
            if (_pageCount >= 2 && _pageIndex != 0)
            {
                SetData(!_isShowPage1, true);
                _pageIndex--;
                SetData(_isShowPage1, true);
                OnNextButtonClick(true);
            }
            else
            {
                SetData(_isShowPage1, true);
            }
            
            G.PelvarelEsManager.DoShowAnnouncement("albumlaunch");
        }

        /// <summary>
        /// Clamping keeps the index within 0 to _pageCount - 1. At page 0 the clamp gives 0 again,
        /// so the method returns without turning.
        /// </summary>
        private void OnPrevButtonClick()
        {
            if (_pageCount == 0)
            {
                return;
            }

            int index = Mathf.Clamp(_pageIndex - 1, 0, _pageCount - 1);
            if (index == _pageIndex)
            {
                return;
            }
            _pageIndex = index;
            // The page number text is updated even when the refill is skipped.
            SetData(!_isShowPage1, _isLastTurnOverLeft);
            _isLastTurnOverLeft = true;

            //왼쪽 페이지
            if (_isShowPage1)
            {
                SetPivot(_leftPage1, false);
                SetPivot(_leftPage2, true);
                SetScaleXAndSizeDeltaX(_leftPage2, 1f, 0f);
            }
            else
            {
                SetPivot(_leftPage2, false);
                SetPivot(_leftPage1, true);
                SetScaleXAndSizeDeltaX(_leftPage1, 1f, 0f);
            }

            //오른쪽 페이지
            if (_isShowPage1)
            {
                SetPivot(_rightPage1, false);
                SetPivot(_rightPage2, true);
                SetScaleXAndSizeDeltaX(_rightPage2, 0f, _pageWidth);
            }
            else
            {
                SetPivot(_rightPage2, false);
                SetPivot(_rightPage1, true);
                SetScaleXAndSizeDeltaX(_rightPage1, 0f, _pageWidth);
            }

            if (_isShowPage1)
            {
                PlayTurnOver(_leftPage1, _leftPage2, _rightPage1, _rightPage2, () => { _prevButton.interactable = true; });
            }
            else
            {
                PlayTurnOver(_leftPage2, _leftPage1, _rightPage2, _rightPage1, () => { _prevButton.interactable = true; });
            }

            _isShowPage1 = !_isShowPage1;
            // The button stays locked until the turn's OnComplete callback re-enables it.
            _prevButton.interactable = false;
            G.SoundManager.PlaySfx("Sound/Sfx/TurningPaper");
        }

        /// <summary>
        /// The mirror of OnPrevButtonClick: the right page folds toward the spine first, then the
        /// hidden left page unfolds. With isImmediate set, both phases take zero time.
        /// </summary>
        private void OnNextButtonClick(bool isImmediate = false)
        {
            if (_pageCount == 0)
            {
                return;
            }

            int index = Mathf.Clamp(_pageIndex + 1, 0, _pageCount - 1);
            if (index == _pageIndex)
            {
                return;
            }
            _pageIndex = index;
            SetData(!_isShowPage1, !_isLastTurnOverLeft);
            _isLastTurnOverLeft = false;

            // 오른쪽 페이지
            if (_isShowPage1)
            {
                SetPivot(_rightPage1, true);
                SetPivot(_rightPage2, false);
                SetScaleXAndSizeDeltaX(_rightPage2, 1f, 0f);
            }
            else
            {
                SetPivot(_rightPage2, true);
                SetPivot(_rightPage1, false);
                SetScaleXAndSizeDeltaX(_rightPage1, 1f, 0f);
            }

            // 왼쪽 페이지
            if (_isShowPage1)
            {
                SetPivot(_leftPage1, true);
                SetPivot(_leftPage2, false);
                SetScaleXAndSizeDeltaX(_leftPage2, 0f, _pageWidth);
            }
            else
            {
                SetPivot(_leftPage2, true);
                SetPivot(_leftPage1, false);
                SetScaleXAndSizeDeltaX(_leftPage1, 0f, _pageWidth);
            }

            if (_isShowPage1)
            {
                PlayTurnOver(_rightPage1, _rightPage2, _leftPage1, _leftPage2, delegate() { _nextButton.interactable = true; }, isImmediate);
            }
            else
            {
                PlayTurnOver(_rightPage2, _rightPage1, _leftPage2, _leftPage1, delegate() { _nextButton.interactable = true; }, isImmediate);
            }

            _isShowPage1 = !_isShowPage1;
            _nextButton.interactable = false;
            G.SoundManager.PlaySfx("Sound/Sfx/TurningPaper");
        }

        /// <summary>
        /// Anchors and pivot are both set to the left or right edge, vertically centered, so scale
        /// and width changes shrink or grow toward that edge.
        /// </summary>
        private void SetPivot(RectTransform rt, bool isLeft)
        {
            rt.anchorMin = new Vector2(isLeft ? 0f : 1f, 0.5f);
            rt.anchorMax = new Vector2(isLeft ? 0f : 1f, 0.5f);
            rt.pivot = new Vector2(isLeft ? 0f : 1f, 0.5f);
        }

        // 스케일, sizeDelta(UI 공간 차지 크기) 대입
        private void SetScaleXAndSizeDeltaX(RectTransform rt, float scaleX, float sizeDeltaX)
        {
            // With anchorMin equal to anchorMax, sizeDelta.x is the rect's actual width.
            rt.localScale = new Vector3(scaleX, 1f, 1f);
            rt.sizeDelta = new Vector2(sizeDeltaX, rt.sizeDelta.y);
        }

        /// <summary>
        /// The first phase squeezes from1's X scale to 0 while from2 widens to a full page. The
        /// second phase narrows to1 to zero width while to2's X scale returns to 1. Each phase
        /// lasts 0.25 s, or 0 s when immediate.
        /// </summary>
        private void PlayTurnOver(RectTransform from1, RectTransform from2, RectTransform to1, RectTransform to2, TweenCallback onCompleteCallback, bool isImmediate = false)
        {
            float time = isImmediate ? 0f : _pageTurnOverTime;
            DOTween.Sequence()
                .Append(from1.DOScaleX(0f, time).SetEase(Ease.Linear))
                .Join(from2.DOSizeDelta(new Vector2(_pageWidth, from2.sizeDelta.y), time).SetEase(Ease.Linear))
                .Append(to1.DOSizeDelta(new Vector2(0f, to1.sizeDelta.y), time).SetEase(Ease.Linear))
                .Join(to2.DOScaleX(1f, time).SetEase(Ease.Linear))
                .OnComplete(onCompleteCallback);
        }

        /// <summary>
        /// The first slot shown is _pageIndex * 4; for example, page index 2 shows list entries 8
        /// to 11. Slots past the end of the list are set empty. With isDataSet false, only the page
        /// number text changes.
        /// </summary>
        private void SetData(bool isShowPage1, bool isDataSet = true)
        {
            if(isDataSet == true)
            {
                int index = _pageIndex * _photoCountOfFullPage;
                for (int i = 0; i < _photoCountOfFullPage; ++i)
                {
                    if (index < _albumList.Count)
                    {
                        if (isShowPage1)
                        {
                            _pageGroup1[i].Set(_albumList[index]);
                        }
                        else
                        {
                            _pageGroup2[i].Set(_albumList[index]);
                        }
                    }
                    else
                    {
                        if (isShowPage1)
                        {
                            _pageGroup1[i].SetEmpty();
                        }
                        else
                        {
                            _pageGroup2[i].SetEmpty();
                        }
                    }
                    ++index;
                }
            }

            // Shows a 1-based page number, for example "3/5" for index 2 of 5 pages, and "0/0"
            // when there are no albums.
            _pageNumber.text = string.Format("{0}/{1}", (_pageCount > 0 ? _pageIndex + 1 : 0), _pageCount);
        }
    }
}
