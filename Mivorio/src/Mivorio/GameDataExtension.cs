/*
 * Extension methods turn game data records into values for the UI: translated achievement and
 * mission-style descriptions, a reward's icon and amount, map data read from a text resource, and
 * talk balloons. The buff methods keep a small cache on each BuffData through its getters and
 * setters. UpdateUiCache refills the cache when a different grade is asked for or the cached text
 * is empty, and ClearUiCache blanks it. The TownPeopleData overloads pick a buff id from the list
 * for the given grade type and pass level minus one as the grade.
 */
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using Domain;
using UnityEngine;

namespace Mivorio
{
    public static class GameDataExtension
    {
        public static string GetDesc(this AchievementData achievementData)
        {
            if (achievementData.Type == AchievementType.Gold)
            {
                // Gold goals are formatted as unit strings, while other types pass GoalValue as it
                // stands.
                return StringBagHelper.Translate(achievementData.Desc, StringHelper.ConvertUnitNumberToString(achievementData.GoalGold));
            }

            return StringBagHelper.Translate(achievementData.Desc, achievementData.GoalValue);
        }
        
        public static BigInteger GetValueGoldMulOfSumPerSec(this RewardBox rewardBox)
        {
            // A zero multiplier returns 0 before reading the user context. Otherwise the result is
            // total proceeds per second times the multiplier, so 500 per second with multiplier 30
            // gives 15000.
            if (rewardBox.GoldMulOfSumProceedsPerSec == 0)
            {
                return 0;
            }

            return G.UserContext.ProceedsAllSumPerSecond * rewardBox.GoldMulOfSumProceedsPerSec;
        }
        
        /// <summary>
        /// Only the first positive field is shown, in the order Gold, gold multiplier, Gem, Point,
        /// BasicTicket, SpecialTicket. A box with both Gold and Gem shows only gold, and a box with
        /// nothing positive leaves both outputs empty.
        /// </summary>
        public static void GetIconPathAndValueText(this RewardBox rewardBox, out string iconPath, out string valueText)
        {
            iconPath = string.Empty;
            valueText = string.Empty;

            if (rewardBox.Gold > 0)
            {
                iconPath = "Texture/Ui/IC_Gold";
                valueText = StringHelper.ConvertUnitNumberToString(rewardBox.Gold);
            }
            else if (rewardBox.GoldMulOfSumProceedsPerSec > 0)
            {
                iconPath = "Texture/Ui/IC_Gold";
                valueText = StringHelper.ConvertUnitNumberToString(rewardBox.GetValueGoldMulOfSumPerSec());
            }
            else if (rewardBox.Gem > 0)
            {
                iconPath = "Texture/Ui/IC_jewel";
                valueText = rewardBox.Gem.ToString();
            }
            else if (rewardBox.Point > 0)
            {
                iconPath = "Texture/Ui/IC_Heart";
                valueText = rewardBox.Point.ToString();
            }
            else if (rewardBox.BasicTicket > 0)
            {
                iconPath = "Texture/Ui/IconBasicTicket";
                valueText = rewardBox.BasicTicket.ToString();
            }
            else if (rewardBox.SpecialTicket > 0)
            {
                iconPath = "Texture/Ui/IconSpecialTicket";
                valueText = rewardBox.SpecialTicket.ToString();
            }
        }

        public static MapData GenerateMapData(this TownGroundData townGroundData)
        {
            // The resource name is the map id under GameData\Map.
            var data = G.ResourceManager.Load<TextAsset>(Path.Combine("GameData\\Map", townGroundData.MapId.ToString()));
            if (data == null)
            {
                return null;
            }
            
            var mapData = GameDataJsonSerializer.Deserialize<MapData>(Encoding.UTF8.GetString(data.bytes));
            // Returns null when the resource is missing, when deserialization gives null, or when
            // Path or its GraphData is absent. Callers can therefore rely on Path.GraphData, which
            // GetWayPointsByPathType reads. Object may still be null, and GetWayPointsByObjectType
            // checks for that.
            if (mapData == null || mapData.Path == null || mapData.Path.GraphData == null)
            {
                return null;
            }

            return mapData;
        }

        public static void SetBalloonMessage(this TalkItem item, IfBalloonMessage ifBm, System.Action clickCallback, ref string animationName)
        {
            // The caller's clickCallback is attached to the balloon text.
            ifBm.SetText(item.Message, clickCallback, true);
            // The animation name is written back through ref, so the caller's own field changes.
            // TownVehicle clears its field when the balloon goes away.
            animationName = item.Animation;
            G.SoundManager.PlaySfx(item.SoundList.PickRandom());
        }

        public static string GetProceedsBonusBySpecialSiteText(this BuffData buffData)
        {
            // Text is produced only for AddProceeds buffs that have a BuildingGroupType condition.
            // Every other buff gives an empty string.
            if (buffData.Type != BuffType.AddProceeds)
            {
                return string.Empty;
            }
            
            if (buffData.Conditions.Any(c => c.Type == BuffConditionType.BuildingGroupType) == false)
            {
                return string.Empty;
            }

            // The special-site bonus percent is added to the buff's grade-0 value and shown as
            // "+N%".
            var plusProceedsValue = G.UserContext.Calculator.GetSpecialSitePlusProceedsPercent();
            var basicValue = buffData.GetValue(0);

            return $"+{plusProceedsValue + basicValue}%";
        }

        /// <summary>
        /// Fills the cache from the first BuildingGroupType condition only. The image path is built
        /// from that condition's group. The value text gets a sign by buff type, and other buff
        /// types leave the text unchanged.
        /// </summary>
        private static void UpdateUiCache(this BuffData buffData, int grade)
        {
            foreach (var condition in buffData.Conditions)
            {
                if (condition.Type != BuffConditionType.BuildingGroupType)
                {
                    continue;
                }
                        
                buffData.SetBuildingGroupImagePath($"Texture/Ui/BuildingGroup_{condition.BuildingGroupType}");
                        
                var value = buffData.GetValue(grade);
                switch (buffData.Type)
                {
                    case BuffType.AddProceeds:
                    case BuffType.AddProceedsWithLoseMiniGameChance:
                        buffData.SetAdviserAbilityValueText($"+{value}%");
                        break;
                    case BuffType.DecreaseRescueCost:
                        buffData.SetAdviserAbilityValueText($"-{value}%");
                        break;
                    case BuffType.DecreaseUpgradeCost:
                        buffData.SetAdviserAbilityValueText($"-{value}%");
                        break;
                }
                // Stops after the first matching condition, so any further group conditions are
                // ignored.
                break;
            }

            // The grade is recorded even when no condition matched, so the getters can tell a
            // later request for another grade.
            buffData.SetGrade(grade);
        }

        public static string GetBuildingGroupImagePath(this BuffData buffData, int grade)
        {
            // A refresh happens when the grade differs or the path is empty. A buff that never
            // gets a path, such as one without a group condition, rebuilds on every call.
            if (buffData.GetGrade() != grade || string.IsNullOrEmpty(buffData.GetBuildingGroupImagePath()))
            {
                UpdateUiCache(buffData, grade);
            }

            return buffData.GetBuildingGroupImagePath();
        }

        public static string GetAdviserAbilityValueText(this BuffData buffData, int grade)
        {
            if (buffData.GetGrade() != grade || string.IsNullOrEmpty(buffData.GetAdviserAbilityValueText()))
            {
                UpdateUiCache(buffData, grade);
            }

            return buffData.GetAdviserAbilityValueText();
        }

        /// <summary>
        /// The grade is left as it is, but the empty values still force the next getter call to
        /// rebuild.
        /// </summary>
        public static void ClearUiCache(this BuffData buffData)
        {
            buffData.SetBuildingGroupImagePath(string.Empty);
            buffData.SetAdviserAbilityValueText(string.Empty);
        }

        /// <summary>
        /// Level is 1-based here and becomes the 0-based grade, so level 3 reads grade 2. A null
        /// list or an index past its end gives an empty string.
        /// </summary>
        public static string GetBuildingGroupImagePath(this TownPeopleData peopleData, TownPeopleGradeType gradeType, int level, int index)
        {
            if (gradeType == TownPeopleGradeType.Normal && peopleData.NormalBuffs != null && index < peopleData.NormalBuffs.Count)
            {
                var buffId = peopleData.NormalBuffs[index];
                var buffData = BuffData.Table.TryGet(buffId);

                return buffData.GetBuildingGroupImagePath(level - 1);
            }
            else if (gradeType == TownPeopleGradeType.Rare && peopleData.RareBuffs != null && index < peopleData.RareBuffs.Count)
            {
                var buffId = peopleData.RareBuffs[index];
                var buffData = BuffData.Table.TryGet(buffId);

                return buffData.GetBuildingGroupImagePath(level - 1);
            }
            else if (gradeType == TownPeopleGradeType.Legendary && peopleData.LegendaryBuffs != null && index < peopleData.LegendaryBuffs.Count)
            {
                var buffId = peopleData.LegendaryBuffs[index];
                var buffData = BuffData.Table.TryGet(buffId);

                return buffData.GetBuildingGroupImagePath(level - 1);
            }

            return string.Empty;
        }

        /// <summary>
        /// Selects the buff in the same way as GetBuildingGroupImagePath, but returns the signed
        /// value text.
        /// </summary>
        public static string GetAdviserAbilityValueText(this TownPeopleData peopleData, TownPeopleGradeType gradeType, int level, int index)
        {
            if (gradeType == TownPeopleGradeType.Normal && peopleData.NormalBuffs != null && index < peopleData.NormalBuffs.Count)
            {
                var buffId = peopleData.NormalBuffs[index];
                var buffData = BuffData.Table.TryGet(buffId);

                return buffData.GetAdviserAbilityValueText(level - 1);
            }
            else if (gradeType == TownPeopleGradeType.Rare && peopleData.RareBuffs != null && index < peopleData.RareBuffs.Count)
            {
                var buffId = peopleData.RareBuffs[index];
                var buffData = BuffData.Table.TryGet(buffId);

                return buffData.GetAdviserAbilityValueText(level - 1);
            }
            else if (gradeType == TownPeopleGradeType.Legendary && peopleData.LegendaryBuffs != null && index < peopleData.LegendaryBuffs.Count)
            {
                var buffId = peopleData.LegendaryBuffs[index];
                var buffData = BuffData.Table.TryGet(buffId);

                return buffData.GetAdviserAbilityValueText(level - 1);
            }

            return string.Empty;
        }
    }
}
