/*
 * Drives a town animal that alternates between idling and walking along a waypoint path. Setup
 * reads the animal's data, adds a random 0 to 9 to its move speed and starts ProcessAI, which
 * after one second loops forever, running the idle or move step that matches State. Idling waits 2
 * to 5 seconds, then the first time builds a path from the current waypoint to its last linked
 * waypoint, and later times flips direction, and switches to Move. Moving advances along the path
 * each frame and returns to Idle at either end.
 */
using Domain;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mivorio
{
    public class TownAnimal : CbUnit
    {
        List<WayPoint> _wayPointPath;
        int _wayPointPathIndex;
        bool _isReverse;

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Setup()
        {
            base.Setup();
            
            TownAnimalData animalData = TownAnimalData.Table.TryGet(DataId);
            // Integer Random.Range excludes 10, so speed gains 0 to 9.
            MoveSpeed = animalData.MoveSpeed + Random.Range(0, 10);

            StartCoroutine(ProcessAI(animalData));
        }

        IEnumerator ProcessAI(TownAnimalData animalData)
        {
            yield return new WaitForSeconds(1f);

            while (true)
            {
                if (State == UnitState.T.Idle)
                {
                    // Waits for the nested coroutine to finish before State is checked again.
                    yield return ProcessIdleState(animalData);
                }
                else if (State == UnitState.T.Move)
                {
                    yield return ProcessMoveState();
                }

                // Yielding null runs one step per frame, so each move step covers one frame's
                // distance.
                yield return null;
            }
        }

        IEnumerator ProcessIdleState(TownAnimalData animalData)
        {
            yield return new WaitForSeconds(Random.Range(2, 6));

            if (_wayPointPath == null)
            {
                List<int> keys = MapData.GetLinkedWayPointKeysByKey(WayPoint.Key);
                // The path is built once and reused; each later idle only reverses direction along
                // it.
                _wayPointPath = PathFinder.GetPath(WayPoint.Key, keys[keys.Count - 1]);
            }
            else
            {
                _isReverse = !_isReverse;
            }

            State = UnitState.T.Move;
        }

        IEnumerator ProcessMoveState()
        {
            if (_wayPointPath == null || _wayPointPath.Count == 0)
            {
                State = UnitState.T.Idle;
                yield break;
            }

            WayPoint nextWayPoint = _wayPointPath[_wayPointPathIndex];
            // Moves at most MoveSpeed * deltaTime toward the target waypoint; e.g. speed 50 at
            // 0.02 s moves 1 unit.
            Vector3 nextPosition = Vector3.MoveTowards(LocalPosition, nextWayPoint.Position, MoveSpeed * Time.deltaTime);
            Dir = Direction.CalcDiagonalDirection(LocalPosition, nextPosition);
            SetPosition(nextPosition);

            float sqDist = (LocalPosition - nextWayPoint.Position).sqrMagnitude;
            // Within 1 unit (squared distance below 1) the waypoint counts as reached and the
            // index steps in the current direction.
            if (sqDist < 1f)
            {
                WayPoint = nextWayPoint;
                _wayPointPathIndex += _isReverse ? -1 : 1;
            }
    
            // Past either end, the index is set back to the end just reached; e.g. with 4 points,
            // passing index 3 sets it to 3, and after the next idle flips direction, 3 is already
            // reached and the walk continues 2, 1, 0.
            if (_wayPointPathIndex < 0 || _wayPointPathIndex >= _wayPointPath.Count)
            {
                State = UnitState.T.Idle;
                _wayPointPathIndex = _isReverse ? 0 : _wayPointPath.Count - 1;
            }
        }
    }
}
