// Stand-in for the Facebook SDK (Facebook.Unity): Init completes at once; a login signs in as the local player UnityEngine.Player.SocialUserId names (with none, it answers an error through its callback) with a token of the stand-in's own.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public class AccessToken
    {
        internal AccessToken(string userId)
        {
            UserId = userId;
            TokenString = "stand-in-token-" + userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; }
        public string TokenString { get; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        // Signs in as the player Player.SocialUserId names; with none, nobody is signed in and the result is an error.
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (Player.SocialUserId != null)
                AccessToken.CurrentAccessToken = new AccessToken(Player.SocialUserId);
            callback?.Invoke(new LoginResult(Player.SocialUserId == null ? "Facebook is not available" : null));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        private class LoginResult : ILoginResult
        {
            public LoginResult(string error)
            {
                Error = error;
            }

            public string Error { get; }
            public bool Cancelled => false;
            public string RawResult => string.Empty;
        }
    }
}
