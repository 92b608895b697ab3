namespace Domain
{

    /// <summary>
    /// Adviser gacha kinds; Basic is the only member, with value 0.
    /// </summary>
    public enum AdviserGachaType
    {
        Basic
    }

}
