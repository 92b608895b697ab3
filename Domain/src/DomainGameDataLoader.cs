/*
 * Base loader for the domain's game data. The constructor registers a BigInteger JSON converter on
 * GameDataJsonSerializerSettings.Value, LoadActions yields one deferred load per table, and
 * LoadClientData loads client-only configs and strings directly.
 */
using PelvarelLib.GameData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Domain.MiniGame01;
using Domain.MiniGame02;

namespace Domain
{
    public abstract class DomainGameDataLoader : GameDataLoader
    {
        public DomainGameDataLoader()
        {
            var converters = new List<JsonConverter>();
            converters.Add(new BigIntegerJsonConvertor());

            foreach (var converter in converters)
                GameDataJsonSerializerSettings.Value.Converters.Add(converter);
        }

        /// <summary>
        /// An iterator: nothing loads until a caller enumerates the sequence and invokes each
        /// action. A caller that runs them in sequence loads the tables in yield order, starting
        /// with GameConst and GameStringData and ending with BlueprintGachaData.
        /// </summary>
        public override IEnumerable<Action> LoadActions()
        {
            yield return () => LoadProtobufNonTable<GameConst>();
            yield return () => LoadProtobufTable<string, GameStringData>();

            yield return () => LoadProtobufTable<int, TownData>();

            yield return () => LoadProtobufTable<int, TownGroundData>();
            yield return () => LoadProtobufTable<int, TownSiteData>();
            yield return () => LoadProtobufTable<int, TownBuildingData>();
            yield return () => LoadProtobufTable<int, TownPeopleData>();
            yield return () => LoadProtobufTable<int, TownVehicleData>();
            yield return () => LoadProtobufTable<int, TownAnimalData>();
            yield return () => LoadProtobufTable<int, TownTotemData>();
            yield return () => LoadProtobufTable<int, TownMiniGameData>();
            yield return () => LoadProtobufTable<int, TownCarnivalData>();

            yield return () => LoadProtobufTable<int, BuffData>();

            yield return () => LoadProtobufTable<int, QuestData>();
            yield return () => LoadProtobufTable<int, AchievementData>();
            yield return () => LoadProtobufTable<int, TalkData>();

            yield return () => LoadProtobufTable<int, ShopProductData>();
            yield return () => LoadProtobufTable<int, MiniGameData>();
            yield return () => LoadProtobufTable<int, LeaderBoardData>();

            yield return () => LoadProtobufTable<int, BlueprintGachaData>();
        }

        public void LoadClientData()
        {
            // These run at once rather than through LoadActions, so the client configs and
            // GameClientStringData load only when this method is called.
            LoadProtobufNonTable<MiniGame01Config>();
            LoadProtobufNonTable<MiniGame02Config>();
            LoadProtobufTable<string, GameClientStringData>();
        }
    }
}//namespace
