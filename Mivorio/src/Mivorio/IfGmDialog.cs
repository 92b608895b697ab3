/*
 * A dialog of buttons that change the player's resources and progress by sending requests through
 * G.GmUser. Awake finds each row under the scroll view by its child path and attaches listeners
 * that parse the row's input text and start a coroutine. Most of those coroutines hand their
 * request task to WaitForRequest, which waits for it and shows a message box when it fails with a
 * ResultException. ProcessTalk plays quiz dialogs one after another. ProcessRelocateTownByGm fades
 * out the town music before its request and hides this dialog only on success, while the carnival
 * button just sets IsCarnivalStart for other code to read.
 */
using DG.Tweening;
using System.Collections;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// The dialog's tree must contain CloseButton and ScrollView, and every row path used in Awake
    /// must exist under the scroll view's content, or Awake fails on a null lookup.
    /// </summary>
    public class IfGmDialog : UiDialog
    {
        InputField _goldInputField;
        InputField _gemInputField;
        InputField _pointInputField;
        InputField _basicTicketInputField;
        InputField _specialTicketInputField;
        InputField _chapterTotalProceedsInputField;
        InputField _timeInputField;
        InputField _timeQuestInputField;
        InputField _talkInputField;
        InputField _chapterInputField;
        InputField _reportField;

        /// <summary>
        /// Set to true only by the Carnival start button, and only while no carnival is playing;
        /// nothing in this class sets it back to false.
        /// </summary>
        public bool IsCarnivalStart { get; set; }

        void Awake() {
            // Closing uses the base dialog's close handler, with no extra steps.
            transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);

            var scrollView = transform.Find("ScrollView").GetComponent<ScrollRect>();

            // Gold
            _goldInputField = scrollView.content.Find("Gold/InputField").GetComponent<InputField>();
            // Empty or non-numeric text makes Parse throw inside the listener, so no coroutine
            // starts and no request is sent.
            scrollView.content.Find("Gold/Buttons/-Button").GetComponent<Button>().onClick.AddListener(() => {
                // Gold is parsed as a BigInteger, so amounts beyond the range of long are
                // accepted.
                var value = BigInteger.Parse(_goldInputField.text);
                StartCoroutine(ProcessDecGoldByGm(value));
            });
            scrollView.content.Find("Gold/Buttons/+Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = BigInteger.Parse(_goldInputField.text);
                StartCoroutine(ProcessIncGoldByGm(value));
            });

            // Gem
            _gemInputField = scrollView.content.Find("Gem/InputField").GetComponent<InputField>();
            scrollView.content.Find("Gem/Buttons/-Button").GetComponent<Button>().onClick.AddListener(() => {
                // Gem, point and ticket amounts are longs, so text beyond the long range throws
                // OverflowException before any request.
                var value = long.Parse(_gemInputField.text);
                StartCoroutine(ProcessDecGemByGm(value));
            });
            scrollView.content.Find("Gem/Buttons/+Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = long.Parse(_gemInputField.text);
                StartCoroutine(ProcessIncGemByGm(value));
            });

            // Point
            _pointInputField = scrollView.content.Find("Point/InputField").GetComponent<InputField>();
            scrollView.content.Find("Point/Buttons/-Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = long.Parse(_pointInputField.text);
                StartCoroutine(ProcessDecPointByGm(value));
            });
            scrollView.content.Find("Point/Buttons/+Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = long.Parse(_pointInputField.text);
                StartCoroutine(ProcessIncPointByGm(value));
            });

            // BasicTicket
            _basicTicketInputField = scrollView.content.Find("BasicTicket/InputField").GetComponent<InputField>();
            scrollView.content.Find("BasicTicket/Buttons/-Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = long.Parse(_basicTicketInputField.text);
                StartCoroutine(ProcessDecBasicTicketByGm(value));
            });
            scrollView.content.Find("BasicTicket/Buttons/+Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = long.Parse(_basicTicketInputField.text);
                StartCoroutine(ProcessIncBasicTicketByGm(value));
            });

            // SpecialTicket
            _specialTicketInputField = scrollView.content.Find("SpecialTicket/InputField").GetComponent<InputField>();
            scrollView.content.Find("SpecialTicket/Buttons/-Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = long.Parse(_specialTicketInputField.text);
                StartCoroutine(ProcessDecSpecialTicketByGm(value));
            });
            scrollView.content.Find("SpecialTicket/Buttons/+Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = long.Parse(_specialTicketInputField.text);
                StartCoroutine(ProcessIncSpecialTicketByGm(value));
            });

            // ChapterTotalProceeds
            _chapterTotalProceedsInputField = scrollView.content.Find("ChapterTotalProceeds/InputField").GetComponent<InputField>();
            scrollView.content.Find("ChapterTotalProceeds/Buttons/-Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = BigInteger.Parse(_chapterTotalProceedsInputField.text);
                StartCoroutine(ProcessDecTotalProceedsByGm(value));
            });
            scrollView.content.Find("ChapterTotalProceeds/Buttons/+Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = BigInteger.Parse(_chapterTotalProceedsInputField.text);
                StartCoroutine(ProcessIncTotalProceedsByGm(value));
            });

            // WorkTime
            _timeInputField = scrollView.content.Find("WorkTime/InputField").GetComponent<InputField>();
            // WorkTime has only an increase button, and its number is passed as minutes.
            scrollView.content.Find("WorkTime/Buttons/+Button").GetComponent<Button>().onClick.AddListener(() => {
                var value = int.Parse(_timeInputField.text);
                StartCoroutine(ProcessAddPlayBuildingTimeAllByGm(value));
            });

            // TownQuest
            scrollView.content.Find("TownQuest/Buttons/NowMissionButton").GetComponent<Button>().onClick.AddListener(() => {
                // Sends the index of the player's current town-quest mission.
                StartCoroutine(ProcessCompleteTownQuestMissionByGm(G.UserContext.TownQuestMission.Index));
            });
            scrollView.content.Find("TownQuest/Buttons/AllButton").GetComponent<Button>().onClick.AddListener(() => {
                // The All button sends -1 in place of a mission index.
                StartCoroutine(ProcessCompleteTownQuestMissionByGm(-1));
            });

            // TimeQuest
            _timeQuestInputField = scrollView.content.Find("TimeQuest/InputField").GetComponent<InputField>();
            // The number is passed as a remaining time in seconds.
            scrollView.content.Find("TimeQuest/Buttons/SetButton").GetComponent<Button>().onClick.AddListener(() => {
                var value = int.Parse(_timeQuestInputField.text);
                StartCoroutine(ProcessSetTimeQuestRemainTimeByGm(value));
            });

            // Carnival
            scrollView.content.Find("Carnival/Buttons/StartButton").GetComponent<Button>().onClick.AddListener(() => {
                // No request is sent here; the flag stays false if a carnival is already playing.
                if (G.MainContext.IsCarnivalPlay == false)
                    IsCarnivalStart = true;
            });

            // Totem
            scrollView.content.Find("Totem/Buttons/OffButton").GetComponent<Button>().onClick.AddListener(() => {
                StartCoroutine(ProcessDetachTotemBuffByGm());
            });

            // Talk
            _talkInputField = scrollView.content.Find("Talk/InputField").GetComponent<InputField>();
            scrollView.content.Find("Talk/Buttons/StartButton").GetComponent<Button>().onClick.AddListener(() => {
                var value = int.Parse(_talkInputField.text);
                StartCoroutine(ProcessTalk(value));
            });

            // Tutorial
            scrollView.content.Find("Tutorial/Buttons/FinishButton").GetComponent<Button>().onClick.AddListener(() => {
                // The finish request is only sent while the user is in the tutorial; otherwise the
                // click does nothing.
                if (G.UserContext.IsTutorial())
                    StartCoroutine(ProcessFinishTutorialByGm());
            });

            // Chapter
            _chapterInputField = scrollView.content.Find("Chapter/InputField").GetComponent<InputField>();
            scrollView.content.Find("Chapter/Buttons/NextChapterButton").GetComponent<Button>().onClick.AddListener(() => {
                var value = int.Parse(_chapterInputField.text);
                // The number is passed to the relocation request as a count.
                StartCoroutine(ProcessRelocateTownByGm(value));
            });

            // MiniGame
            scrollView.content.Find("MiniGame/Buttons/PlayButton").GetComponent<Button>().onClick.AddListener(() => {
                // Opens the mini-game dialog as a modal behind a black curtain, then hides this
                // dialog.
                G.UiManager.ShowModalPrefab("Prefab/Ui/MiniGameDialog", UiManager.ModalOption.BlackCurtain, null);
                Hide();
            });
        }

        /// <summary>
        /// Each Process wrapper only passes its request to WaitForRequest, so a failure ends in a
        /// message box and nothing is returned to the button handler.
        /// </summary>
        IEnumerator ProcessIncGoldByGm(BigInteger value) {
            yield return WaitForRequest(G.GmUser.IncGoldByGm(value));
        }

        IEnumerator ProcessDecGoldByGm(BigInteger value) {
            yield return WaitForRequest(G.GmUser.DecGoldByGm(value));
        }

        IEnumerator ProcessIncGemByGm(long value) {
            yield return WaitForRequest(G.GmUser.IncGemByGm(value));
        }

        IEnumerator ProcessDecGemByGm(long value) {
            yield return WaitForRequest(G.GmUser.DecGemByGm(value));
        }

        IEnumerator ProcessIncPointByGm(long value) {
            yield return WaitForRequest(G.GmUser.IncPointByGm(value));
        }

        IEnumerator ProcessDecPointByGm(long value) {
            yield return WaitForRequest(G.GmUser.DecPointByGm(value));
        }

        IEnumerator ProcessIncBasicTicketByGm(long value) {
            yield return WaitForRequest(G.GmUser.IncBasicTicketByGm(value));
        }

        IEnumerator ProcessDecBasicTicketByGm(long value) {
            yield return WaitForRequest(G.GmUser.DecBasicTicketByGm(value));
        }

        IEnumerator ProcessIncSpecialTicketByGm(long value) {
            yield return WaitForRequest(G.GmUser.IncSpecialTicketByGm(value));
        }

        IEnumerator ProcessIncTotalProceedsByGm(BigInteger value) {
            yield return WaitForRequest(G.GmUser.IncTotalProceedsByGm(value));
        }

        IEnumerator ProcessDecTotalProceedsByGm(BigInteger value) {
            yield return WaitForRequest(G.GmUser.DecTotalProceedsByGm(value));
        }

        IEnumerator ProcessDecSpecialTicketByGm(long value) {
            yield return WaitForRequest(G.GmUser.DecSpecialTicketByGm(value));
        }

        /// <summary>
        /// The whole value goes to a single request that covers every building.
        /// </summary>
        IEnumerator ProcessAddPlayBuildingTimeAllByGm(int minutes) {
            yield return WaitForRequest(G.GmUser.AddPlayBuildingTimeAllByGm(minutes));
        }

        IEnumerator ProcessCompleteTownQuestMissionByGm(int missionIndex) {
            yield return WaitForRequest(G.GmUser.CompleteTownQuestMissionByGm(missionIndex));
        }

        IEnumerator ProcessSetTimeQuestRemainTimeByGm(int seconds) {
            yield return WaitForRequest(G.GmUser.SetTimeQuestRemainTimeByGm(seconds));
        }

        IEnumerator ProcessDetachTotemBuffByGm() {
            yield return WaitForRequest(G.GmUser.DetachTotemBuffByGm());
        }

        /// <summary>
        /// Shifts this dialog's anchored y to -500 while the quizzes play, then puts back the saved
        /// position once the last quiz is done.
        /// </summary>
        IEnumerator ProcessTalk(int startId) {
            var rt = GetComponent<RectTransform>();
            var pos = rt.anchoredPosition;
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -500);

            // Collects the quizzes from every group type into one list.
            var quizDataList = new System.Collections.Generic.List<Domain.TalkData>();
            foreach (var dataList in Domain.TalkData.Table.QuizDataByGroupTypeList.Values) {
                quizDataList.AddRange(dataList);
            }
            // Sorting by Id makes the play order ascending by Id, whatever order the groups come
            // in.
            quizDataList.Sort((d0, d1) => { return d0.Id.CompareTo(d1.Id); });

            var startIndex = 0;
            // An unknown startId starts from the first quiz, and so does a known Id that is not
            // a quiz.
            if (Domain.TalkData.Table.ContainsKey(startId))
                startIndex = Mathf.Max(0, quizDataList.FindIndex(d => d.Id == startId));
            // With quiz Ids 5, 9 and 12 and startId 9, startIndex is 1, so quizzes 9 and 12 play.
            for (int i = startIndex; i < quizDataList.Count; ++i) {
                var talkData = quizDataList[i];
                // Every quiz is shown with the same fixed PeopleDataId.
                var param = new IfQuizDialog.Param() {
                    PeopleDataId = 140201001,
                    TalkData = talkData,
                };
                var handle = G.UiManager.ShowModalPrefab("Prefab/Ui/QuizDialog", UiManager.ModalOption.BlackCurtain, param);
                // Waits for each quiz dialog to close and then pauses one second, so only one quiz
                // modal is open at a time.
                yield return handle.WaitForHide();
                yield return new WaitForSeconds(1f);
            }

            rt.anchoredPosition = pos;
        }

        /// <summary>
        /// The IfTutorial object is destroyed even when the request fails, since WaitForRequest
        /// shows the error but does not stop this coroutine.
        /// </summary>
        IEnumerator ProcessFinishTutorialByGm() {
            yield return WaitForRequest(G.GmUser.FinishTutorialByGm());
            var tutorial = G.UiManager.GuiCanvas.GetComponentInChildren<IfTutorial>();
            if (tutorial != null)
                Destroy(tutorial.gameObject);
        }

        IEnumerator ProcessRelocateTownByGm(int count) {
            // The town music fades to silence over one second and is then stopped before the
            // request is sent, so it stays stopped even if relocation fails.
            var townData = Domain.TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
            G.SoundManager.SetVolume(townData.TownBgm, 0f, 1f);
            yield return new WaitForSeconds(1f);
            G.SoundManager.Stop(townData.TownBgm);

            var task = G.GmUser.RelocateTownByGm(count);
            yield return task.WaitHandle;
            // Handles errors the same way as WaitForRequest, but inline so that a failure can skip
            // the event and the Hide call.
            if (task.Exception != null) {
                var re = task.Exception as Domain.ResultException;
                if (re != null) yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();

                yield break;
            }

            // Only a successful relocation raises the start event and closes the dialog.
            G.GameEventSystem.TriggerEvent(new GeTownRelocateStarted());
            Hide();
        }

        /// <summary>
        /// Waits for the task to finish; a ResultException shows a message box with its result code
        /// and waits for it to close, while any other exception is dropped without a message.
        /// </summary>
        IEnumerator WaitForRequest(Akka.Interfaced.Task t) {
            yield return t.WaitHandle;
            if (t.Exception != null) {
                var re = t.Exception as Domain.ResultException;
                if (re != null) yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();

                yield break;
            }
        }
    }
}
