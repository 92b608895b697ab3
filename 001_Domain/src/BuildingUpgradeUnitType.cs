namespace Domain
{

    /// <summary>
    /// How far a building upgrade steps at a time.
    /// </summary>
    public enum BuildingUpgradeUnitType
    {
        One,
        BigLevel
    }

}
