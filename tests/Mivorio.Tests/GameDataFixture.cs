using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Domain;
using Newtonsoft.Json.Linq;

namespace Mivorio.Tests
{
    /// <summary>
    /// The shipped game data (Mivorio/Resources/GameData), loaded once per test run through the
    /// Domain's own loader, and users started on it the way the server starts them.
    /// </summary>
    public static class GameData
    {
        public static readonly string Folder = Path.Combine(FindRepoRoot(), "Mivorio", "Resources", "GameData");

        private static readonly Lazy<List<string>> _readNames = new Lazy<List<string>>(Load);

        /// <summary>
        /// The data sets the loader read, in the order it read them.
        /// </summary>
        public static List<string> ReadNames
        {
            get { return _readNames.Value; }
        }

        public static void EnsureLoaded()
        {
            GC.KeepAlive(_readNames.Value);
        }

        public static TrackableUserContext NewUser()
        {
            EnsureLoaded();
            var user = new TrackableUserContext { Tracker = new TrackableUserContextTracker() };
            user.SetTownSiteDataIdProvider(new MapSiteProvider());
            user.Initialize();
            return user;
        }

        /// <summary>
        /// Moves the given clock values of a user back, as if that much time had passed since, and
        /// starts a fresh tracker as a server does on loading a saved user.
        /// </summary>
        public static void Age(TrackableUserContext user, TimeSpan span)
        {
            foreach (var key in user.PlayBuildings.Keys.ToList())
            {
                var building = user.PlayBuildings[key].Clone();
                if (building.IsFull)
                    continue;
                building.WorkStartTime -= span;
                user.PlayBuildings[key] = building;
            }
            foreach (var key in user.Buffs.Keys.ToList())
            {
                var buff = user.Buffs[key].Clone();
                buff.StartTime -= span;
                user.Buffs[key] = buff;
            }
            foreach (var key in user.TimeValues.Keys.ToList())
                user.TimeValues[key] = new UcTimeValue { TimeValue = user.TimeValues[key].TimeValue - span };
            user.Tracker = new TrackableUserContextTracker();
        }

        private class FileGameDataLoader : DomainGameDataLoader
        {
            public readonly List<string> Read = new List<string>();

            public FileGameDataLoader()
            {
                TypeModel = new DomainProtobufSerializer();
                StreamLoader = name =>
                {
                    Read.Add(name);
                    return File.OpenRead(Path.Combine(Folder, name + ".bytes"));
                };
            }
        }

        private static List<string> Load()
        {
            var loader = new FileGameDataLoader();
            foreach (var action in loader.LoadActions())
                action();
            loader.LoadClientData();
            return loader.Read;
        }

        /// <summary>
        /// Reads the sites and the totem of a ground from its map, as the client's site provider does.
        /// </summary>
        private class MapSiteProvider : ITownSiteDataIdProvider
        {
            public List<int> LoadTownSiteDataId(int townGroundDataId)
            {
                return ObjectDataIds(townGroundDataId, "SiteOrBuilding").ToList();
            }

            public int GetTotemBuffDataId(int townGroundDataId)
            {
                return ObjectDataIds(townGroundDataId, "Totem").Select(id => TownTotemData.Table.TryGet(id))
                    .Where(data => data != null).Select(data => data.BuffDataId).FirstOrDefault();
            }

            private static IEnumerable<int> ObjectDataIds(int townGroundDataId, string objectType)
            {
                var mapId = TownGroundData.Table.TryGet(townGroundDataId).MapId;
                var map = JObject.Parse(File.ReadAllText(Path.Combine(Folder, "Map", mapId + ".json")));
                return map["Object"]["WayPoints"]
                    .Where(w => (string)w["Type"] == "Object" && (string)w["Object"]["Type"] == objectType)
                    .Select(w => (int)w["Object"]["DataId"]);
            }
        }

        private static string FindRepoRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Mivorio.sln")))
                    return dir.FullName;
            }
            throw new DirectoryNotFoundException("Mivorio.sln not found above " + AppContext.BaseDirectory);
        }
    }
}
