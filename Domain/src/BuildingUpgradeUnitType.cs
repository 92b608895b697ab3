/*
 * Upgrade step units: One and its aliases are 0, BigLevel and its aliases are 1.
 */
namespace Domain
{

    public enum BuildingUpgradeUnitType
    {
        One,
        Level01 = One,
        Upgrade = One,
        BigLevel,
        Level25 = BigLevel,
        TargetLevel = BigLevel,
        Count = BigLevel,
    }

}
