// Stand-in for the Facebook SDK (Facebook.Unity): it never finishes initialising and nobody is signed in; a login answers with an error through its callback.
using System.Collections.Generic;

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
        public static AccessToken CurrentAccessToken { get; }

        public string UserId { get; }
        public string TokenString { get; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; }
        public static bool IsLoggedIn { get; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            callback?.Invoke(new LoginResult());
        }

        public static void LogOut()
        {
        }

        private class LoginResult : ILoginResult
        {
            public string Error => "Facebook is not available";
            public bool Cancelled => false;
            public string RawResult => string.Empty;
        }
    }
}
