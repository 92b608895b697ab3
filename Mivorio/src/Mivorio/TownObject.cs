/*
 * Base for town objects, holding a data id and map data, and testing whether the object's position
 * lies inside the map's interaction area.
 */
namespace Mivorio
{
    using UnityEngine;

    public class TownObject : MonoBehaviour
    {
        public int DataId { get; set; }
        public MapData MapData { get; set; }

        public bool IsInInteractionArea { get { return MapData.InteractionArea.Contains(transform.position); } }
        public bool IsWaitForExit { get; protected set; }

        protected virtual void Awake()
        {
        }

        public virtual void Setup()
        {
        }
    }
}
