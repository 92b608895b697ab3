using Domain;

namespace Mivorio
{
    /// <summary>
    /// A node of the town map, read from the map JSON. Path way points carry Path, object way
    /// points carry Object. A zero Rotate or Scale means "not set".
    /// </summary>
    public class WayPoint : INode
    {
        public int Key { get; set; }
        public WayPointType Type { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Rotate { get; set; }
        public Vector3 Scale { get; set; }
        // Both parts exist on a new way point, so a unit placed on one made with new WayPoint()
        // can read them.
        public WayPointPathData Path { get; set; } = new WayPointPathData();
        public WayPointObjectData Object { get; set; } = new WayPointObjectData();
    }

    public class WayPointPathData
    {
        public WayPointPathType Type { get; set; }
        /// <summary>
        /// A unit that reaches this way point takes this sorting layer; empty keeps its own.
        /// </summary>
        public string EventSortingLayerName { get; set; }
    }

    public class WayPointObjectData
    {
        public WayPointObjectType Type { get; set; }
        public int DataId { get; set; }
        public int EntrancePathKey { get; set; }
        /// <summary>
        /// None keeps the unit's own direction.
        /// </summary>
        public Direction.T UnitDirection { get; set; }
        public string StaticSortingLayerName { get; set; }
        public string StaticSpritePath { get; set; }
        public string StaticAnimationPath { get; set; }
        public string StaticPrefabPath { get; set; }
    }
}
