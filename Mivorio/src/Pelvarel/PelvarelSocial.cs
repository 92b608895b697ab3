/*
 * Wraps the social platforms: Google Play Games on Android, Game Center on iOS through Unity's
 * Social API, and optionally Facebook, chosen by the flags given to Initialize. Login and logout
 * are coroutines that send a request and then wait frame by frame. Login waits for the callback to
 * clear the shared IsConnectingBusy flag, with a timeout on iOS only; logout waits for the login
 * state to change. Achievement progress reports are queued, and each one's completion sends the
 * next. Leaderboard scores and achievement loads go straight to the Social API. Achievement and
 * score reports are sent only in release builds and only while signed in to Play Games or Game
 * Center.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Facebook.Unity;

namespace Pelvarel {
public class PelvarelSocial : MonoBehaviour
{
    /// <summary>
    /// The login callback fills this in, and the caller reads it after the login coroutine
    /// finishes. IOSTimeout applies only to Game Center; zero or less turns the timeout off.
    /// </summary>
    public class LoginArg
    {
        public bool             IsSuccess;
        public string           SocialId;
        public float            IOSTimeout              = 15f;      // need seconds;
    }

    /// <summary>
    /// One queued achievement report with the caller's completion callback.
    /// </summary>
    private class AchievementReqCtx
    {
        public string           Id;
        public double           Progress;
        public Action<bool>     Callback;
    }

    /// <summary>
    /// True from the moment a login request is sent until its callback runs or the iOS timeout
    /// hits. While true, both platform and Facebook logins are refused.
    /// </summary>
    public  bool                    IsConnectingBusy    { get; private set; }
    public  bool                    IsLoggedInGgOrGc    { get { return Social.localUser == null ? false : Social.localUser.authenticated; } }
    public  bool                    IsLoggedInFacebook  { get { return FB.IsLoggedIn; } }
    public  string                  UserId              { get { return (Social.localUser == null) ? string.Empty : Social.localUser.id; } }
    public  string                  FacebookUserId      { get { return (AccessToken.CurrentAccessToken == null) ? string.Empty : AccessToken.CurrentAccessToken.UserId; } }
    public  string                  FacebookAccessToken { get { return (AccessToken.CurrentAccessToken == null) ? string.Empty : AccessToken.CurrentAccessToken.TokenString; } }

    private bool                    _isAndroid              = false;
    private bool                    _isIOS                  = false;
    private bool                    _useFacebook            = false;
    private bool                    _isRelease              = false;
    private bool                    _isEditor               = false;

    /// <summary>
    /// Callback of the latest pending achievement load; OnLoadAchievements hands it over once and
    /// then clears it.
    /// </summary>
    Action<bool, IAchievement[]>    _loadAchievementscallback; 
    /// <summary>
    /// Holds reports not yet sent; the one in flight has already been dequeued.
    /// </summary>
    private Queue<AchievementReqCtx> _achievementReqCtxQueue = new Queue<AchievementReqCtx>();

    /// <summary>
    /// When both platform flags are true, nothing is set up. When both are false, no platform is
    /// set up, later logins report failure, and Facebook can still be set up.
    /// </summary>
    public void Initialize(bool isAndroid, bool isIOS, bool useFacebook, bool isRelease)
    {
        if (isAndroid && isIOS)
        {
            Debug.LogError("PelvarelSocial: isAndroid and isIOS are both true.");
            return;
        }

        _isAndroid      = isAndroid;
        _isIOS          = isIOS;
        _useFacebook    = useFacebook;
        _isRelease      = isRelease;

        if (_isAndroid)
        {
            // Activate makes Play Games the active Social platform, so the Social calls below go
            // to Play Games on Android.
            var config = new PlayGamesClientConfiguration.Builder().Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();

            if (_isRelease)
            {
                GooglePlayGames.OurUtils.Logger.DebugLogEnabled = false;
                GooglePlayGames.OurUtils.Logger.WarningLogEnabled = false;
            }
            else
            {
                GooglePlayGames.OurUtils.Logger.DebugLogEnabled = true;
                GooglePlayGames.OurUtils.Logger.WarningLogEnabled = true;
            }
        }
        else if (_isIOS)
        {
            // On iOS the system banner is shown when an achievement completes.
            GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
        }

        if (_useFacebook)
        {
            // FB.Init is asynchronous, and TryLoginFacebook refuses to run until FB.IsInitialized
            // is true.
            FB.Init(OnFacebookInitComplete, OnFacebookHideUnity);
        }
    }

    private void OnFacebookInitComplete()
    {
        var token = AccessToken.CurrentAccessToken;
        Debug.LogFormat("PelvarelSocial: OnFacebookInitComplete. login={0}, init={1}, token={2}", FB.IsLoggedIn, FB.IsInitialized, (token == null) ? string.Empty : token.ToString());
    }

    private void OnFacebookHideUnity(bool isGameShown)
    {
        Debug.LogFormat("PelvarelSocial: OnFacebookHideUnity. shown={0}", isGameShown);
    }

    /// <summary>
    /// Returns at once if a login is already running, leaving arg as it was.
    /// </summary>
    public IEnumerator TryLoginSocial(bool isLoginFacebook, bool isSilent, LoginArg arg)
    {
        if (IsConnectingBusy)
        {
            yield break;
        }
        if (!isLoginFacebook)
        {
            // Records the outcome together with the platform user id as it is when the callback
            // runs.
            Action<bool> callback = (isSuccess) => {
                if (arg != null)
                {
                    arg.IsSuccess = isSuccess;
                    arg.SocialId = UserId;
                }
            };
            // This call can return without setting IsConnectingBusy: when already logged in, in
            // the editor, or with no platform. The waits below then end at once, and when already
            // logged in the callback never runs, so arg stays unchanged.
            TryLoginGgOrGc(callback, isSilent);

            if ( _isIOS && arg != null && arg.IOSTimeout > 0.0f )
            {
                // Only IOS: add timeout
                var remainTimeout = arg.IOSTimeout;
                // IsConnectingBusy is cleared after a timeout, and the Game Center callback checks
                // it, so a late result after callback(false) is ignored.
                while ( IsConnectingBusy )
                {
                    yield return null;
                    // Time is subtracted after each yield. Example: with IOSTimeout 15 at 60 fps,
                    // giving up takes about 900 frames.
                    remainTimeout -= Time.deltaTime;
                    if ( remainTimeout < 0.0f )
                    {
                        IsConnectingBusy = false;
                        callback(false);
                        break;
                    }
                }
            }
            else
            {
                // Android, and iOS with no timeout, wait with no limit for the platform callback.
                while (IsConnectingBusy)
                {
                    yield return null;
                }
            }
        }
        else
        {
            // For Facebook, SocialId is the Facebook user id rather than the platform id.
            TryLoginFacebook((isSuccess) => {
                if (arg != null)
                {
                    arg.IsSuccess    = isSuccess;
                    arg.SocialId     = FacebookUserId;
                }
            });
            while (IsConnectingBusy)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Returns without calling the callback when already logged in or when a login is in progress.
    /// </summary>
    public void TryLoginGgOrGc (Action<bool> callback, bool isSilent)
    {
        if (IsLoggedInGgOrGc)
        {
            return;
        }
        if (IsConnectingBusy)
        {
            Debug.LogWarning("PelvarelSocial: Try login social platform already.");
            return;
        }

        if (_isEditor)
        {
            Debug.LogWarning("PelvarelSocial: Unity Editor cannot login social.");
            if ( callback != null )
            {
                callback(false);
            }
            return;
        }
        if (!_isAndroid && !_isIOS)
        {
            Debug.LogWarning("PelvarelSocial: This buildplatform can not login social.");
            if ( callback != null )
            {
                callback(false);
            }
            return;
        }

        // The flag is set before the platform call, so a callback that fires during the call still
        // clears it last.
        IsConnectingBusy = true;
        if (_isAndroid)
        {
            // isSilent is passed to Play Games as its silent sign-in flag.
            PlayGamesPlatform.Instance.Authenticate( (isSuccess) =>
            {
                Debug.LogFormat("PelvarelSocial: Social Login callback. id={0}, success={1}", Social.localUser.id, isSuccess);
                IsConnectingBusy = false;
                if ( callback != null )
                {
                    callback(isSuccess);
                }
            }, isSilent );
        }
        else
        {
            Social.localUser.Authenticate( (isSuccess) =>
            {
                Debug.LogFormat("PelvarelSocial: Social Login callback. id={0}, success={1}", Social.localUser.id, isSuccess);
                if (!IsConnectingBusy)
                {
                    return;
                }

                IsConnectingBusy = false;
                if ( callback != null )
                {
                    callback(isSuccess);
                }
            });
        }
    }

    /// <summary>
    /// Like TryLoginGgOrGc, returns without calling the callback when already logged in, when busy,
    /// or when Facebook is not initialized.
    /// </summary>
    public void TryLoginFacebook(Action<bool> callback)
    {
        if (IsLoggedInFacebook)
        {
            return;
        }
        if (IsConnectingBusy)
        {
            Debug.LogWarning("PelvarelSocial: Try login social platform already.");
            return;
        }
        if (!FB.IsInitialized)
        {
            Debug.LogError("PelvarelSocial: Facebook is not initialized.");
            return;
        }

        IsConnectingBusy = true;
        // Only the public_profile read permission is requested.
        var permissions = new List<string>() { "public_profile" };
        FB.LogInWithReadPermissions( permissions, (result) =>
        {
            // The flag is cleared before the callback, so the callback may start another login.
            IsConnectingBusy = false;
            // An error takes precedence over a cancel; only a result with neither counts as
            // success.
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogFormat("PelvarelSocial: Login Facebook error={0}", result.Error);
                if ( callback != null )
                {
                    callback(false);
                }
            }
            else if (result.Cancelled)
            {
                Debug.LogFormat("PelvarelSocial: Login Facebook cancelled={0}", result.RawResult);
                if ( callback != null )
                {
                    callback(false);
                }
            }
            else
            {
                Debug.LogFormat("PelvarelSocial: Login Facebook success. result={0}", result.RawResult);
                if ( callback != null )
                {
                    callback(true);
                }
            }
        });
    }

    /// <summary>
    /// Waits until the chosen platform reports logged out.
    /// </summary>
    public IEnumerator TryLogoutSocial(bool isLogoutFacebook)
    {
        if (!isLogoutFacebook)
        {
            TryLogoutGgOrGc();
            while (IsLoggedInGgOrGc)
            {
                yield return null;
            }
        }
        else
        {
            TryLogoutFacebook();
            while (IsLoggedInFacebook)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Only Android signs out here. On every platform the queued achievement reports are dropped
    /// without their callbacks being called.
    /// </summary>
    public void TryLogoutGgOrGc()
    {
        if (_isAndroid)
        {
            if (!IsLoggedInGgOrGc)
            {
                return;
            }
            PlayGamesPlatform.Instance.SignOut();
        }

        // Reset objects
        _achievementReqCtxQueue.Clear();
    }

    public void TryLogoutFacebook()
    {
        if (!IsLoggedInFacebook)
        {
            return;
        }
        FB.LogOut();
    }

    /// <summary>
    /// When not signed in, the callback is told of failure at once with a null array.
    /// </summary>
    public void TryLoadAchievements(Action<bool, IAchievement[]> callback)
    {
        if (!IsLoggedInGgOrGc)
        {
            if ( callback != null )
            {
                callback(false, null);
            }
            return;
        }
        _loadAchievementscallback = callback;
        Social.LoadAchievements(OnLoadAchievements);
    }
    private void OnLoadAchievements(IAchievement[] achievements)
    {
        // A null array means failure; an empty array still counts as success.
        var result = (achievements == null) ? false : true;
        Debug.LogFormat("PelvarelSocial: Load Achievements success={0}, count={1}", result, (achievements == null) ? 0 : achievements.Length);

        // The stored callback is cleared before it is invoked, so that callback may start a new
        // load.
        var callback = _loadAchievementscallback;
        _loadAchievementscallback = null;
        if ( callback != null )
        {
            callback(result, achievements);
        }
    }

    /// <summary>
    /// Rejects with false when not signed in, when not a release build, when the id is empty, or
    /// when progress is zero or less. On Android only exactly 100.0 is accepted, so 50.0 is
    /// rejected there but passed through on iOS.
    /// </summary>
    public void TryUpdateAchievement(string achievementId, double progress, Action<bool> callback = null)
    {
        if (!IsLoggedInGgOrGc || !_isRelease)
        {
            if ( callback != null )
            {
                callback(false);
            }
            return;
        }
        if (string.IsNullOrEmpty(achievementId) || progress <= 0.0)
        {
            if ( callback != null )
            {
                callback(false);
            }
            return;
        }

        if (_isAndroid && progress != 100.0)
        {
            if ( callback != null )
            {
                callback(false);
            }
            return;
        }

        _achievementReqCtxQueue.Enqueue( new AchievementReqCtx { Id = achievementId, Progress = progress, Callback = callback } );
        // A count of 1 means the queue was empty before this request, so sending starts now;
        // otherwise a running chain of reports picks it up later.
        if (_achievementReqCtxQueue.Count == 1)
        {
            UpdateAchievement();
        }
    }
    private void UpdateAchievement()
    {
        if (_achievementReqCtxQueue.Count == 0)
        {
            return;
        }
        var ctx = _achievementReqCtxQueue.Dequeue();
        Social.ReportProgress(ctx.Id, ctx.Progress, (isSuccess) =>
        {
            Debug.LogFormat("PelvarelSocial: UpdateAchievement id={0}, progress={1}, success={2}", ctx.Id, ctx.Progress.ToString(), isSuccess);
            if ( ctx.Callback != null )
            {
                ctx.Callback(isSuccess);
            }
            // Each completion sends the next queued report, and the chain stops when the queue is
            // empty.
            UpdateAchievement();
        });
    }

    public void TryUpdateLeaderboard(string leaderboardId, long score, Action<bool> callback = null)
    {
        if (!IsLoggedInGgOrGc || !_isRelease)
        {
            if ( callback != null )
            {
                callback(false);
            }
            return;
        }
        // An empty leaderboard id returns without calling the callback, unlike the checks above.
        if (string.IsNullOrEmpty(leaderboardId))
        {
            return;
        }
        Social.ReportScore(score, leaderboardId, (isSuccess) =>
        {
            Debug.LogFormat("PelvarelSocial: UpdateLeadeerboard id={0}, score={1}, success={2}", leaderboardId, score, isSuccess);
            if ( callback != null )
            {
                callback(isSuccess);
            }
        });
    }

    public void TryShowAchievementUI()
    {
        // Does nothing when not signed in to Play Games or Game Center.
        if ( !IsLoggedInGgOrGc )
        {
            return;
        }
        Social.ShowAchievementsUI();
    }

    public void TryShowLeaderboardUI()
    {
        // Same sign-in gate as the achievements UI.
        if ( !IsLoggedInGgOrGc )
        {
            return;
        }
        Social.ShowLeaderboardUI();
    }
}

}
