/*
 * UI modes of the game, with many aliases. Story and Busy share 0, every name from Play through
 * Hide shares 1, and Upgrade, Demolish, Carnival and Album each carry their own aliases, so a
 * switch cannot list two aliases as separate cases.
 */
namespace Domain
{

    public enum GameUIMode
    {
        Story,
        Busy = Story,

        Play,
        Normal = Play,
        Town = Play,
        Main = Play,
        Game = Play,
        Default = Play,
        TopView = Play,
        Edit = Play,
        PlayStageUi = Play,
        Hide = Play,

        Upgrade,
        BuildingUpgrade = Upgrade,
        Manage = Upgrade,

        Demolish,
        TownDemolishmentConfirm = Demolish,

        Carnival,
        FullScreenMovingCart = Carnival,
        Estate = Carnival,

        Album,
        Photo = Album,

        Inventory,

        CutScene,

        GuestSequence,

        Tutorial,

        Manager,

        AddPeople,

        Building,

        Ruby,
    }

}
