/*
 * A generic directed graph keeps nodes by integer key and keeps edges grouped under the key of the
 * node they leave. Next to it sit plain data classes for a map's ground, path graph and object
 * waypoints, which GenerateMapData fills from JSON. MapData filters waypoints by path or object
 * type and caches each result per type on first request. MapDataHelper places ground sprites as a
 * centred row, column or grid.
 */
using System.Collections.Generic;
using System.Linq;
using Domain;

namespace Mivorio
{
    /// <summary>
    /// The class constraint lets lookups and adds return null on a miss or a clash. The new()
    /// constraint lets AddNode and AddEdge build instances themselves.
    /// </summary>
    public class DirectedGraph<TNode, TEdge> where TNode : class, INode, new() where TEdge : class, IEdge, new()
    {
        /// <summary>
        /// Keyed by each node's Key, so a key holds at most one node.
        /// </summary>
        protected Dictionary<int, TNode> nodes = new Dictionary<int, TNode>();
        /// <summary>
        /// Each edge is filed under its From key, so the group under a key holds that node's
        /// outgoing edges.
        /// </summary>
        protected MultiValueDictionary<int, TEdge> edges = new MultiValueDictionary<int, TEdge>();
        
        public DirectedGraph()
        {
        }
        
        public DirectedGraph(List<TNode> nodeList, List<TEdge> edgeList)
        {
            // If either list is null, the graph stays empty, even when the other list has items.
            if (nodeList == null || edgeList == null)
            {
                return;
            }
            
            nodeList.ForEach(n=>
            {
                // The indexer overwrites, so with a duplicate key the later node in the list wins.
                nodes[n.Key] = n;
            });
            
            edgeList.ForEach(e =>
            {
                // Unlike AddEdge, this path adds duplicate from/to pairs as they come and does not
                // check that the endpoints exist as nodes.
                edges.AddValue(e.From, e);
            });
        }

        public IEnumerable<TNode> Nodes
        {
            get
            {
                // Dictionary.Values is a live view, so later adds and removes show through it.
                return nodes.Values;
            }
        }
        
        public IEnumerable<TEdge> Edges
        {
            get
            {
                return edges.Values;
            }
        }

        public void Clear()
        {
            nodes.Clear();
            edges.Clear();
        }
        
        public TNode GetNode(int key)
        {
            // An unknown key gives null instead of an exception.
            return nodes.ContainsKey(key) ? nodes[key] : null;
        }
        
        public int GetNodeCount()
        {
            return nodes.Count;
        }
        
        public TNode AddNode()
        {
            // The new key is one past the largest existing key, or 1 in an empty graph. With keys
            // {3, 7} the new key is 8, so gaps left by removed nodes are not reused.
            return AddNode(nodes.Keys.Count > 0 ? nodes.Keys.Max()+1 : 1);
        }
        
        public TNode AddNode(int key)
        {
            if (nodes.ContainsKey(key))
            {
                // A key that is already used returns null and leaves the existing node untouched.
                return null;
            }
            
            nodes[key] = new TNode { Key = key };
            return nodes[key];
        }
        
        public void RemoveNode(int key)
        {
            nodes.Remove(key);
            // Every edge that starts or ends at the removed key is dropped too, so no edge points
            // at a missing node. An absent key changes nothing in the node table.
            edges.RemoveAllValue(e => e.From == key || e.To == key);
        }

        public List<TEdge> GetEdges(int key)
        {
            // When a node has no outgoing edges this returns a fresh empty list, never null.
            return edges.ContainsKey(key) ? edges[key] : new List<TEdge>();
        }
        
        public TEdge AddEdge(int from, int to)
        {
            // Only the same from/to pair counts as a duplicate and gives null. Neither endpoint
            // has to exist as a node.
            if (edges.ContainsKey(from) && edges[from].Exists(e => e.From == from && e.To == to))
            {
                return null;
            }
            
            TEdge edge = new TEdge { From = from, To = to };
            edges.AddValue(from, edge);
            return edge;
        }
        
        public void RemoveEdge(int from, int to)
        {
            // Removes every edge with this exact direction. The reverse edge to→from is kept, and
            // a missing pair is a no-op.
            edges.RemoveAllValue(e => e.From == from && e.To == to);
        }
    }

    /// <summary>
    /// Type picks the layout branch in MapDataHelper.AdjustGroundPosition.
    /// </summary>
    public class MapGroundData
    {
        public MapGroundType Type { get; set; }
        public List<string> ImagePaths { get; set; }
    }
    
    public class MapGraphData
    {
        public List<WayPoint> WayPoints { get; set; }
        public List<WayPointLink> WayPointLinks { get; set; }
    }
    
    public class MapPathData
    {
        public MapGraphData GraphData { get; set; }
        /// <summary>
        /// Keys are read as "from-to" pairs of waypoint keys by GetLinkedWayPointKeysByKey.
        /// </summary>
        public Dictionary<string, List<int>> PathFindedList { get; set; } 
    }

    public class MapObjectData
    {
        public List<WayPoint> WayPoints { get; set; }
    }
    
    public class MapData
    {
        public UnityEngine.Vector2 ViewSize { get; set; }
        public UnityEngine.Rect InteractionArea { get; set; }
        public MapGroundData Ground { get; set; }
        public MapPathData Path { get; set; }
        public MapObjectData Object { get; set; }
        
        /// <summary>
        /// Filled on the first query for each type and never cleared, so later changes to Path or
        /// Object do not reach cached types.
        /// </summary>
        private Dictionary<WayPointPathType, List<WayPoint>> _wayPointPathTypeCache = new Dictionary<WayPointPathType, List<WayPoint>>();
        private Dictionary<WayPointObjectType, List<WayPoint>> _wayPointObjectTypeCache = new Dictionary<WayPointObjectType, List<WayPoint>>();

        /// <summary>
        /// Requires Path and its PathFindedList to be set; otherwise reading Keys throws.
        /// </summary>
        public List<int> GetLinkedWayPointKeysByKey(int key)
        {
            var list = new List<int>();

            foreach (var k in Path.PathFindedList.Keys)
            {
                // The trailing dash stops key 3 from matching "31-5". "3-12" yields 12, and a
                // non-numeric tail makes int.Parse throw.
                if (k.StartsWith($"{key}-"))
                {
                    list.Add(int.Parse(k.Substring(k.IndexOf("-") + 1)));
                }
            }
            
            return list;
        }

        public List<WayPoint> GetWayPointsByPathType(WayPointPathType type)
        {
            if (this._wayPointPathTypeCache.ContainsKey(type))
            {
                // Returns the cached list itself, so a caller that edits it changes what later
                // calls get.
                return this._wayPointPathTypeCache[type];
            }

            var wayPointList = new List<WayPoint>();
            if (Path == null)
            {
                // This empty result is not cached, so a later call made after Path is set still
                // scans.
                return wayPointList;
            }
            
            // GraphData must be non-null here. GenerateMapData rejects map data without it.
            foreach (var wayPoint in Path.GraphData.WayPoints)
            {
                // The type is checked first, so wayPoint.Path is only read for Path waypoints.
                if (wayPoint.Type != WayPointType.Path)
                {
                    continue;
                }
                
                if (wayPoint.Path.Type == type)
                {
                    wayPointList.Add(wayPoint);
                }
            }
            
            this._wayPointPathTypeCache.Add(type, wayPointList);

            return wayPointList;
        }

        public List<WayPoint> GetWayPointsByObjectType(WayPointObjectType type)
        {
            if (this._wayPointObjectTypeCache.ContainsKey(type))
            {
                return this._wayPointObjectTypeCache[type];
            }

            var wayPointList = new List<WayPoint>();
            if (Object == null)
            {
                // As with Path, this empty result is not cached.
                return wayPointList;
            }
            
            foreach (var wayPoint in Object.WayPoints)
            {
                // The type is checked first, so wayPoint.Object is only read for Object waypoints.
                if (wayPoint.Type != WayPointType.Object)
                {
                    continue;
                }
                
                if (wayPoint.Object.Type == type)
                {
                    wayPointList.Add(wayPoint);
                }
            }
            
            this._wayPointObjectTypeCache.Add(type, wayPointList);

            return wayPointList;
        }
    }

    public class MapDataHelper
    {
         /// <summary>
         /// Positions are set relative to the parent and centred on its origin. Each tile's own
         /// sprite size is used, so the layout only lines up when all tiles are the same size. Any
         /// other ground type leaves positions unchanged, and an empty list does nothing.
         /// </summary>
         public static void AdjustGroundPosition(MapGroundType type, List<UnityEngine.GameObject> goList)
        {
            // This is the grid side for Square, truncated to an integer. Four tiles give 2, and
            // five tiles also give 2, so the fifth tile starts a third row.
            var twoDividedCount = (int)UnityEngine.Mathf.Sqrt(goList.Count);
                
            for (var i = 0; i < goList.Count; i++)
            {
                var go = goList[i];
                var groundRenderer = go.GetComponent<UnityEngine.SpriteRenderer>();
                
                if (type == MapGroundType.Horizontal)
                {
                    var width = groundRenderer.sprite.textureRect.width;
                    // For three tiles 100 wide, the start is -100, so the tiles land at -100, 0
                    // and 100.
                    var defaultPos = UnityEngine.Vector3.left * ((goList.Count - 1) * width / 2); 
                    go.transform.localPosition = defaultPos + UnityEngine.Vector3.right * width * i;
                }
                else if (type == MapGroundType.Vertical)
                {
                    var height = groundRenderer.sprite.textureRect.height;
                    var defaultPos = UnityEngine.Vector3.up * ((goList.Count - 1) * height / 2);  
                    // Tiles run top to bottom, starting half the column's height above the origin.
                    go.transform.localPosition = defaultPos + UnityEngine.Vector3.down * height * i;
                }
                else if (type == MapGroundType.Square)
                {
                    var width = groundRenderer.sprite.textureRect.width;
                    var height = groundRenderer.sprite.textureRect.height;
                    var defaultPos = new UnityEngine.Vector3(-(twoDividedCount - 1) * width / 2, (twoDividedCount - 1) * height / 2);  
                    // With four 100×100 tiles, side is 2 and the start is (-50, 50). Tile 3 is
                    // column 1, row 1, so it lands at (50, -50).
                    go.transform.localPosition = defaultPos + new UnityEngine.Vector3(width * (i%twoDividedCount), -height * (i/twoDividedCount));
                }
            }
        }
    }
}
