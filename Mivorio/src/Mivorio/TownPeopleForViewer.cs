/*
 * Drives one wandering townsperson. Setup reads the person's table row, gives it a slightly random
 * walking speed and starts two coroutines that share the _isInterrupt flag. ProcessAI runs once
 * per frame and hands control to an interrupt, idle or move handler. The idle handler waits a
 * random time, picks a random stopping waypoint on the path for the person's role and switches to
 * Move. The move handler steps along that path and returns to Idle at its end. ProcessTalk raises
 * _isInterrupt now and then, and ProcessAI turns that into a two-second speech balloon before
 * going back to the earlier state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine.Unity;

namespace Mivorio
{
    public class TownPeopleForViewer : CbUnit
    {
        /// <summary>
        /// The waypoints for the current trip, as returned by PathFinder. It is null between trips,
        /// and ProcessMoveState treats null or empty as a signal to go back to Idle.
        /// </summary>
        private List<WayPoint> _wayPointPath;
        /// <summary>
        /// The index of the next waypoint to walk toward. It is reset to 0 when a trip ends.
        /// </summary>
        private int _wayPointPathIndex;
        private Canvas _canvas;
        /// <summary>
        /// Set by ProcessTalk and cleared at the end of ProcessInterruptState. ProcessAI checks it
        /// before the state, so a pending talk takes priority over Idle and Move.
        /// </summary>
        private bool _isInterrupt;

        protected override void Awake()
        {
            base.Awake();
            _canvas = transform.Find("Canvas").GetComponent<Canvas>();
        }

        public override void Setup()
        {
            base.Setup();

            var peopleData = Domain.TownPeopleData.Table.TryGet(DataId);
            // Integer Random.Range excludes its upper bound, so the bonus is 0 to 9. For example,
            // a table speed of 40 gives 40 to 49.
            MoveSpeed = peopleData.MoveSpeed + UnityEngine.Random.Range(0, 10);
            if (!string.IsNullOrEmpty(peopleData.PrefixAniName))
            {
                _prefixAnimationName = peopleData.PrefixAniName;
            }
            
            StartCoroutine(ProcessAI(peopleData));
            StartCoroutine(ProcessTalk());
        }
        
        IEnumerator ProcessAI(Domain.TownPeopleData peopleData)
        {
            yield return new WaitForSeconds(1f);

            while (true)
            {
                if (_isInterrupt)
                {
                    yield return ProcessInterruptState(peopleData);
                }
                else if (State == UnitState.T.Idle)
                {
                    yield return ProcessIdleState(peopleData);
                }
                else if (State == UnitState.T.Move)
                {
                    yield return ProcessMoveState();
                }

                // Each pass yields one frame, so a move step runs at most once per frame.
                yield return null;
            }
        }
        
        IEnumerator ProcessInterruptState(Domain.TownPeopleData peopleData)
        {
            // The earlier state is saved so that a talk in the middle of a walk resumes Move with
            // the same path and index.
            var curState = State;
            State = UnitState.T.Idle;
            Dir = Direction.T.Down;
            
            // 채팅을 띄운다.
            var bmGo = Pooled.SpawnUi("BalloonMessage", _canvas.transform).gameObject;
            var ifBm = bmGo.GetComponent<IfBalloonMessage>();
            var adviserStat = G.UserContext.GetAdviserStat(peopleData.Id);
            // The adviser grade picks the talk group only when the user has an adviser stat for
            // this person's id. Otherwise the group is None.
            var groupType = adviserStat != null ? peopleData.GetGroupTypeByAdviser(adviserStat.GradeType) : Domain.TownBuildingGroupType.None;
            var sayTalkData = Domain.TalkData.Table.PickSayDataForPeople(groupType);
            // The balloon setup can write _customAnimationName through the ref. That name is
            // cleared again after the balloon is hidden.
            sayTalkData.TalkItem.SetBalloonMessage(ifBm, null, ref _customAnimationName);
            
            // 몇초간 이미지와 채팅메세지를 보인다..
            yield return new WaitForSeconds(2f);

            // 채팅을 제거한다.
            ifBm.Hide(0.2f);
            // Waits 0.3 s, slightly longer than the 0.2 s hide, so the balloon finishes fading
            // before it goes back to the pool.
            yield return new WaitForSeconds(0.3f);

            State = curState;
            _customAnimationName = string.Empty;
            _isInterrupt = false;
            Pooled.Despawn(bmGo, false);

            yield return null;
        }

        IEnumerator ProcessIdleState(Domain.TownPeopleData peopleData)
        {
            // Gives 1 to 99 ticks of 0.1 s, so 0.1 to 9.9 s of waiting. This loop does not check
            // _isInterrupt, so a talk waits until the idle step returns.
            int readyCount = UnityEngine.Random.Range(1, 100);
            while (readyCount > 0)
            {
                yield return new WaitForSeconds(0.1f);
                --readyCount;
            }

            var pathWayPoints = MapData.GetWayPointsByPathType(GetWayPointPathTypeByRole());
            // Only waypoints whose path has no event sorting layer name can be picked as a
            // destination.
            var stopablePoints = pathWayPoints.Where(p => string.IsNullOrEmpty(p.Path.EventSortingLayerName)).ToList();
            _wayPointPath = PathFinder.GetPath(WayPoint.Key, stopablePoints[UnityEngine.Random.Range(0, stopablePoints.Count)].Key);
            State = UnitState.T.Move;
        }

        Domain.WayPointPathType GetWayPointPathTypeByRole()
        {
            var peopleData = Domain.TownPeopleData.Table.TryGet(DataId);
            if (peopleData.Role == Domain.TownPeopleRole.AffectionAdviser)
            {
                return Domain.WayPointPathType.AffectionAdviser;
            }
            else if (peopleData.Role == Domain.TownPeopleRole.SpecialSite)
            {
                return Domain.WayPointPathType.Propaganda;
            }

            return Domain.WayPointPathType.Common;
        }

        IEnumerator ProcessMoveState()
        {
            if (_wayPointPath == null || _wayPointPath.Count == 0)
            {
                State = UnitState.T.Idle;
                yield break;
            }

            var wayPoint = _wayPointPath[_wayPointPathIndex];
            // Uses unscaled delta time, so walking speed ignores Time.timeScale. Each frame moves
            // at most MoveSpeed times the frame time.
            var newPosition = Vector3.MoveTowards(LocalPosition, wayPoint.Position, MoveSpeed * Time.unscaledDeltaTime);
            Dir = Direction.CalcDiagonalDirection(LocalPosition, newPosition);
            SetPosition(newPosition);

            float sqrDistance = (LocalPosition - wayPoint.Position).sqrMagnitude;
            // A squared distance below 1 means within 1 unit. The unit then counts as having
            // reached the waypoint and records it as its current WayPoint.
            if (sqrDistance < 1f)
            {
                WayPoint = wayPoint;
                ++_wayPointPathIndex;
            }
            
            // After the last waypoint, the unit faces down, goes back to Idle and drops the path,
            // so the next idle step plans a new trip.
            if (_wayPointPathIndex >= _wayPointPath.Count)
            {
                Dir = Direction.T.Down;
                State = UnitState.T.Idle;
                _wayPointPathIndex = 0;
                _wayPointPath = null;
            }
        }

        IEnumerator ProcessTalk()
        {
            while (true)
            {
                // Waits 5 to 30 s before each attempt. A talk that is still pending is left alone.
                // After raising one, a further 10 to 30 s pass, so raises come at least 15 s
                // apart.
                yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 30f));

                if (_isInterrupt)
                {
                    continue;
                }

                _isInterrupt = true;
                yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 30f));
            }
        }
    }
}
