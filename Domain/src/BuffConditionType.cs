/*
 * Buff condition kinds; BuildingGroup shares BuildingGroupType's value, 3.
 */
namespace Domain
{
    public enum BuffConditionType
    {
        None,
        Town,
        Building,
        BuildingGroupType,
        BuildingGroup = BuildingGroupType,
    }
}
