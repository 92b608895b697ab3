/*
 * Runs the mini-game lobby dialog. OnShow collects the IDs of in-service mini games in ascending
 * order, puts a cursor on the requested ID, and shows that game's title, thumbnail, high score and
 * cached ranking. The arrow buttons move the cursor with wrap-around and call SetMiniGameData,
 * which also starts ProcessGetRankData to ask the server for a newer ranking, passing the cached
 * version. Update calls UpdateUi every frame to choose between the locked, free-play and gem-play
 * buttons from the user's chapter and the remaining cooldown. OnShow swaps the town music for
 * lobby music, and OnHide fades it back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Domain;
using DG.Tweening;
using Akka.Interfaced;
using ProtoBuf.Meta;

namespace Mivorio
{
    public class IfMiniGameDialog : UiDialog
    {
        Button _close;
        Button _left;
        Button _right;
        Button _play;
        Button _playWithGem;
        Button _locked;
        Text _lockedButtonText;
        Image _thumbnail;
        Text _gemCount;
        GameObject _highScoreNameGo;
        Text _highScore;
        TextLocalizer _lockedText;
        TextLocalizer _gameTitle;
        TextLocalizer _remainTime;
        /// <summary>
        /// Template row for the ranking list. OnShow takes it out of the dialog, and SetRankData
        /// clones it through Pooled.Spawn for each ranker.
        /// </summary>
        Transform _rankSlot;
        Transform _rankContent;

        List<int> _dataIdList;            // ソート済みのデータIDリスト
        int _dataIdCursor;                // 現在表示中のデータIDインデックス

        /// <summary>
        /// Remaining time used on the last UpdateUi pass. It is compared each frame so the buttons
        /// and the text are rewritten only when the value changes.
        /// </summary>
        TimeSpan _lastRemainTime;

        public override void OnShow(object param)
        {
            // param is unboxed as an int when present. A missing param gives 0, which lands on the
            // first game at the cursor step below unless 0 is itself a listed ID.
            int dataId = (param != null) ? (int)param : 0;

            base.OnShow(param);

            _close = transform.FindChildDeep("CloseButton").GetComponent<Button>();
            _close.onClick.AddListener(OnCloseButtonClick);

            _left = transform.FindChildDeep("LeftButton").GetComponent<Button>();
            _left.onClick.AddListener(OnLeftButtonClick);

            _right = transform.FindChildDeep("RightButton").GetComponent<Button>();
            _right.onClick.AddListener(OnRightButtonClick);

            _play = transform.FindChildDeep("PlayButton").GetComponent<Button>();
            _play.onClick.AddListener(OnPlayButtonClick);

            _playWithGem = transform.FindChildDeep("PlayWithGemButton").GetComponent<Button>();
            _playWithGem.onClick.AddListener(OnPlayWithGemButtonClick);

            _locked = transform.FindChildDeep("LockedButton").GetComponent<Button>();
            _lockedButtonText = _locked.transform.Find("ChapterText").GetComponent<Text>();

            _thumbnail = transform.FindChildDeep("Thumbnail").GetComponent<Image>();

            _gemCount = transform.FindChildDeep("GemCount").GetComponent<Text>();
            // N0 adds group separators, so a cost of 1500 shows as 1,500 in cultures that use
            // commas.
            _gemCount.text = GameConst.Data.MiniGameGemCost.ToString("N0");

            _highScoreNameGo = transform.FindChildDeep("HighScoreName").gameObject;
            _highScore = transform.FindChildDeep("HighScore").GetComponent<Text>();

            _lockedText = transform.FindChildDeep("LockedText").GetComponent<TextLocalizer>();
            _gameTitle = transform.FindChildDeep("GameTitle").GetComponent<TextLocalizer>();
            _remainTime = transform.FindChildDeep("RemainTime").GetComponent<TextLocalizer>();

            _rankSlot = transform.FindChildDeep("Slot");
            // The template is detached, hidden and deactivated so that it neither shows in the
            // list nor counts among _rankContent's children, which SetRankData uses for row
            // striping.
            _rankSlot.SetParent(null, false);
            _rankSlot.hideFlags = HideFlags.HideInHierarchy;
            _rankSlot.gameObject.SetActive(false);

            _rankContent = transform.FindChildDeep("Content");

            // Only entries with IsService set are offered. Sorting by ID fixes the order the arrow
            // buttons walk through. At least one entry is needed, since the cursor indexes this
            // list.
            _dataIdList = MiniGameData.Table.Values.Where(d => d.IsService).Select(d => d.Id).ToList();
            _dataIdList.Sort();

            // Example: with the list [3, 5, 8], param 5 gives cursor 1 and param 7 gives cursor 0.
            _dataIdCursor = _dataIdList.Contains(dataId) ? _dataIdList.IndexOf(dataId) : 0;

            // The arrows are shown only when there is more than one game to cycle through.
            _left.gameObject.SetActive(_dataIdList.Count > 1);
            _right.gameObject.SetActive(_dataIdList.Count > 1);

            SetMiniGameData(_dataIdList[_dataIdCursor]);
            // A computed remaining time is clamped to zero or more, so MinValue never matches it
            // and the first UpdateUi always writes the buttons and the timer.
            _lastRemainTime = TimeSpan.MinValue;

            UpdateUi();

            // The current town's BGM is stopped and the lobby BGM loops in its place. OnHide
            // reverses this.
            TownData townData = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);

            G.SoundManager.Stop(townData.TownBgm);
            G.SoundManager.PlayBgm(GameConst.Data.MiniGameLobbyBgm, true);
            G.SoundManager.SetVolume(GameConst.Data.MiniGameLobbyBgm, 1.0f, 0.0f);
        }

        /// <summary>
        /// 非表示時に処理を行います。
        /// </summary>
        public override void OnHide()
        {
            // The town data is read before the fade so the completion callback can restart that
            // town's BGM once the lobby music has faded and stopped.
            TownData townData = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);

            G.MainContext.GameUIMode = GameUIMode.Hide;

            G.SoundManager.SetVolume(GameConst.Data.MiniGameLobbyBgm, 0.0f, 1.0f, () => {
                G.SoundManager.Stop(GameConst.Data.MiniGameLobbyBgm);
                G.SoundManager.PlayBgm(townData.TownBgm, true);
                });
        }

        void Update()
        {
            UpdateUi();
        }

        /// <summary>
        /// UIを更新します。
        /// </summary>
        void UpdateUi()
        {
            int dataId = _dataIdList[_dataIdCursor];
            MiniGameData miniGameData = MiniGameData.Table.TryGet(dataId);

            // A game is open when AvailableChapter is 0 or the user's chapter has reached it. For
            // example, AvailableChapter 4 is open at chapter 4 or later and locked at chapter 3.
            if (miniGameData.AvailableChapter == 0 || G.UserContext.User.Chapter >= miniGameData.AvailableChapter)
            {
                DateTime utcNow = DateTime.UtcNow;
                // The cooldown ends MiniGamePeriod minutes after GetMiniGameStartTime, converted
                // by S2C and compared with the UTC clock. With a period of 30 and a start of
                // 12:00, the end is 12:30, so at 12:10 twenty minutes remain.
                DateTime endTime = G.MainContext.S2C(G.UserContext.GetMiniGameStartTime() + TimeSpan.FromMinutes(GameConst.Data.MiniGamePeriod));
                TimeSpan remainTime = endTime - utcNow;
                // A negative remainder is clamped so an elapsed cooldown counts as exactly zero.
                if (remainTime.Ticks < 0)
                {
                    remainTime = TimeSpan.Zero;
                }

                if (_lastRemainTime != remainTime)
                {
                    // Zero remaining means free play: the timer text is cleared and the free
                    // button replaces the gem button.
                    if (remainTime == TimeSpan.Zero)
                    {
                        _remainTime.Text = string.Empty;

                        _play.gameObject.SetActive(true);
                        _playWithGem.gameObject.SetActive(false);
                    }
                    else
                    {
                        // The text is rebuilt only when the shown minutes or seconds change. Only
                        // the Minutes and Seconds components are used, so 65 seconds shows as 01
                        // and 07 with the translated unit labels.
                        if (remainTime.Minutes != _lastRemainTime.Minutes ||
                            remainTime.Seconds != _lastRemainTime.Seconds)
                        {
                            _remainTime.Text = string.Format("{0:D2}{1} {2:D2}{3}",
                                remainTime.Minutes, StringBagHelper.Translate("TimeM"),
                                remainTime.Seconds, StringBagHelper.Translate("TimeS"));
                        }

                        // While a cooldown runs, only the gem-paid button is offered.
                        _play.gameObject.SetActive(false);
                        _playWithGem.gameObject.SetActive(true);
                    }
                }

                _locked.gameObject.SetActive(false);
                _lockedText.gameObject.SetActive(false);

                _highScoreNameGo.SetActive(true);
                _highScore.gameObject.SetActive(true);
            }
            else
            {
                // A locked game shows neither play button. The lock button and the unlock message
                // both show the required chapter number.
                _play.gameObject.SetActive(false);
                _playWithGem.gameObject.SetActive(false);

                _locked.gameObject.SetActive(true);

                _lockedButtonText.text = string.Format("# {0}", miniGameData.AvailableChapter);

                _lockedText.gameObject.SetActive(true);
                _lockedText.Text = StringBagHelper.Translate("UnlockChapter2_d", miniGameData.AvailableChapter);

                _highScoreNameGo.SetActive(false);
                _highScore.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// [閉じる]ボタン：クリック時の処理を行います。
        /// </summary>
        void OnCloseButtonClick()
        {
            Hide();
        }

        /// <summary>
        /// [<]ボタン：クリック時の処理を行います。
        /// </summary>
        void OnLeftButtonClick()
        {
            // Moving left from the first entry wraps to the last, so with three games cursor 0
            // becomes 2.
            _dataIdCursor--;
            if (_dataIdCursor < 0)
            {
                _dataIdCursor = _dataIdList.Count - 1;
            }

            SetMiniGameData(_dataIdList[_dataIdCursor]);
        }

        /// <summary>
        /// [>]ボタン：クリック時の処理を行います。
        /// </summary>
        void OnRightButtonClick()
        {
            // Moving right past the last entry wraps back to 0.
            _dataIdCursor++;
            if (_dataIdCursor >= _dataIdList.Count)
            {
                _dataIdCursor = 0;
            }

            SetMiniGameData(_dataIdList[_dataIdCursor]);
        }

        /// <summary>
        /// [プレイ(無料)]ボタン：クリック時の処理を行います。
        /// </summary>
        void OnPlayButtonClick()
        {
            StartCoroutine(ProcessStartMiniGame(_dataIdList[_dataIdCursor], false));
        }

        /// <summary>
        /// [プレイ(ジェム)]ボタン：クリック時の処理を行います。
        /// </summary>
        void OnPlayWithGemButtonClick()
        {
            StartCoroutine(ProcessStartMiniGame(_dataIdList[_dataIdCursor], true));
        }

        IEnumerator ProcessStartMiniGame(int dataId, bool isUseGem)
        {
            // Both play buttons are disabled while MiniGameProcessor.ProcessStartMiniGame runs, so
            // a second click cannot start another request. They are enabled again once it
            // finishes.
            _play.interactable = false;
            _playWithGem.interactable = false;

            yield return MiniGameProcessor.ProcessStartMiniGame(dataId, isUseGem);

            _play.interactable = true;
            _playWithGem.interactable = true;
        }

        /// <summary>
        /// ミニゲーム参照データを設定します。
        /// </summary>
        /// <param name="dataId">ミニゲーム参照データID</param>
        void SetMiniGameData(int dataId)
        {
            MiniGameData miniGameData = MiniGameData.Table.TryGet(dataId);

            _gameTitle.Text = miniGameData.Name;

            _thumbnail.sprite = G.ResourceManager.Load<Sprite>(miniGameData.ThumbnailPath);

            UcMiniGameScore ucMiniGameScore;
            G.UserContext.MiniGameScores.TryGetValue(dataId, out ucMiniGameScore);
            // A user with no score stored for this game sees 0.
            _highScore.text = (ucMiniGameScore != null) ? ucMiniGameScore.Score.ToString("N0") : "0";

            MiniGameRankData miniGameRankData;
            // A cached ranking is shown at once; otherwise the list is emptied. In both cases a
            // fetch follows, passing the cached Version, or 0 when there is no cache.
            if (G.MainContext.MiniGameRankDataCache.TryGetValue(dataId, out miniGameRankData))
            {
                SetRankData(miniGameRankData);
            }
            else
            {
                ClearRankData();
            }

            StartCoroutine(ProcessGetRankData(dataId, (miniGameRankData != null) ? miniGameRankData.Version : 0));
        }

        /// <summary>
        /// ランキングデータを取得します。
        /// </summary>
        /// <param name="dataId">参照データID</param>
        public IEnumerator ProcessGetRankData(int dataId, int cachedVersion)
        {
            // A wait dialog covers the request and is hidden before any error handling.
            UiManager.ShowWaitDialog(false);

            var task = G.User.GetMiniGameRankData(dataId, cachedVersion);
            yield return task.WaitHandle;

            UiManager.HideWaitDialog(false);

            // On failure, a message box is shown only for a ResultException, and the coroutine
            // waits for it to close. Any other exception ends the coroutine without a message, and
            // the rows stay as they were.
            if (task.Exception != null)
            {
                ResultException re = task.Exception as ResultException;
                if (re != null)
                {
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                }

                yield break;
            }

            // Item2 holds the encoded ranking. Null ends the coroutine without touching the list,
            // and an empty array leaves the cache unchanged. A non-empty array is decoded with the
            // protobuf serializer and offered to the cache through TrySetMiniGameRankData.
            byte[] rankDataEncoded = task.Result.Item2;
            if (rankDataEncoded == null)
            {
                yield break;
            }
            else if (rankDataEncoded.Length > 0)
            {
                MiniGameRankData miniGameRankData = new MiniGameRankData();
                miniGameRankData.Decode(rankDataEncoded, new DomainProtobufSerializer());

                G.MainContext.TrySetMiniGameRankData(dataId, miniGameRankData);
            }

            // The cache is read with the indexer, so an entry for dataId is expected here even
            // when the array was empty.
            SetRankData(G.MainContext.MiniGameRankDataCache[dataId]);
        }

        void ClearRankData()
        {
            Pooled.DespawnChildren(_rankContent);
        }

        /// <summary>
        /// ランキングデータを設定します。
        /// </summary>
        /// <param name="rankData"></param>
        public void SetRankData(MiniGameRankData rankData)
        {
            // 他のミニゲームの情報なら捨てます
            var dataId = rankData.DataId;
            // Fetches are asynchronous, so a reply for a game the user has since arrowed away from
            // arrives here and is dropped by this check.
            if (_dataIdList[_dataIdCursor] != dataId)
            {
                return;
            }

            // 古い情報を削除する
            Pooled.DespawnChildren(_rankContent);

            if (rankData.RankerList != null)
            {
                foreach (MiniGameRanker ranker in rankData.RankerList)
                {
                    Transform rankTransform = Pooled.Spawn("Ui", _rankSlot, _rankContent);

                    rankTransform.gameObject.SetActive(true);

                    // Striping: the row background is enabled when _rankContent's child count
                    // after this spawn is even, so the second, fourth and later even rows get a
                    // background.
                    rankTransform.GetComponent<Image>().enabled = ((_rankContent.childCount % 2) == 0);

                    rankTransform.FindChildDeep("Rank").GetComponent<Text>().text = ranker.Rank.ToString();
                    rankTransform.FindChildDeep("Name").GetComponent<Text>().text = ranker.UserName;
                    rankTransform.FindChildDeep("Score").GetComponent<Text>().text = ranker.Score.ToString("N0");

                    Image medalImage = rankTransform.FindChildDeep("Medal").GetComponent<Image>();

                    string spritePath = string.Empty;

                    // Ranks 1 to 3 map to medal sprites. Any other rank leaves the path empty, and
                    // the medal object is shown only when Load returns a sprite.
                    switch (ranker.Rank)
                    {
                        case 1: spritePath = "IC_GoldMedal"; break;
                        case 2: spritePath = "IC_SilverMedal"; break;
                        case 3: spritePath = "IC_BronzeMedal"; break;
                    }

                    medalImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/{0}", spritePath));
                    medalImage.gameObject.SetActive(medalImage.sprite != null);
                }
            }
        }
    }
}
