// Stand-in for Google Play Games (GooglePlayGames): sign-in goes to Unity's Social.localUser, as the activated platform's does, so it answers "not signed in" unless UnityEngine.Player.SocialUserId names a player.
using System;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames.OurUtils
{
    public static class Logger
    {
        public static bool DebugLogEnabled { get; set; }
        public static bool WarningLogEnabled { get; set; }
    }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;

    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            UnityEngine.Social.localUser.Authenticate(callback);
        }

        public void SignOut()
        {
        }
    }
}
