/*
 * Blueprint gacha kinds; Normal aliases Basic, so both are 0.
 */
namespace Domain
{

    public enum BlueprintGachaType
    {
        Basic,
        Normal = Basic,

        Special,

        Shop
    }

}
