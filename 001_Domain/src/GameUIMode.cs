namespace Domain
{

    /// <summary>
    /// Game UI screen modes.
    /// </summary>
    public enum GameUIMode
    {
        Story,

        Play,

        Upgrade,

        Demolish,

        Carnival,

        Album
    }

}
