using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Domain;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Mivorio.Tests
{
    /// <summary>
    /// Shares the "Client" collection with the other client test classes, so xUnit never runs these
    /// tests alongside them against the same process-wide state.
    /// </summary>
    [Collection("Client")]
    public class ClientRulesTest
    {
        /// <summary>
        /// An empty component whose only job is to own coroutines, because StartCoroutine needs a
        /// component instance.
        /// </summary>
        public class Host : MonoBehaviour
        {
        }

        /// <summary>
        /// A list element that records the list item it was last set up with, so the test can read
        /// what each active row shows.
        /// </summary>
        public class Row : PooledScrollRectElement
        {
            public int Shown;

            protected override void Setup(List<int> dataList, object parent)
            {
                // Placement is the element's index into the list data. For example, placement 2 of
                // the list 100..109 shows 102.
                Shown = dataList[Placement];
            }
        }

        public ClientRulesTest()
        {
            Player.Reset();
        }

        [Fact]
        public void GameEventSystemCallsTheHandlersOfTheEventsExactTypeUntilUnregistered()
        {
            var system = new GameEventSystem();
            var received = new List<IGameEvent>();
            GameEventHandler handler = e => received.Add(e);
            system.RegisterHandler(typeof(GeTownSiteUnlocked), handler);
            // The same handler is also registered under the interface type IGameEvent. The asserts
            // below show this registration receives nothing.
            system.RegisterHandler(typeof(IGameEvent), handler);

            var unlocked = new GeTownSiteUnlocked { SiteIndex = 3 };
            system.TriggerEvent(unlocked);
            system.TriggerEvent(new GeGameSceneStart());
            // Only the exact-type registration fired. GeGameSceneStart has no handler of its own
            // type, and the IGameEvent registration does not catch subclasses.
            Assert.Equal(new IGameEvent[] { unlocked }, received);

            system.UnregisterHandler(typeof(GeTownSiteUnlocked), handler);
            system.TriggerEvent(unlocked);
            // After unregistering, the second trigger adds nothing, so the list still holds the
            // single earlier event.
            Assert.Single(received);

            // Registering under a type that is not a game event is rejected at registration, not
            // at trigger time.
            Assert.Throws<ArgumentException>(() => system.RegisterHandler(typeof(string), handler));
        }

        [Fact]
        public void VersionParsesAndComparesByBranchThenBuild()
        {
            // Four dot-separated parts: platform, branch, build, then resource version.
            var server = Version.TryParse("11.2.340.7");
            Assert.Equal(11, server.PackageVersion.Platform);
            Assert.Equal(2, server.PackageVersion.BranchVersion);
            Assert.Equal(340, server.PackageVersion.BuildNumber);
            Assert.Equal(7, server.ResourceVersion);
            // Spaces around the parts are accepted.
            Assert.NotNull(PackageVersion.TryParse(" 11 . 2 . 340 "));
            // Each of these is refused with null: a missing string, an empty string, three parts
            // where four are needed, a part that is not a number, and a platform as large as
            // 70000.
            foreach (var bad in new[] { null, "", "11.2.340", "2.340.7", "11.2.x.7", "11.2.340.x", "70000.2.340.7" })
                Assert.Null(Version.TryParse(bad));

            var serverPackage = server.PackageVersion;
            Assert.True(PackageVersion.TryParse("11.2.339").IsLess(serverPackage));
            Assert.False(PackageVersion.TryParse("11.2.339").IsGreater(serverPackage));
            // Branch is compared before build. So 11.1.999 is older than 11.2.340 even though its
            // build number is higher.
            Assert.True(PackageVersion.TryParse("11.1.999").IsLess(serverPackage));
            Assert.True(PackageVersion.TryParse("11.3.0").IsGreater(serverPackage));

            // The platform takes no part: the same branch and build are neither older nor newer.
            var otherPlatform = PackageVersion.TryParse("12.2.340");
            Assert.True(otherPlatform.IsSame(serverPackage));
            Assert.False(otherPlatform.IsLess(serverPackage) || otherPlatform.IsGreater(serverPackage));
        }

        [Fact]
        public void JsonDownloadRequestFetchesAFileUrlOnTheFrameLoopOrEndsWithAnError()
        {
            // A fresh temporary folder per run, so runs cannot see each other's files. It is
            // deleted at the end.
            var folder = Path.Combine(Path.GetTempPath(), "MivorioClientRulesTest", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var source = Path.Combine(folder, "version.json");
            File.WriteAllText(source, "{\"Version\": \"11.2.340.7\"}");
            var host = new GameObject("Host").AddComponent<Host>();

            var request = new JsonDownloadRequest<Dictionary<string, string>>(new Uri(source).AbsoluteUri, Path.Combine(folder, "copy.json"));
            host.StartCoroutine(request);
            // RunUntil keeps running frames until the request reports done. It returns false if it
            // gives up first.
            Assert.True(Player.RunUntil(() => request.IsDone));
            Assert.Null(request.Error);
            Assert.Equal("11.2.340.7", request.Data["Version"]);
            // The copy is byte-for-byte the source.
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(folder, "copy.json")));

            var missing = new JsonDownloadRequest<Dictionary<string, string>>(new Uri(Path.Combine(folder, "none.json")).AbsoluteUri, Path.Combine(folder, "none-copy.json"));
            string reported = null;
            // OnError is how a caller learns of the failure. The asserts below check it received
            // the same text as Error.
            missing.OnError = e => reported = e;
            host.StartCoroutine(missing);
            Assert.True(Player.RunUntil(() => missing.IsDone));
            Assert.False(string.IsNullOrEmpty(missing.Error));
            Assert.Equal(missing.Error, reported);
            Assert.Null(missing.Data);
            // A failed fetch writes no copy at all, not even an empty file.
            Assert.False(File.Exists(Path.Combine(folder, "none-copy.json")));

            Directory.Delete(folder, true);
        }

        [Fact]
        public void StringHelperAbbreviatesUnitNumbersToFourDigits()
        {
            Assert.Equal("999", new BigInteger(999).ConvertUnitNumberToString());
            // Four significant digits with a unit letter: 1000 becomes 1.000K.
            Assert.Equal("1.000K", new BigInteger(1000).ConvertUnitNumberToString());
            // The digits are cut, not rounded: 123456 is 123.456K and shows as 123.4K, not 123.5K.
            Assert.Equal("123.4K", new BigInteger(123456).ConvertUnitNumberToString());
            Assert.Equal("1.234M", new BigInteger(1234567).ConvertUnitNumberToString());
            // Cut again: 98.765T shows as 98.76T.
            Assert.Equal("98.76T", BigInteger.Parse("98765432101234").ConvertUnitNumberToString());
            // After T the units become two letters, starting at aa for 10^15.
            Assert.Equal("1.000aa", BigInteger.Pow(10, 15).ConvertUnitNumberToString());
            // 10^93 is 78 powers of ten above 10^15, which is 26 units of three digits each. So aa
            // through az are used up and the unit is ba.
            Assert.Equal("1.000ba", BigInteger.Pow(10, 93).ConvertUnitNumberToString());
        }

        [Fact]
        public void StringHelperShowsTheTwoLargestUnitsOfATimeSpan()
        {
            // The test needs the game data read before formatting.
            Assert.NotEmpty(GameData.ReadNames);

            // Only the two largest units are shown: the 20 minutes of 1d 3h 20m are dropped.
            Assert.Equal("1d 3h", new TimeSpan(1, 3, 20, 0).ConvertTimeSpanToString());
            // By default a second unit that is zero is left out. Passing true as the second
            // argument keeps it as "0h".
            Assert.Equal("2d", new TimeSpan(2, 0, 5, 0).ConvertTimeSpanToString());
            Assert.Equal("2d 0h", new TimeSpan(2, 0, 5, 0).ConvertTimeSpanToString(true, true));
            // The third argument pads each number to two digits.
            Assert.Equal("02d 00h", new TimeSpan(2, 0, 5, 0).ConvertTimeSpanToString(true, true, true));
            // Passing false as the first argument gives long unit words.
            Assert.Equal("5 min 7 sec", new TimeSpan(0, 0, 5, 7).ConvertTimeSpanToString(false));
            Assert.Equal("07s", TimeSpan.FromSeconds(7).ConvertTimeSpanToString(true, false, true));
            // A negative span has one minus sign in front of the whole text.
            Assert.Equal("-1h 30m", TimeSpan.FromMinutes(-90).ConvertTimeSpanToString());
            // Under a second, tenths of a second are shown, cut and not rounded: 450 ms shows as
            // 0.4s.
            Assert.Equal("0.4s", TimeSpan.FromMilliseconds(450).ConvertTimeSpanToString());
        }

        [Fact]
        public void StringBagHelperTranslatesSbKeysThroughTheLoadedStrings()
        {
            Assert.NotEmpty(GameData.ReadNames);

            // A key is translated whether it is wrapped in #sb(...) or given bare.
            Assert.Equal("Notice", StringBagHelper.Translate("#sb(Alert)"));
            Assert.Equal("Notice", StringBagHelper.Translate("Alert"));
            // Text around an #sb(...) key is kept as it is.
            Assert.Equal("[Notice]", StringBagHelper.Translate("[#sb(Alert)]"));
            // Arguments holding a key are translated before they are put in.
            Assert.Equal("Chapter Notice", StringBagHelper.Translate("#sb(Chapter_d)", "#sb(Alert)"));
            // A result code translates to its own message text.
            Assert.Equal("Login failed.", ResultCode.LoginFailed.Translate());
            // An unknown key gives StringBag.None rather than throwing.
            Assert.Equal(StringBag.None, StringBagHelper.Translate("#sb(NoSuchKey)"));
        }

        [Fact]
        public void PooledScrollRectShowsTheRowsOfTheListAsItIsAtEachRefresh()
        {
            // A 100-high view of 30-high rows 10 apart: 4 elements take the rows from the top.
            var scrollRect = new GameObject("List", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
            scrollRect.viewport = new GameObject("Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
            var table = new GameObject("Content", typeof(RectTransform), typeof(TableLayoutGroup)).GetComponent<TableLayoutGroup>();
            scrollRect.content = table.GetComponent<RectTransform>();
            // A vertical normalized position of 1 is the top of the list.
            scrollRect.verticalNormalizedPosition = 1;
            // The list is built with no parent object. The template row is assigned before Setup.
            var list = new PooledScrollRect(null, scrollRect, table) { ListData = new List<int>(), ElementSize = 30, Spacing = 10 };
            list.Template = new GameObject("Row", typeof(RectTransform)).AddComponent<Row>();
            list.Setup();
            // Runs one frame so the list can lay itself out, then reads the values of the active
            // children in order.
            Func<List<int>> shown = () =>
            {
                Player.Frame();
                return table.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Row>().Shown).ToList();
            };
            // With an empty list, no element is active.
            Assert.Empty(shown());

            list.ListData = Enumerable.Range(100, 10).ToList();
            list.Refresh();
            Assert.Equal(new[] { 100, 101, 102, 103 }, shown());
            // 10 rows of 30 with 9 gaps of 10 between them give 300 + 90 = 390.
            Assert.Equal(390, scrollRect.content.sizeDelta.y);

            list.ListData = new List<int> { 7, 8 };
            list.Refresh();
            // After a refresh the elements show the new list; nothing is kept from the old one.
            Assert.Equal(new[] { 7, 8 }, shown());
            // 2 rows of 30 plus one gap of 10 give 70.
            Assert.Equal(70, scrollRect.content.sizeDelta.y);
        }
    }
}
