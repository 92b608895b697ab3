/*
 * Runs one wandering town character as a set of coroutines that share this object's fields. An AI
 * loop idles, walks waypoint paths and plays out interrupts. An event timer periodically requests
 * a talk balloon. A quest loop claims one of two global acceptor slots and shows quest balloons.
 * Paraders get a loop that follows the carnival state and adjusts speed. Clicks and timers never
 * act directly: they set _interruptType, and the AI loop handles it and then restores the prior
 * state. Awake must run before Setup, because Setup uses the cached button.
 */
using Domain;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class TownPeople : CbUnit
    {
        /// <summary>
        /// The pending interruption that the AI loop handles next; None leaves it free to idle or
        /// move. OnButtonClick sets Reaction, ProcessEvent sets Talk, and the quest, carnival and
        /// parader-tutorial paths set Dialog.
        /// </summary>
        private enum InterruptType
        {
            None,
            Reaction,
            Talk,
            Dialog,
        }

        /// <summary>
        /// Waypoints walked in order, taken from PathFinder; null or empty makes ProcessMoveState
        /// fall back to Idle. _wayPointPathIndex is the next target in it and is reset to 0 when
        /// the path ends.
        /// </summary>
        private List<WayPoint> _wayPointPath;
        private int _wayPointPathIndex;
        /// <summary>
        /// Layer that OnGeCarnivalStopped restores for paraders. ApplyWayPointEvent overwrites it
        /// during a carnival with the current path's event layer; until then it stays Default.
        /// </summary>
        private string _keepSortingLayerName = SortingLayerName.Default;

        /// <summary>
        /// Set once the character is sent toward an exit, or, for paraders, after they pick their
        /// next path. The AI loop ends at the next Idle, ProcessEvent stops, and ProcessQuest stops
        /// claiming slots.
        /// </summary>
        private bool _isWaitForExit;

        private Canvas _canvas;
        private Button _button;

        private InterruptType _interruptType;
        /// <summary>
        /// Clicks counted while a Talk balloon is showing; the talk loop breaks as soon as it is
        /// above zero.
        /// </summary>
        private int _interruptTalkStepIndex;
        /// <summary>
        /// Number of moves a Visitor has started; at 3 the visitor heads for an exit instead.
        /// </summary>
        private int _moveCount;

        /// <summary>
        /// Modal whose closing ends a Dialog interrupt; its Hidden handler sets this to null, and
        /// ProcessInterruptState waits for that.
        /// </summary>
        private UiDialogHandle _dialogHandle;

        protected override void Awake()
        {
            base.Awake();

            _canvas = transform.Find("Canvas").GetComponent<Canvas>();
            _button = _canvas.transform.Find("Button").GetComponent<Button>();
        }

        private void OnEnable()
        {
            // Paired with OnDisable, so the carnival handlers only fire while this object is
            // enabled.
            G.GameEventSystem.RegisterHandler(typeof(GeCarnivalStarted), OnGeCarnivalStarted);
            G.GameEventSystem.RegisterHandler(typeof(GeCarnivalStopped), OnGeCarnivalStopped);
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeCarnivalStarted), OnGeCarnivalStarted);
            G.GameEventSystem.UnregisterHandler(typeof(GeCarnivalStopped), OnGeCarnivalStopped);
        }

        /// <summary>
        /// Non-paraders are lifted to the OverDefault layer and tinted gray while the carnival
        /// plays; paraders and unknown DataIds are left as they are.
        /// </summary>
        private void OnGeCarnivalStarted(IGameEvent arg)
        {
            var peopleData = TownPeopleData.Table.TryGet(DataId);
            if (peopleData == null || peopleData.Role == TownPeopleRole.Parader)
            {
                return;
            }

            foreach (var renderer in GetComponentsInChildren<MeshRenderer>(true))
            {
                renderer.sortingLayerName = SortingLayerName.OverDefault;
            }

            skeletonAnimationFront.skeleton.SetColor(Color.gray);
            skeletonAnimationBack.skeleton.SetColor(Color.gray);
        }

        /// <summary>
        /// Paraders, and unknown DataIds, get _keepSortingLayerName back; everyone else returns to
        /// Default and a white tint.
        /// </summary>
        private void OnGeCarnivalStopped(IGameEvent arg)
        {
            var peopleData = TownPeopleData.Table.TryGet(DataId);
            if (peopleData == null || peopleData.Role == TownPeopleRole.Parader)
            {
                foreach (var renderer in GetComponentsInChildren<MeshRenderer>(true))
                {
                    renderer.sortingLayerName = _keepSortingLayerName;
                }
                return;
            }

            foreach (var renderer in GetComponentsInChildren<MeshRenderer>(true))
            {
                renderer.sortingLayerName = SortingLayerName.Default;
            }

            skeletonAnimationFront.skeleton.SetColor(Color.white);
            skeletonAnimationBack.skeleton.SetColor(Color.white);
        }

        /// <summary>
        /// Paraders keep their exact table speed and get ProcessParader. Others get ProcessEvent
        /// and ProcessQuest and a speed of base plus a random 0 to 9, since the integer
        /// Random.Range excludes its upper bound; for example, base 40 becomes 40 to 49. ProcessAI
        /// starts for every role.
        /// </summary>
        public override void Setup()
        {
            base.Setup();

            _button.onClick.AddListener(OnButtonClick);

            var peopleData = TownPeopleData.Table.TryGet(DataId);

            if (!string.IsNullOrEmpty(peopleData.PrefixAniName))
            {
                _prefixAnimationName = peopleData.PrefixAniName;
            }

            StartCoroutine(ProcessAI(peopleData));

            if (peopleData.Role == TownPeopleRole.Parader)
            {
                MoveSpeed = peopleData.MoveSpeed;

                // A parader created while a carnival is already playing must start above the
                // dimmed crowd.
                if (G.MainContext.IsCarnivalPlay)
                {
                    foreach (var renderer in GetComponentsInChildren<MeshRenderer>(true))
                    {
                        renderer.sortingLayerName = SortingLayerName.OverDefault;
                    }
                }

                StartCoroutine(ProcessParader(peopleData));
            }
            else
            {
                MoveSpeed = peopleData.MoveSpeed + Random.Range(0, 10);
                StartCoroutine(ProcessEvent(peopleData));
                StartCoroutine(ProcessQuest(peopleData));
            }
        }

        protected override void ApplyWayPointEvent()
        {
            var peopleData = TownPeopleData.Table.TryGet(DataId);
            // && binds before ||, so the early return covers null data or a parader during
            // carnival play; it only records the path's event layer and skips the base handling.
            if (peopleData == null || peopleData.Role == TownPeopleRole.Parader && G.MainContext.IsCarnivalPlay)
            {
                // 오케스트라는 고유한 노드를 탄다.
                _keepSortingLayerName = this.WayPoint.Path.EventSortingLayerName;
                return;
            }

            // 오케스트라가 아닌 캐릭터는 기존대로 동작
            base.ApplyWayPointEvent();
        }

        /// <summary>
        /// Checks run in order: Normal UI mode, interaction area, quest holder (quest dialog),
        /// parader (carnival dialog), carnival play (ignored), then the tutorial gate. An idle
        /// character starts a Reaction, and a Talk in progress counts the click toward opening the
        /// quiz. A Reaction or Dialog already running ignores the click.
        /// </summary>
        private void OnButtonClick()
        {
            if (G.MainContext.GameUIMode != GameUIMode.Normal)
            {
                // 평상 시 일 때만 반응
                return;
            }

            if (IsInInteractionArea == false)
            {
                return;
            }

            if (IsQuestAcceptor() == true)
            {
                OnButtonClickForQuest();
                return;
            }

            var peopleData = TownPeopleData.Table.TryGet(DataId);
            if (peopleData.Role == TownPeopleRole.Parader)
            {
                OnButtonClickForParader();
                return;
            }

            if(G.MainContext.IsCarnivalPlay == true)
            {
                // 무시
                return;
            }

            if((int)G.UserContext.User.TutorialStep < (int)TutorialStep.Town_Appeared)
            {
                return;
            }

            if (_interruptType == InterruptType.None)
            {
                _interruptType = InterruptType.Reaction;
            }
            else if (_interruptType == InterruptType.Talk)
            {
                _interruptTalkStepIndex++;
            }
        }

        /// <summary>
        /// Waits one second, then runs one decision per frame. A pending interrupt is checked
        /// first, so it preempts idling and moving. Each branch runs its nested coroutine to
        /// completion before the frame yield. The loop only ends through the exit branch.
        /// </summary>
        private IEnumerator ProcessAI(TownPeopleData peopleData)
        {
            yield return new WaitForSeconds(1f);

            while (true)
            {
                if (_interruptType != InterruptType.None)
                {
                    yield return ProcessInterruptState(peopleData);
                }
                else if (State == UnitState.T.Idle)
                {
                    // The exit path has already been walked, so reaching Idle again means the
                    // character stands at the exit.
                    if (_isWaitForExit == true)
                    {
                        IsWaitForExit = true;
                        break;
                    }

                    yield return ProcessIdleState(peopleData);
                }
                else if (State == UnitState.T.Move)
                {
                    yield return ProcessMoveState();
                }
                yield return null;
            }
        }

        /// <summary>
        /// Saves the state and forces Idle so movement pauses facing down, then restores it at the
        /// end. The path and index are untouched, so a walk resumes at the same waypoint.
        /// </summary>
        private IEnumerator ProcessInterruptState(TownPeopleData peopleData)
        {
            var curState = State;
            State = UnitState.T.Idle;

            Dir = Direction.T.Down;
            // The balloon canvas uses the unit's own layer so the balloon draws with the
            // character.
            _canvas.sortingLayerName = GetSortingLayerName();
            if (_interruptType != InterruptType.Dialog)
            {
                var bmGo = Pooled.SpawnUi("BalloonMessage", _canvas.transform).gameObject;
                var ifBm = bmGo.GetComponent<IfBalloonMessage>();

                switch (_interruptType)
                {
                    case InterruptType.Reaction:
                        {
                            var adviserStat = G.UserContext.GetAdviserStat(peopleData.Id);

                            // Non-advisers get group None. SetBalloonMessage may set
                            // _customAnimationName through the ref, and it is cleared when the
                            // interrupt ends.
                            var groupType = adviserStat != null ? peopleData.GetGroupTypeByAdviser(adviserStat.GradeType) : TownBuildingGroupType.None;
                            var sayTalkData = TalkData.Table.PickSayDataForPeople(groupType);

                            sayTalkData.TalkItem.SetBalloonMessage(ifBm, OnButtonClick, ref _customAnimationName);

                            yield return new WaitForSeconds(2f);
                        }

                        // The 0.3 second wait lets the 0.2 second hide finish before the balloon
                        // is despawned below.
                        ifBm.Hide(0.2f);
                        yield return new WaitForSeconds(0.3f);

                        // Reports the reaction without waiting for a reply.
                        G.User.WithNoReply().ReactWithTownPeople();
                        break;

                    case InterruptType.Talk:
                        {
                            // Without event data or a quiz, leaving the switch despawns the
                            // balloon unused.
                            if (peopleData.Event == null)
                            {
                                break;
                            }

                            var groupType = TownBuildingGroupType.None;
                            // Random.Range(0, 100) gives 0 to 99, so with GroupTalkPb 30 the
                            // values 0 to 30 match, which is a 31% chance of a group-specific
                            // quiz.
                            if (Random.Range(0, 100) <= peopleData.Event.GroupTalkPb)
                            {
                                var adviserStat = G.UserContext.GetAdviserStat(peopleData.Id);
                                groupType = adviserStat != null ? peopleData.GetGroupTypeByAdviser(adviserStat.GradeType) : TownBuildingGroupType.None;
                            }


                            var quizTalkData = TalkData.Table.PickQuizTalkData(groupType, G.UserContext.User.Chapter);
                            if (quizTalkData == null)
                            {
                                break;
                            }

                            // 우선적으로 보이기 위해
                            _canvas.sortingOrder++;

                            // 300 ticks of 0.1 second is about 30 seconds. The shake at 50
                            // remaining comes about 25 seconds in. A carnival hide suspends the
                            // count.
                            var waitCount = 300;

                            ifBm.SetIcon("Texture/Ui/IC_Balloon_talk", OnButtonClick, isBalloonIcon: true);

                            _interruptTalkStepIndex = 0;
                            while (waitCount > 0)
                            {
                                yield return new WaitForSeconds(0.1f);
                                waitCount--;

                                if(waitCount == 50)
                                {
                                    // 흔들흔들
                                    ifBm.Shake();
                                }

                                if(G.MainContext.IsCarnivalPlay == true)
                                {
                                    yield return HideBalloonForCarnival(ifBm);
                                }

                                // A click breaks out with waitCount still above zero, which
                                // selects the quiz dialog below; a timeout reaches zero and skips
                                // it.
                                if (_interruptTalkStepIndex > 0)
                                {
                                    break;
                                }
                            }

                            ifBm.Hide(0.2f);
                            yield return new WaitForSeconds(0.3f);

                            if (waitCount > 0)
                            {
                                var param = new IfQuizDialog.Param
                                {
                                    PeopleDataId = peopleData.Id,
                                    TalkData = quizTalkData,
                                };

                                // Waits until the quiz is closed before restoring the sorting
                                // order and ending the interrupt.
                                var handle = G.UiManager.ShowModalPrefab("Prefab/Ui/QuizDialog", UiManager.ModalOption.BlackCurtain, param);
                                yield return handle.WaitForHide();
                            }

                            // 우선 순위 원복
                            _canvas.sortingOrder--;
                            break;
                        }
                }

                Pooled.Despawn(bmGo);
            }
            else
            {
                // A Dialog interrupt shows no balloon and only holds the character until
                // _dialogHandle is cleared.
                yield return new WaitUntil(delegate ()
                {
                    return _dialogHandle == null;
                });
            }

            State = curState;
            _customAnimationName = string.Empty;
            _interruptType = InterruptType.None;

            yield return null;
        }

        /// <summary>
        /// Non-paraders first wait 1 to 99 ticks of 0.1 second so the crowd does not move in step.
        /// An interrupt aborts the wait with the state still Idle, so the AI loop handles the
        /// interrupt and re-enters here later.
        /// </summary>
        private IEnumerator ProcessIdleState(TownPeopleData peopleData)
        {
            if (peopleData.Role != TownPeopleRole.Parader)
            {
                // 자연스럽게 보이도록
                int readyCount = Random.Range(1, 100);

                while (readyCount > 0)
                {
                    yield return new WaitForSeconds(0.1f);
                    readyCount = readyCount - 1;

                    if (_interruptType != InterruptType.None)
                    {
                        yield break;
                    }
                }
            }

            if (IsQuestAcceptor() == false)
            {
                // && binds before ||: visitors after three moves, and activity characters not
                // assigned as advisers, leave. A quest holder never leaves.
                if (peopleData.Role == TownPeopleRole.Visitor && _moveCount >= 3 || peopleData.Role == TownPeopleRole.Activity && G.UserContext.IsAssignedAdviser(DataId) == false)
                {
                    // 이동 3회 후 or 어드바이저가 아닌 활동가
                    var exitPoints = MapData.GetWayPointsByPathType(WayPointPathType.Exit);
                    // Already standing on an exit means no path is needed; the flag alone ends the
                    // AI loop on its next pass.
                    if (exitPoints.Exists(wp => wp.Key == WayPoint.Key) == false)
                    {
                        _wayPointPath = PathFinder.GetPath(this.WayPoint.Key, exitPoints[Random.Range(0, exitPoints.Count)].Key);
                        State = UnitState.T.Move;
                    }

                    _isWaitForExit = true;

                    yield break;
                }

            }

            // Paraders walk one more path and are then flagged to leave when they go idle again.
            if (peopleData.Role == TownPeopleRole.Parader)
            {
                _isWaitForExit = true;
            }

            var pathWayPoints = MapData.GetWayPointsByPathType(GetWayPointPathTypeByRole());
            // Only waypoints without an event sorting layer can be destinations. At least one must
            // exist, or indexing the empty list throws.
            var stopablePoints = (from p in pathWayPoints
                                  where string.IsNullOrEmpty(p.Path.EventSortingLayerName)
                                  select p).ToList();

            _wayPointPath = PathFinder.GetPath(this.WayPoint.Key, stopablePoints[Random.Range(0, stopablePoints.Count)].Key);
            State = UnitState.T.Move;

            if (peopleData.Role == TownPeopleRole.Visitor)
            {
                _moveCount += 1;
            }
       }

        /// <summary>
        /// Common walks the Event paths, Parader the Carnival paths, and every other role the
        /// Normal paths.
        /// </summary>
        private WayPointPathType GetWayPointPathTypeByRole()
        {
            var peopleData = TownPeopleData.Table.TryGet(DataId);
            if (peopleData.Role == TownPeopleRole.Common)
            {
                return WayPointPathType.Event;
            }
            if (peopleData.Role == TownPeopleRole.Parader)
            {
                return WayPointPathType.Carnival;
            }
            return WayPointPathType.Normal;
        }

        /// <summary>
        /// Advances one frame and is called once per frame by the AI loop. MoveTowards never
        /// overshoots; at speed 40 and a 0.02 second frame it moves 0.8 units. A squared distance
        /// under 1, which is a distance under 1 unit, counts as arrival.
        /// </summary>
        private IEnumerator ProcessMoveState()
        {
            if (_wayPointPath == null || _wayPointPath.Count == 0)
            {
                State = UnitState.T.Idle;
                yield break;
            }

            var dstPt = _wayPointPath[_wayPointPathIndex];

            // 이동
            var next = Vector3.MoveTowards(LocalPosition, dstPt.Position, MoveSpeed * Time.deltaTime);
            Dir = Direction.CalcDiagonalDirection(LocalPosition, next);

            SetPosition(next);

            var sqrDist = (LocalPosition - dstPt.Position).sqrMagnitude;

            if (sqrDist < 1f)
            {
                WayPoint = dstPt;

                _wayPointPathIndex++;
            }

            // After the last waypoint the character faces down, goes Idle and drops the path, so
            // ProcessIdleState picks the next one.
            if (_wayPointPathIndex >= _wayPointPath.Count)
            {
                Dir = Direction.T.Down;
                State = UnitState.T.Idle;

                _wayPointPathIndex = 0;
                _wayPointPath = null;
            }
        }

        /// <summary>
        /// After 60 seconds, and only with a non-zero IntervalTime, it waits for the Town_Appeared
        /// tutorial step. Then every IntervalTime seconds it asks for a Talk interrupt. It skips
        /// the turn outside the interaction area, waits out carnival play and quest holding, and
        /// waits for the interrupt to finish before the next interval.
        /// </summary>
        private IEnumerator ProcessEvent(TownPeopleData peopleData)
        {
            yield return new WaitForSeconds(60);

            if (peopleData.Event == null || peopleData.Event.IntervalTime == 0)
            {
                yield break;
            }

            yield return new WaitUntil(delegate ()
            {
                return G.UserContext.User.TutorialStep >= TutorialStep.Town_Appeared;
            });

            while (true)
            {
                yield return new WaitForSeconds(peopleData.Event.IntervalTime);
                if (_isWaitForExit == true)
                {
                    // 퇴장 시
                    break;
                }

                if (IsInInteractionArea == false)
                {
                    continue;
                }

                if (G.MainContext.IsCarnivalPlay)
                {
                    yield return new WaitWhile(() => G.MainContext.IsCarnivalPlay);
                }

                if (IsQuestAcceptor() == true)
                {
                    yield return new WaitWhile(delegate ()
                    {
                        return IsQuestAcceptor() == true;
                    });

                    continue;
                }

                _interruptType = InterruptType.Talk;
                yield return new WaitUntil(() => _interruptType == InterruptType.None);
            }
        }

        /// <summary>
        /// Activity characters never offer quests. Common characters offer the town quest; every
        /// other role offers the time quest. In a tutorial the first attempt waits for chapter 1
        /// (Common) or 2 (others) or the tutorial's end; otherwise it waits 10 seconds. Afterwards
        /// it tries every 5 to 10 seconds, with Common first waiting for Town_Assigned.
        /// </summary>
        private IEnumerator ProcessQuest(TownPeopleData peopleData)
        {
            if (peopleData.Role == TownPeopleRole.Activity)
            {
                yield break;
            }

            if (G.UserContext.IsTutorial() == true)
            {
                if (peopleData.Role == TownPeopleRole.Common)
                {
                    yield return new WaitUntil(delegate ()
                    {
                        return G.UserContext.IsTutorial() == false || G.UserContext.User.Chapter >= 1;
                    });
                }
                else
                {
                    yield return new WaitUntil(delegate ()
                    {
                        return G.UserContext.IsTutorial() == false || G.UserContext.User.Chapter >= 2;
                    });
                }
            }
            else
            {
                yield return new WaitForSeconds(10);
            }

            while (true)
            {
                if ((int)G.UserContext.User.TutorialStep < (int)TutorialStep.Town_Assigned && peopleData.Role == TownPeopleRole.Common)
                {
                    yield return new WaitUntil(delegate ()
                    {
                        return (int)G.UserContext.User.TutorialStep >= (int)TutorialStep.Town_Assigned;
                    });
                }
                else
                {
                    yield return new WaitForSeconds(Random.Range(5f, 10f));
                }

                if(IsInInteractionArea == false)
                {
                    continue;
                }

                if (_isWaitForExit == true)
                {
                    // 퇴장 시 일초라도 빨리..
                    continue;
                }

                if(G.MainContext.IsCarnivalPlay == true)
                {
                    continue;
                }

                if (peopleData.Role == TownPeopleRole.Common)
                {
                    // The global slot lets only one character offer the town quest; it is released
                    // on assignment failure or when ProcessQuestInternal ends.
                    if (G.MainContext.TownQuestAcceptor == null)
                    {
                        // 퀘스트 점유
                        G.MainContext.TownQuestAcceptor = this;

                        // 퀘스트 시 인터럽트는 강제 종료
                        if (_interruptType != InterruptType.None)
                        {
                            _interruptType = InterruptType.None;
                        }
                        yield return ProcessAssignTownQuest(peopleData);
                    }
                }
                else
                {
                    if (G.MainContext.TimeQuestAcceptor == null)
                    {
                        // 퀘스트 점유
                        G.MainContext.TimeQuestAcceptor = this;

                        // A pending interrupt is dropped so the quest balloon takes over.
                        if (_interruptType != InterruptType.None)
                        {
                            _interruptType = InterruptType.None;
                        }

                        yield return ProcessAssignTimeQuest(peopleData);
                    }
                }
            }

        }

        /// <summary>
        /// A Ready quest is assigned on the server first. On failure a ResultException shows its
        /// message box and the slot is released. On success it waits for the user context to
        /// reflect the result, then shows the balloon for the quest's new state.
        /// </summary>
        private IEnumerator ProcessAssignTownQuest(TownPeopleData peopleData)
        {
            if (G.UserContext.TownQuest.State == QuestState.Ready)
            {
                var t = G.User.AssignTownQuest();
                yield return t.WaitHandle;
                if (t.Exception != null)
                {
                    var re = t.Exception as ResultException;
                    if (re != null)
                    {
                        yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                    }

                    G.MainContext.TownQuestAcceptor = null;
                    yield break;
                }

                yield return G.WaitForUserContextChanged(t.Result);
            }

            yield return ProcessQuestInternal(peopleData);
        }

        /// <summary>
        /// Same flow as ProcessAssignTownQuest, but for the time quest and its slot.
        /// </summary>
        private IEnumerator ProcessAssignTimeQuest(TownPeopleData peopleData)
        {
            if (G.UserContext.TimeQuest.State == QuestState.Ready)
            {
                var t = G.User.AssignTimeQuest();
                yield return t.WaitHandle;
                if (t.Exception != null)
                {
                    var re = t.Exception as ResultException;
                    if (re != null)
                    {
                        yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                    }
                    G.MainContext.TimeQuestAcceptor = null;
                    yield break;
                }

                yield return G.WaitForUserContextChanged(t.Result);
            }

            yield return ProcessQuestInternal(peopleData);
        }

        /// <summary>
        /// Shows an icon for the quest's state and re-chooses it whenever the state changes,
        /// polling every frame. New and Complete shake at once and then every 35 seconds. Any other
        /// state ends the loop, hides and despawns the balloon and releases this role's slot.
        /// Balloon clicks go to OnButtonClick, which opens the quest dialog for the holder.
        /// </summary>
        private IEnumerator ProcessQuestInternal(TownPeopleData peopleData)
        {
            var bmGo = Pooled.SpawnUi("BalloonMessage", _canvas.transform).gameObject;
            var ifBm = bmGo.GetComponent<IfBalloonMessage>();

            var isTown = peopleData.Role == TownPeopleRole.Common;
            var quest = isTown ? (IQuest)G.UserContext.TownQuest : G.UserContext.TimeQuest;
            var questDir = isTown ? "Town" : "Time";
            var lastState = quest.State;

            while (true)
            {
                bool isShake = false;
                if (quest.State == QuestState.New)
                {
                    ifBm.SetIcon(string.Format("Texture/Ui/Icon{0}QuestNew", questDir), OnButtonClick, isBalloonIcon: true);
                    ifBm.Shake(0.7f);
                    isShake = true;
                }
                else if (quest.State == QuestState.Doing)
                {
                    ifBm.SetIcon(string.Format("Texture/Ui/Icon{0}QuestDoing", questDir), OnButtonClick, isBalloonIcon: true);
                }
                else if (quest.State == QuestState.Complete)
                {
                    ifBm.SetIcon(string.Format("Texture/Ui/Icon{0}QuestComplete", questDir), OnButtonClick, isBalloonIcon: true);
                    ifBm.Shake(0.7f);
                    isShake = true;
                }
                else
                {
                    break;
                }

                var shakeIntervalTime = 0f;
                lastState = quest.State;

                while (lastState == quest.State)
                {
                    if (G.MainContext.IsCarnivalPlay == true)
                    {
                        // 다른 애니메이션 재생 중일때는 풍선 닫기
                        yield return HideBalloonForCarnival(ifBm);
                    }

                    if (isShake == true)
                    {
                        shakeIntervalTime += Time.deltaTime;
                        // Only frames that reach the yield add deltaTime, so time spent inside a
                        // carnival hide does not count toward the 35 seconds.
                        if (shakeIntervalTime > 35f)
                        {
                            // 35초 단위로 흔들
                            shakeIntervalTime = 0f;
                            ifBm.Shake();
                        }
                    }

                    yield return null;
                }
            }

            ifBm.Hide(0.2f);
            yield return new WaitForSeconds(0.3f);

            if (isTown)
            {
                G.MainContext.TownQuestAcceptor = null;
            }
            else
            {
                G.MainContext.TimeQuestAcceptor = null;
            }

            Pooled.Despawn(bmGo);
        }

        /// <summary>
        /// True when this character holds the slot for its role: the town slot for Common, the time
        /// slot for any other role.
        /// </summary>
        private bool IsQuestAcceptor()
        {
            // 점유하는 퀘스트 제공 유닛 여부 반환
            var peopleData = TownPeopleData.Table.TryGet(DataId);
            
            return (peopleData.Role == TownPeopleRole.Common && G.MainContext.TownQuestAcceptor == this) 
                ||  (peopleData.Role != TownPeopleRole.Common && G.MainContext.TimeQuestAcceptor == this);
        }

        /// <summary>
        /// Opens the town or time quest dialog and sets a Dialog interrupt so the AI loop holds
        /// still until it is hidden. On hide, a Common character whose town quest reached Clear
        /// schedules the closing narration.
        /// </summary>
        private void OnButtonClickForQuest()
        {
            if(G.MainContext.IsCarnivalPlay == true)
            {
                return;
            }
            var peopleData = TownPeopleData.Table.TryGet(DataId);
            var questDir = peopleData.Role == TownPeopleRole.Common ? "Town" : "Time";

            _dialogHandle = G.UiManager.ShowModalPrefab(string.Format("Prefab/Ui/{0}QuestDialog", questDir), UiManager.ModalOption.BlackCurtain);
            _dialogHandle.Hidden += delegate (UiDialog dlg, object returnValue)
            {
                _dialogHandle = null;
                if (peopleData.Role == TownPeopleRole.Common)
                {
                    // Note: QuestDialog 닫은 뒤 CompltedAllTownQuests 대사 나오는 경우가 있어서 코루틴으로
                    var ut = G.UserContext.TownQuest;
                    if (ut.State == QuestState.Clear)
                    {
                        StartCoroutine(ProcessTownQuestEndMessage());
                    }
                }
            };

            _interruptType = InterruptType.Dialog;
        }

        /// <summary>
        /// Waits one second after the quest dialog closes, then shows a single narration line in a
        /// talk dialog until it is dismissed.
        /// </summary>
        private IEnumerator ProcessTownQuestEndMessage()
        {
            yield return new WaitForSeconds(1f);

            var talkParam = new IfTalkDialog.Param()
            {
                TalkList = new List<TownTalkData>
                {
                    new TownTalkData
                    {
                        Portrait = TownTalkData.PortraitType.Narration,
                        Name = StringBagHelper.Translate(TownTalkData.PortraitType.Narration),
                        Message = "#sb(CompletedAllTownQuests)",
                        Animation = "talk",
                        Sound = "Sound/Voice/PeopleVoice1"
                    }
                }
            };

            yield return G.UiManager.ShowModalPrefab("Prefab/Ui/TalkDialog", UiManager.ModalOption.BlackCurtain, talkParam).WaitForHide();
        }

        /// <summary>
        /// Before a carnival exists, the character waits to be in the area and shows the carnival
        /// icon. Up to the Town_Carnival tutorial step it hides the icon and waits up to 10 seconds
        /// for the start dialog; if none opened, a new handle and a Dialog interrupt hold the AI.
        /// It shows the icon again at Town_Carnival, then waits for the dialog and the carnival.
        /// Afterwards it tracks the carnival state.
        /// </summary>
        private IEnumerator ProcessParader(TownPeopleData peopleData)
        {
            if (G.MainContext.Carnival == null)
            {
                yield return new WaitUntil(() => IsInInteractionArea);

                var bmGo = Pooled.SpawnUi("BalloonMessage", _canvas.transform).gameObject;
                var ifBm = bmGo.GetComponent<IfBalloonMessage>();

                ifBm.SetIcon("Texture/Ui/IC_Balloon_carnibal", OnButtonClickForParader, isBalloonIcon: false);
                ifBm.SetIconPosOffset(0f, 8f);

                if ((int)G.UserContext.User.TutorialStep <= (int)TutorialStep.Town_Carnival)
                {
                    ifBm.Hide(0.2f);

                    var count = 100;

                    // 다이얼로그가 뜰 때 까지 기다림
                    while (count > 0)
                    {
                        yield return new WaitForSeconds(0.1f);
                        count--;

                        if (G.UiManager.GetAlreadyOpenDialog<IfCarnivalStartDialog>() != null)
                        {
                            break;
                        }
                    }

                    if (G.UiManager.GetAlreadyOpenDialog<IfCarnivalStartDialog>() == null)
                    {
                        _dialogHandle = new UiDialogHandle();
                        _interruptType = InterruptType.Dialog;
                    }

                    yield return new WaitUntil(delegate ()
                    {
                        return G.UserContext.User.TutorialStep == TutorialStep.Town_Carnival;
                    });

                    ifBm.Show(0.5f);

                    yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfCarnivalStartDialog>() != null);
                }

                yield return new WaitUntil(() => G.MainContext.Carnival != null);

                ifBm.Hide(0.2f);
                yield return new WaitForSeconds(0.3f);

                Pooled.Despawn(bmGo);
            }

            // Carnival is non-null here, either from the start or after the wait above.
            var lastCarnivalState = G.MainContext.Carnival.State;

            while (true)
            {
                if (lastCarnivalState != G.MainContext.Carnival.State)
                {
                    if (G.MainContext.Carnival.State == CarnivalState.End)
                    {
                        // On the change to End the parader leaves at double its table speed and
                        // this loop stops.
                        MoveSpeed = peopleData.MoveSpeed * 2;
                        break;
                    }

                    lastCarnivalState = G.MainContext.Carnival.State;
                }

                if (G.MainContext.Carnival.State == CarnivalState.Play)
                {
                    // RoundToInt keeps an integer speed; base 30 with scale 1.5 gives 45. It is
                    // recomputed every frame while Play lasts.
                    MoveSpeed = Mathf.RoundToInt(peopleData.MoveSpeed * G.MainContext.Carnival.ParaderMoveSpeedScale);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Works only before a carnival exists and once the tutorial has reached Town_Carnival. It
        /// opens the start dialog and holds the AI with a Dialog interrupt until the dialog is
        /// hidden.
        /// </summary>
        private void OnButtonClickForParader()
        {
            if(G.MainContext.Carnival != null)
            {
                return;
            }

            if ((int)G.UserContext.User.TutorialStep < (int)TutorialStep.Town_Carnival)
            {
                return;
            }

            _dialogHandle = G.UiManager.ShowModalPrefab(
                                                     "Prefab/Ui/CarnivalStartDialog",
                                                     UiManager.ModalOption.BlackCurtain
                                                     );
            _dialogHandle.Hidden += delegate (UiDialog dlg, object returnValue)
            {
                _dialogHandle = null;
            };
            _interruptType = InterruptType.Dialog;
        }

        /// <summary>
        /// Hides the balloon and suspends the calling coroutine until the carnival stops playing,
        /// then shows it again, so the caller's countdowns pause meanwhile.
        /// </summary>
        private IEnumerator HideBalloonForCarnival(IfBalloonMessage ifBm)
        {
            ifBm.Hide(0.2f);

            yield return new WaitWhile(() => G.MainContext.IsCarnivalPlay);

            ifBm.Show(0.5f);
        }
    }
}
