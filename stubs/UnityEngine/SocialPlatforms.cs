// Stand-in for Unity's Social API (UnityEngine.SocialPlatforms, GameCenter): no platform signs in; every request answers failure through its callback.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        bool completed { get; }
    }

    internal class LocalUser : ILocalUser
    {
        public string id => string.Empty;
        public bool authenticated => false;

        public void Authenticate(Action<bool> callback)
        {
            callback?.Invoke(false);
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(new IAchievement[0]);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ShowAchievementsUI()
        {
        }

        public static void ShowLeaderboardUI()
        {
        }
    }
}
