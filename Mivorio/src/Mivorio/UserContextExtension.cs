/*
 * Extension methods on a tracked quest mission build display strings. The mission text comes from
 * a string bag key named after the mission type, with arguments that depend on the type. The
 * progress text has the form "(current / goal)". A bounds-checked lookup returns the mission's
 * data.
 */
using System.Numerics;
using Domain;

namespace Mivorio
{
    public static class UserContextExtension 
    {
        #region TrackableUcQuestMission

        public static string GetMissionText(this TrackableUcQuestMission m)
        {
            // This calls the table's GetMissionData, not the extension defined below.
            var genial = QuestData.Table.GetMissionData(m.DataId, m.Index);
            // For example, type Gold gives the key "#sb(MissionType.Gold)".
            var key = $"#sb(MissionType.{genial.Type})";
        
            switch (genial.Type)
            {
                case MissionType.Gold:
                    return StringBagHelper.Translate(key,
                        $"{StringHelper.ConvertUnitNumberToString(BigInteger.Parse(genial.GoalGold))}");
                case MissionType.Equip:
                    return StringBagHelper.Translate(key,
                        genial.GoalValue1,
                        genial.GoalValue2);
                case MissionType.MaxPlaceEquip:
                case MissionType.EquipStep:
                    return StringBagHelper.Translate(key,
                        genial.GoalValue1 + 1);
                case MissionType.MiniGameRoundCountInOneDay:
                case MissionType.MiniGameScore:
                    // IssueValue is the id looked up in the matching table, and the looked-up name
                    // is translated before it goes into the text.
                    var minigameData = MiniGameData.Table.TryGet(m.IssueValue);
                    return StringBagHelper.Translate(key,
                        $"{StringBagHelper.Translate(minigameData.Name)}",  genial.GoalValue1);
                case MissionType.DestroyTown:
                    var townBuildingData = TownBuildingData.Table.TryGet(m.IssueValue);
                    return StringBagHelper.Translate(key,
                        $"{StringBagHelper.Translate(townBuildingData.Name)}",  genial.GoalValue1);
                case MissionType.GetTownPeople:
                case MissionType.UpgradeTownPeople:
                    var townPeopleData = TownPeopleData.Table.TryGet(m.IssueValue);
                    return StringBagHelper.Translate(key,
                        $"{StringBagHelper.Translate(townPeopleData.Name)}",  genial.GoalValue1);
                case MissionType.ViewGachaEquipment:
                    return StringBagHelper.Translate(key);
                default:
                    // Any other mission type passes GoalValue1 as its only argument.
                    return StringBagHelper.Translate(key,
                        genial.GoalValue1);
            }
        }
        
        public static string GetGoalText(this TrackableUcQuestMission m)
        {
            // A positive GoalGold chooses the unit-string format, whatever the mission type.
            if (m.GoalGold > 0)
            {
                return $"({StringHelper.ConvertUnitNumberToString(m.DeltaGold)} / {StringHelper.ConvertUnitNumberToString(m.GoalGold)})";
            }
            
            var missionData = QuestData.Table.GetMissionData(m.DataId, m.Index);

            if (missionData.Type == MissionType.EquipStep || missionData.Type == MissionType.MaxPlaceEquip)
            {
                // A delta of 2 with a goal of 4 shows "(3 / 5)".
                return $"({m.DeltaValue + 1} / {m.GoalValue + 1})";
            }
            
            return $"({m.DeltaValue} / {m.GoalValue})";
        }
        
        public static MissionData GetMissionData(this TrackableUcQuestMission m)
        {
            var questData = QuestData.Table.TryGet(m.DataId);
            // Returns null for an unknown quest or an out-of-range index instead of throwing.
            if (questData != null && 0 <= m.Index && m.Index < questData.MissionList.Count)
            {
                return questData.MissionList[m.Index];
            }
            
            return null;
        }

        #endregion
    }
}
