/*
 * Reads town layouts on the client. Each call builds a ground's map data from its table entry and
 * filters the event waypoints. It returns either the DataIds of building waypoints in waypoint
 * order or the buff id of the first totem found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain;

namespace Mivorio
{
    public class ClientTownSiteDataIdProvider : ITownSiteDataIdProvider
    {
        public List<int> LoadTownSiteDataId(int townGroundDataId)
        {
            var townGroundData = TownGroundData.Table.TryGet(townGroundDataId);
            var mapData = townGroundData.GenerateMapData();

            IEnumerable<WayPoint> buildingPoint = mapData.Object.WayPoints.Where(w => w.Type == WayPointType.Event && w.Object.Type == WayPointObjectType.TownBuilding );
            return buildingPoint.Select(wayPoint => wayPoint.Object.DataId).ToList();
        }

        public int GetTotemBuffDataId(int townGroundDataId)
        {
            var townGroundData = TownGroundData.Table.TryGet(townGroundDataId);
            var mapData = townGroundData.GenerateMapData();

            IEnumerable<WayPoint> buildingPoint = mapData.Object.WayPoints.Where(w => w.Type == WayPointType.Event && w.Object.Type == WayPointObjectType.Totem );
            // Totems with no TownTotemData entry are skipped; 0 is returned when none match.
            foreach( var wayPoint in buildingPoint )
            {
                var data = TownTotemData.Table.TryGet(wayPoint.Object.DataId);
                if( data == null )
                    continue;

                return data.BuffDataId;
            }
            return 0;
        }
    }
}
