/*
 * Kinds of achievement condition. GoldAmount and Gold are aliases with the same value as Assets,
 * so the three compare equal and cannot be told apart once stored.
 */
namespace Domain
{

    public enum AchievementType
    {
        Assets,
        GoldAmount = Assets,
        Gold = Assets,
        HighestLevel,
        Construct,
        Demolish,
        BlueprintByGroupType,
        BlueprintHighestEvLevel,
        CollectAllBlueprintByGroupType,
        AdviserByGroupType,
        AdviserHighestEvLevel,
        Totem,
        Carnival,
        MiniGame,
        PeopleTapping,
        Chapter,
        ClearChapterInTime,
        Social
    }

}
