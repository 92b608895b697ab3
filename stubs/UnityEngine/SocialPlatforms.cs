// Stand-in for Unity's Social API (UnityEngine.SocialPlatforms, GameCenter): while Player.SocialUserId names a local player (none by default: every request answers failure through its callback), signs in as that player and keeps the progress and scores it is sent.
using System;
using System.Collections.Generic;
using System.Linq;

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
        public string id { get; private set; } = string.Empty;
        public bool authenticated { get; private set; }

        // Signs in as the player Player.SocialUserId names; with none, not signed in.
        public void Authenticate(Action<bool> callback)
        {
            authenticated = Player.SocialUserId != null;
            id = authenticated ? Player.SocialUserId : string.Empty;
            callback?.Invoke(authenticated);
        }
    }

    internal class Achievement : IAchievement
    {
        public Achievement(string id, double percentCompleted)
        {
            this.id = id;
            this.percentCompleted = percentCompleted;
        }

        public string id { get; }
        public double percentCompleted { get; }
        public bool completed => percentCompleted >= 100;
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
        public static ILocalUser localUser { get; private set; } = new LocalUser();

        // What ReportProgress and ReportScore were sent while Player.SocialUserId names a player: the percent of each
        // achievement id and the score of each leaderboard id, the last one sent.
        public static Dictionary<string, double> Progress { get; } = new Dictionary<string, double>();
        public static Dictionary<string, long> Scores { get; } = new Dictionary<string, long>();

        // For Player.Reset: signed out, nothing kept.
        internal static void Reset()
        {
            localUser = new LocalUser();
            Progress.Clear();
            Scores.Clear();
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(Player.SocialUserId != null ? Progress.Select(p => (IAchievement)new Achievement(p.Key, p.Value)).ToArray() : new IAchievement[0]);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (Player.SocialUserId != null)
                Progress[achievementID] = progress;
            callback?.Invoke(Player.SocialUserId != null);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (Player.SocialUserId != null)
                Scores[board] = score;
            callback?.Invoke(Player.SocialUserId != null);
        }

        public static void ShowAchievementsUI()
        {
        }

        public static void ShowLeaderboardUI()
        {
        }
    }
}
