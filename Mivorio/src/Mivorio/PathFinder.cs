using System.Collections.Generic;
using System.Linq;

namespace Mivorio
{
    /// <summary>
    /// Finds routes over the path way points of a map. A route runs from the first way point to
    /// the last, both included.
    /// </summary>
    public class PathFinder
    {
        private MapPathData _pathData;
        private DirectedGraph<WayPoint, WayPointLink> _graph;

        public PathFinder(MapPathData path)
        {
            _pathData = path;
            _graph = new DirectedGraph<WayPoint, WayPointLink>(path.GraphData.WayPoints, path.GraphData.WayPointLinks);
        }

        /// <summary>
        /// Null when the map has no path way point with this key.
        /// </summary>
        public WayPoint GetWayPoint(int key)
        {
            return _graph.GetNode(key);
        }

        /// <summary>
        /// The map's precomputed route ("from-to" in PathFindedList) is taken when there is one;
        /// otherwise the links are searched, one way each, for the route through the fewest way
        /// points. An empty list means the target can't be reached.
        /// </summary>
        public List<WayPoint> GetPath(int fromKey, int toKey)
        {
            List<int> keys;
            if (_pathData.PathFindedList.TryGetValue($"{fromKey}-{toKey}", out keys))
            {
                return keys.Select(key => _graph.GetNode(key)).ToList();
            }

            return FindPath(fromKey, toKey);
        }

        private List<WayPoint> FindPath(int fromKey, int toKey)
        {
            var path = new List<WayPoint>();
            if (_graph.GetNode(fromKey) == null || _graph.GetNode(toKey) == null)
            {
                return path;
            }

            // Breadth-first: each way point remembers the one it was first reached from.
            var previous = new Dictionary<int, int> { { fromKey, fromKey } };
            var queue = new Queue<int>();
            queue.Enqueue(fromKey);
            while (queue.Count > 0 && previous.ContainsKey(toKey) == false)
            {
                int key = queue.Dequeue();
                foreach (var link in _graph.GetEdges(key))
                {
                    if (previous.ContainsKey(link.To) == false && _graph.GetNode(link.To) != null)
                    {
                        previous.Add(link.To, key);
                        queue.Enqueue(link.To);
                    }
                }
            }

            if (previous.ContainsKey(toKey) == false)
            {
                return path;
            }

            for (int key = toKey; key != fromKey; key = previous[key])
            {
                path.Add(_graph.GetNode(key));
            }
            path.Add(_graph.GetNode(fromKey));
            path.Reverse();
            return path;
        }
    }
}
