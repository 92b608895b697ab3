/*
 * Checks PathFinder on a small map that GameDataJsonSerializer reads from JSON. A pair with an
 * entry in the map's listed routes gets that route. Other pairs are searched over the way-point
 * links, and a pair with no path along the links' direction gives an empty list.
 */
using System.Linq;
using Xunit;

namespace Mivorio.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel, so this class runs one test at a
    /// time alongside the other client tests.
    /// </summary>
    [Collection("Client")]
    public class PathFinderTest
    {
        // Way points 1-2-3 and 1-5-3 linked both ways, 3 -> 4 one way only. The map's own list
        // routes 1 to 3 over 5.
        private const string MapJson = @"{
            ""Path"": {
                ""GraphData"": {
                    ""WayPoints"": [
                        {""Key"": 1, ""Type"": ""Path"", ""Position"": {""x"": 0, ""y"": 0, ""z"": 0}, ""Path"": {""Type"": ""PeopleGate""}},
                        {""Key"": 2, ""Type"": ""Path"", ""Position"": {""x"": 100, ""y"": 0, ""z"": 0}, ""Path"": {""Type"": ""PeoplePath""}},
                        {""Key"": 3, ""Type"": ""Path"", ""Position"": {""x"": 200, ""y"": 0, ""z"": 0}, ""Path"": {""Type"": ""PeoplePath""}},
                        {""Key"": 4, ""Type"": ""Path"", ""Position"": {""x"": 300, ""y"": 0, ""z"": 0}, ""Path"": {""Type"": ""PeoplePath""}},
                        {""Key"": 5, ""Type"": ""Path"", ""Position"": {""x"": 100, ""y"": -50, ""z"": 0}, ""Path"": {""Type"": ""PeoplePath""}}
                    ],
                    ""WayPointLinks"": [
                        {""From"": 1, ""To"": 2}, {""From"": 2, ""To"": 1}, {""From"": 2, ""To"": 3}, {""From"": 3, ""To"": 2},
                        {""From"": 1, ""To"": 5}, {""From"": 5, ""To"": 1}, {""From"": 5, ""To"": 3}, {""From"": 3, ""To"": 5},
                        {""From"": 3, ""To"": 4}
                    ]
                },
                ""PathFindedList"": {""1-3"": [1, 5, 3]}
            },
            ""Object"": {""WayPoints"": []}
        }";

        /// <summary>
        /// Each call parses MapJson anew and gives a new PathFinder built from the map's Path
        /// section.
        /// </summary>
        private static PathFinder CreatePathFinder()
        {
            var mapData = GameDataJsonSerializer.Deserialize<MapData>(MapJson);
            return new PathFinder(mapData.Path);
        }

        [Fact]
        public void GetPathTakesTheMapsRouteElseSearchesTheLinks()
        {
            var pathFinder = CreatePathFinder();

            // 1 to 3 has the listed route [1, 5, 3], taken over the equally short 1-2-3 through
            // the links; the middle point's position (100, -50, 0) shows the keys are resolved to
            // the JSON's way points.
            var listed = pathFinder.GetPath(1, 3);
            Assert.Equal(new[] { 1, 5, 3 }, listed.Select(w => w.Key));
            Assert.Equal(new UnityEngine.Vector3(100, -50, 0), listed[1].Position);

            // 2 to 4 is not listed, so it is searched: 2 to 3 over a two-way link, then the
            // one-way link from 3 to 4.
            Assert.Equal(new[] { 2, 3, 4 }, pathFinder.GetPath(2, 4).Select(w => w.Key));
        }

        [Fact]
        public void GetPathIsEmptyAgainstAOneWayLink()
        {
            // 4 has no outgoing link, since only the link from 3 to 4 touches it, so nothing leads
            // from 4 back to 1.
            Assert.Empty(CreatePathFinder().GetPath(4, 1));
        }
    }
}
