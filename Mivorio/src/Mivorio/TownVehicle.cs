/*
 * A town vehicle drives between path waypoints under a coroutine AI and shows a talk balloon when
 * tapped. Setup wires the tap handler, randomises speed and starts ProcessAI. ProcessAI alternates
 * an idle wait that picks the next path with per-frame move steps along it. After two trips the
 * vehicle heads to an exit waypoint, then sets IsWaitForExit and stops its loop. While the vehicle
 * is enabled, carnival start and stop events move its meshes between sorting layers and tint it
 * gray or back to white.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Domain;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Spine.Unity;

namespace Mivorio
{
    public class TownVehicle : CbUnit
    {
        /// <summary>
        /// The current route from PathFinder, with the index of the next waypoint to reach. Both
        /// are reset when the route ends.
        /// </summary>
        private List<WayPoint> _wayPointPath;
        private int _wayPointPathIndex;
        /// <summary>
        /// Set once the exit leg is chosen, so the next Idle pass ends the AI loop.
        /// </summary>
        private bool _isWaitForExit;
        private Canvas _canvas;
        private Button _button;
        /// <summary>
        /// Counts trips to ordinary stop points. At 2 the vehicle turns toward an exit.
        /// </summary>
        private int _moveCount;

        public TownVehicle()
        {
        }

        protected override void Awake()
        {
            base.Awake();

            this._canvas = transform.Find("Canvas").GetComponent<Canvas>();
            this._button = this._canvas.transform.Find("Button").GetComponent<Button>();
        }

        public override void Setup()
        {
            base.Setup();

            this._button.onClick.AddListener(this.OnButtonClick);

            var vehicleData = TownVehicleData.Table.TryGet(this.DataId);
            if (!string.IsNullOrEmpty(vehicleData.PrefixAniName))
            {
                this._prefixAnimationName = vehicleData.PrefixAniName;
            }

            // Random.Range with ints excludes the upper bound, so 0 to 9 is added. This spreads
            // vehicles of the same type apart.
            this.MoveSpeed = vehicleData.MoveSpeed + UnityEngine.Random.Range(0, 10);
            this.StartCoroutine(this.ProcessAI(vehicleData));
        }

        private void OnEnable()
        {
            G.GameEventSystem.RegisterHandler(typeof(GeCarnivalStarted), this.OnGeCarnivalStarted);
            G.GameEventSystem.RegisterHandler(typeof(GeCarnivalStopped), this.OnGeCarnivalStopped);
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeCarnivalStarted), this.OnGeCarnivalStarted);
            G.GameEventSystem.UnregisterHandler(typeof(GeCarnivalStopped), this.OnGeCarnivalStopped);
        }

        private void OnGeCarnivalStarted(IGameEvent arg)
        {
            var meshRenderList = GetComponentsInChildren<MeshRenderer>(true);
            foreach (var mesh in meshRenderList)
            {
                mesh.sortingLayerName = SortingLayerName.OverDefault;
            }

            this.skeletonAnimationFront.skeleton.SetColor(Color.gray);
            this.skeletonAnimationBack.skeleton.SetColor(Color.gray);
        }
        
        private void OnGeCarnivalStopped(IGameEvent arg)
        {
            var meshRenderList = GetComponentsInChildren<MeshRenderer>(true);
            foreach (var mesh in meshRenderList)
            {
                mesh.sortingLayerName = SortingLayerName.Default;
            }

            this.skeletonAnimationFront.skeleton.SetColor(Color.white);
            this.skeletonAnimationBack.skeleton.SetColor(Color.white);
        }

        private void OnButtonClick()
        {
            // Taps are ignored before the Nickname tutorial step, outside the play stage UI,
            // outside the interaction area and during a carnival.
            if (G.UserContext.User.TutorialStep < TutorialStep.Nickname)
            {
                return;
            }

            if (G.MainContext.GameUIMode != GameUIMode.PlayStageUi)
            {
                return;
            }

            if (!this.IsInInteractionArea)
            {
                return;
            }

            if (G.MainContext.IsCarnivalPlay)
            {
                return;
            }

            // The balloon sequence below targets this transform, so taps are ignored for the
            // roughly 2.3 s it runs. That also covers the balloon's own click callback.
            if (DOTween.IsTweening(this.transform))
            {
                return;
            }

            // The canvas takes the unit's sorting layer so the balloon draws with it.
            this._canvas.sortingLayerName = this.GetSortingLayerName();

            var bmGo = Pooled.SpawnUi("BalloonMessage", this._canvas.transform).gameObject;
            var ifBm = bmGo.GetComponent<IfBalloonMessage>();

            var vehicleData = TownVehicleData.Table.TryGet(this.DataId);
            var talkId = vehicleData.PickTalkData();
            var talkData = TalkData.Table.TryGet(talkId);

            if (talkData == null)
            {
                // Falls back to a generic vehicle line when the picked talk id has no entry.
                talkData = TalkData.Table.PickSayDataForVehicle();
            }
            
            // The ref argument sets _customAnimationName for the length of the balloon; the
            // sequence clears it at the end.
            talkData.TalkItem.SetBalloonMessage(ifBm, this.OnButtonClick, ref this._customAnimationName);

            // The balloon shows for 2 s, hides over 0.2 s inside a 0.3 s wait, then is despawned,
            // about 2.3 s in total.
            DOTween.Sequence().SetTarget(this.transform)
                .AppendInterval(2f)
                .AppendCallback(() => ifBm.Hide(0.2f))
                .AppendInterval(0.3f)
                .AppendCallback(() =>
                {
                    this._customAnimationName = string.Empty;
                    Pooled.Despawn(bmGo);
                });
        }

        private IEnumerator ProcessAI(TownVehicleData vehicleData)
        {
            yield return new WaitForSeconds(1f);

            while (true)
            {
                if (this.State == UnitState.T.Idle)
                {
                    // This is reached in Idle after the exit leg finishes, or at once when the
                    // vehicle was already on an exit. It raises IsWaitForExit and ends the
                    // coroutine.
                    if (this._isWaitForExit)
                    {
                        this.IsWaitForExit = true;
                        break;
                    }
                    else
                    {
                        yield return ProcessIdleState(vehicleData);
                    }
                }
                else if (this.State == UnitState.T.Move)
                {
                    yield return ProcessMoveState();
                }

                // ProcessMoveState finishes without waiting, so this yield makes each move step
                // take one frame.
                yield return null;
            }
        }

        private IEnumerator ProcessIdleState(TownVehicleData vehicleData)
        {
            // Waits 2 to 5 whole seconds, since the int overload excludes 6.
            yield return new WaitForSeconds(UnityEngine.Random.Range(2, 6));

            if (this._moveCount >= 2)
            {
                var exitWayPoints = this.MapData.GetWayPointsByPathType(WayPointPathType.VehicleExit);
                // If the vehicle already stands on an exit it does not move, but the flag below
                // still ends the AI at the next Idle pass.
                if (!exitWayPoints.Exists(wp => wp.Key == WayPoint.Key))
                {
                    this._wayPointPath = this.PathFinder.GetPath(this.WayPoint.Key,
                        exitWayPoints[UnityEngine.Random.Range(0, exitWayPoints.Count)].Key);
                    this.State = UnitState.T.Move;
                }

                this._isWaitForExit = true;
                yield break;
            }

            var pathWayPoints = this.MapData.GetWayPointsByPathType(WayPointPathType.VehiclePath);
            // Stop points are vehicle path waypoints without an EventSortingLayerName.
            var stopablePoints = pathWayPoints.Where(p => string.IsNullOrEmpty(p.Path.EventSortingLayerName)).ToList();
            this._wayPointPath = this.PathFinder.GetPath(this.WayPoint.Key, stopablePoints[UnityEngine.Random.Range(0, stopablePoints.Count)].Key);
            this.State = UnitState.T.Move;
            this._moveCount++;
        }

        private IEnumerator ProcessMoveState()
        {
            // With no route to follow, the vehicle goes back to Idle so the next idle wait picks a
            // new one.
            if (this._wayPointPath == null || this._wayPointPath.Count == 0)
            {
                this.State = UnitState.T.Idle;
                yield break;
            }

            var wWayPoint = this._wayPointPath[this._wayPointPathIndex];

            // Moves at most MoveSpeed × deltaTime toward the waypoint, so speed 60 at 1/60 s per
            // frame moves 1 unit.
            var wDestination = Vector3.MoveTowards(this.LocalPosition, wWayPoint.Position, this.MoveSpeed * Time.deltaTime);

            this.Dir = Direction.CalcDiagonalDirection(this.LocalPosition, wDestination);
            this.SetPosition(wDestination);

            var wDistance = (this.LocalPosition - wWayPoint.Position).sqrMagnitude;
            const float wSqtArriveDistance = 1.0f;

            // Arrival is a squared distance below 1, which means within 1 unit. The vehicle then
            // adopts the waypoint and aims at the next one.
            if (wDistance < wSqtArriveDistance)
            {
                this.WayPoint = wWayPoint;
                this._wayPointPathIndex++;
            }

            // Past the last waypoint, the index and route are cleared and the vehicle returns to
            // Idle.
            if (this._wayPointPathIndex >= this._wayPointPath.Count)
            {
                this.State = UnitState.T.Idle;
                this._wayPointPathIndex = 0;
                this._wayPointPath = null;
            }
        }
    }
}
