/*
 * Checks the shipped game data loaded by the GameData fixture. One test checks that every .bytes
 * file was read exactly once, with GameConst read first, and spot-checks values from several
 * tables. Another checks that town and site rows refer to rows that exist, with the roles and buff
 * types expected. A third checks that every #sb(...) key in the data source JSON has English text,
 * and that Translate accepts a stored name, a plain key and a ResultCode.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Domain;
using Domain.MiniGame01;
using Domain.MiniGame02;
using Xunit;

namespace Mivorio.Tests
{
    /// <summary>
    /// Groups these tests so that they run one after another and never in parallel with each other.
    /// </summary>
    [Collection("GameData")]
    public class GameDataTest
    {
        [Fact]
        public void EveryShippedDataSetLoadsOnceThroughItsLoadedChecks()
        {
            // Both sides are sorted so that only membership counts. A file that was never read, or
            // a name read twice, makes the two sequences differ.
            var shipped = Directory.GetFiles(GameData.Folder, "*.bytes").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n);
            Assert.Equal(shipped, GameData.ReadNames.OrderBy(n => n));
            // ReadNames keeps the order of reading, so index 0 is the first data set loaded.
            Assert.Equal("GameConst", GameData.ReadNames[0]);

            Assert.Equal(new[] { 5, 6, 7, 8, 9, 10 }, BuffData.Table.TryGet(190100001).Values);
            Assert.Equal(new[] { 140201001, 140201002, 140201003 }, TownPeopleData.Table.AdviserDataList.Select(d => d.Id));
            Assert.Equal(2, QuestData.Table.TownList.Count);
            Assert.Equal(2, QuestData.Table.TimeList.Count);
            Assert.Equal(7, MiniGame01Config.Data.ItemDataByCategory.Count);
            Assert.Equal(2, MiniGame02Config.Data.BlockDataGroups.Count);
        }

        [Fact]
        public void TownsReferToRowsThatExist()
        {
            // The tables are filled by the fixture's lazy load, so this test forces it in case
            // nothing has read ReadNames yet.
            GameData.EnsureLoaded();
            Assert.Equal(2, GameConst.Data.DefaultTownList.Count);
            // A missing town makes TryGet return null, so the first member access on town fails
            // the test.
            foreach (var town in GameConst.Data.DefaultTownList.Select(id => TownData.Table.TryGet(id)))
            {
                Assert.NotNull(TownGroundData.Table.TryGet(town.GroundDataId));
                Assert.True(TownBuildingData.Table.TryGet(town.StartBuildingDataId).IsStartBuilding);
                Assert.Equal(TownPeopleRole.Leader, TownPeopleData.Table.TryGet(town.TownLeaderDataId).Role);
                Assert.All(town.TownPeopleList, id => Assert.Equal(TownPeopleRole.Villager, TownPeopleData.Table.TryGet(id).Role));
                Assert.All(town.TownVehicleList, id => Assert.NotNull(TownVehicleData.Table.TryGet(id)));
                var carnival = TownCarnivalData.Table.TryGet(town.CarnivalDataId);
                Assert.All(carnival.ParadeList, p => Assert.Equal(TownPeopleRole.Parader, TownPeopleData.Table.TryGet(p.DataId).Role));
            }
            Assert.All(TownPeopleData.Table.AdviserDataList, adviser =>
                Assert.All(adviser.NormalBuffs.Concat(adviser.RareBuffs).Concat(adviser.LegendaryBuffs), id => Assert.NotNull(BuffData.Table.TryGet(id))));
            // Sites with a null BuffDataIdList are left out before flattening, so only sites that
            // list buffs are checked.
            Assert.All(TownSiteData.Table.Values.Where(s => s.BuffDataIdList != null).SelectMany(s => s.BuffDataIdList),
                id => Assert.Equal(BuffType.ProceedsBonusBySite, BuffData.Table.TryGet(id).Type));
            Assert.NotNull(BuffData.Table.TryGet(TownTotemData.Table.TryGet(210000001).BuffDataId));
        }

        [Fact]
        public void KeysTheDataAndTheClientTranslateHaveText()
        {
            GameData.EnsureLoaded();
            // This resolves to Mivorio/Resources/GameDataSource, next to the shipped GameData
            // folder.
            var source = Path.Combine(GameData.Folder, "..", "GameDataSource");
            // The capture stops at the first closing parenthesis, so "#sb(QuitMsg)" yields
            // "QuitMsg". Distinct keeps each key once, however many files use it.
            var keys = Directory.GetFiles(source, "*.json")
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"#sb\(([^)]+)\)").Select(m => m.Groups[1].Value))
                .Distinct().ToList();

            // Guards against the pattern matching nothing, which would let the Assert.All below
            // pass without checking anything.
            Assert.NotEmpty(keys);
            Assert.All(keys, key => Assert.NotEqual(StringBag.None, StringBag.Instance.GetString(key, Language.English)));
            Assert.Equal("Tomato Valley", StringBagHelper.Translate(TownData.Table.TryGet(100000001).Name));
            Assert.Equal("Loading game data...", StringBagHelper.Translate("LoadGameData"));
            Assert.Equal("Not enough gold.", StringBagHelper.Translate(ResultCode.NotEnoughGold));
        }
    }
}
