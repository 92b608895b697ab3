// Stand-in for the game server: the town sites and totem buff of a ground, read from the same town map files the client reads.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Domain;
using Newtonsoft.Json.Linq;

namespace Mivorio.Server
{
    // A map is <GameDataPath>/Map/<MapId>.<ext>, JSON: { "Object": { "WayPoints": [ { "Type": ...,
    // "Object": { "Type": ..., "DataId": ... } } ] } }. The sites are the event waypoints of town
    // buildings in waypoint order, as the client's provider picks them.
    internal class MapTownSiteDataIdProvider : ITownSiteDataIdProvider
    {
        private readonly string _path;

        public MapTownSiteDataIdProvider(string path)
        {
            _path = path;
        }

        public List<int> LoadTownSiteDataId(int townGroundDataId)
        {
            return EventObjects(townGroundDataId, WayPointObjectType.TownBuilding).ToList();
        }

        public int GetTotemBuffDataId(int townGroundDataId)
        {
            return EventObjects(townGroundDataId, WayPointObjectType.Totem).Select(id => TownTotemData.Table.TryGet(id))
                                                           .Where(data => data != null)
                                                           .Select(data => data.BuffDataId)
                                                           .FirstOrDefault();
        }

        private IEnumerable<int> EventObjects(int townGroundDataId, WayPointObjectType objectType)
        {
            var mapId = TownGroundData.Table.TryGet(townGroundDataId).MapId.ToString();
            var file = Directory.GetFiles(Path.Combine(_path, "Map"), mapId + ".*").OrderBy(f => f).First();
            var map = JObject.Parse(File.ReadAllText(file));
            return map["Object"]["WayPoints"].Where(w => w["Type"].ToObject<WayPointType>() == WayPointType.Event &&
                                                         w["Object"]["Type"].ToObject<WayPointObjectType>() == objectType)
                                             .Select(w => (int)w["Object"]["DataId"]);
        }
    }
}
