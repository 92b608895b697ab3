/*
 * Places a town object on a waypoint map. SetPosition offsets the transform by PivotOffset, and
 * when the position lands on a waypoint that waypoint is adopted, which reapplies its path's
 * sorting layer to the meshes.
 */
using Domain;
using UnityEngine;

namespace Mivorio
{
    public class CbEntity : TownObject
    {
        public CbEntity()
        {
        }

        public WayPoint WayPoint
        {
            get { return this._wayPoint; }
            protected set
            {
                this._wayPoint = value;
                ApplyWayPointEvent();
            }
        }
        WayPoint _wayPoint;

        public Vector3 LocalPosition
        {
            // Reverses SetPosition: with PivotOffset 25, SetPosition((10,100)) stores (10,75,-25)
            // and this returns (10,100,0).
            get { return new Vector3(this.transform.localPosition.x, this.transform.localPosition.y + this.PivotOffset, 0); }
        }

        protected float PivotOffset { get; set; }
        protected PathFinder PathFinder { get; private set; }

        public virtual void Initialize(PathFinder pathFinder, WayPoint wayPoint)
        {
            this.PathFinder = pathFinder;
            SetPosition(wayPoint.Position, wayPoint);
        }

        protected virtual void Update()
        {
        }

        public void SetPosition(Vector3 position)
        {
            this.transform.localPosition = new Vector3(position.x, position.y - this.PivotOffset, -this.PivotOffset);
        }

        public void SetPosition(Vector3 position, WayPoint nomineeWayPoint)
        {
            // The waypoint is only adopted within 1 unit of the position; otherwise the previous
            // WayPoint stays.
            if( (position - nomineeWayPoint.Position).sqrMagnitude < 1.0f )
            {
                this.WayPoint = nomineeWayPoint;
            }
            SetPosition(position);
        }

        protected virtual void ApplyWayPointEvent()
        {
            // A path without an event layer name leaves the renderers' layers as they are.
            // Inactive children are included when setting one.
            if( string.IsNullOrEmpty(this.WayPoint.Path.EventSortingLayerName) == false )
            {
                var meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
                foreach( var meshRenderer in meshRenderers )
                {
                    meshRenderer.sortingLayerName = this.WayPoint.Path.EventSortingLayerName;
                }
            }
        }

        protected string GetSortingLayerName()
        {
            var meshRenderer = GetComponentInChildren<MeshRenderer>(true);
            return meshRenderer.sortingLayerName;
        }
    }
}
