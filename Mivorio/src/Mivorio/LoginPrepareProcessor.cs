/*
 * Prepares a login by checking versions and collecting server addresses from downloaded JSON,
 * before any connection is made. Outside the editor, Process runs ProcessInternal against the live
 * URLs. ProcessInternal compares package versions, downloads asset bundles when the resource
 * version differs, loads game data and parses the server list into the shared PrepareLoginResult.
 * A client newer than live is retried against the stage URLs and sets G.IsStage, while a matching
 * client sets G.IsLive. An older client is offered an app update; other failures show a message
 * and reload LogoScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Domain;
using PelvarelLib.GameData;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mivorio
{
    /// <summary>
    /// Carries one environment's version and server-list URLs, plus the progress callback, into
    /// ProcessInternal.
    /// </summary>
    public class PrepareLoginArg
    {
        public MonoBehaviour Caller;
        public string VersionUrl;
        public string ServerListUrl;
        public Action<string> OnProgress;
    }

    /// <summary>
    /// ServerEndPointList starts empty and is replaced only when ProcessInternal ends with Success.
    /// </summary>
    public class PrepareLoginResult
    {
        public PrepareLoginResultCode Result;
        public List<DnsEndPoint> ServerEndPointList = new List<DnsEndPoint>();
    }

    public static class LoginPrepareProcessor
    {
        /// <summary>
        /// A coroutine whose outcome the caller reads from result after it finishes. In the editor
        /// only the first progress message is sent, and result, G.IsLive and G.IsStage are left
        /// untouched.
        /// </summary>
        public static IEnumerator Process(MonoBehaviour caller, Action<string> onProgress, PrepareLoginResult result)
        {
            PrepareLoginArg arg = null;

            onProgress(StringBagHelper.Translate("CheckPatchVersion"));
            if (!G.IsEditor)
            {
                bool stageLoginNeeded = false;
                arg = new PrepareLoginArg()
                {
                    Caller = caller,
                    VersionUrl = LoginUrl.LiveVersionFileUrl,
                    ServerListUrl = LoginUrl.LiveServerListFileUrl,
                    OnProgress = onProgress,
                };
                yield return ProcessInternal(arg, result);
                // Outdated package: a Yes/No question box is shown. No returns to LogoScene. Any
                // other answer opens the store page on Android or iOS and does nothing elsewhere.
                // The coroutine then stops without setting G.IsLive or G.IsStage.
                if (result.Result == PrepareLoginResultCode.VersionLess)
                {
                    var msgBox = IfMsgBox.ShowQuestionBox(
                        StringBagHelper.Translate("#sb(AppUpdateNeeded)"),
                        "#sb(Alert)",
                        null,
                        UiManager.ModalOption.None);
                    yield return msgBox.WaitForHide();
                    if ((IfMsgBox.QuestionResult)msgBox.ReturnValue == IfMsgBox.QuestionResult.No)
                    {
                        SceneManager.LoadScene("LogoScene");
                    }
                    else if (G.IsAndroid)
                    {
                        Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME");
                    }
                    else if (G.IsIOS)
                    {
                        Application.OpenURL("https://itunes.apple.com/app/idYOUR_APP_ID");
                    }

                    yield break;
                }
                else if (result.Result == PrepareLoginResultCode.VersionGreater)
                {
                    // A client ahead of live is sent to stage. The second pass writes into the
                    // same result object, overwriting Result.
                    stageLoginNeeded = true;
                }
                else if (result.Result != PrepareLoginResultCode.Success)
                {
                    yield return PorcessLoginResultFail(result.Result);
                    yield break;
                }

                if (stageLoginNeeded)
                {
                    arg = new PrepareLoginArg()
                    {
                        Caller = caller,
                        VersionUrl = LoginUrl.StageVersionFileUrl,
                        ServerListUrl = LoginUrl.StageServerListFileUrl,
                        OnProgress = onProgress
                    };
                    // The stage pass must fully succeed; even VersionLess or VersionGreater from
                    // it leads to the failure message.
                    yield return ProcessInternal(arg, result);
                    if (result.Result != PrepareLoginResultCode.Success)
                    {
                        yield return PorcessLoginResultFail(result.Result);
                        yield break;
                    }

                    G.IsStage = true;
                }
                else
                {
                    G.IsLive = true;
                }
            }
        }

        /// <summary>
        /// Runs its steps in a fixed order: version file, package compare, asset bundle sync, game
        /// data load, server list. Each failure writes one code and stops. Success is written only
        /// at the end, so an early exit leaves ServerEndPointList as it was.
        /// </summary>
        private static IEnumerator ProcessInternal(PrepareLoginArg arg, PrepareLoginResult result)
        {
            // 버전 테이블을 다운로드하여 버전을 비교한다.
            JsonDownloadRequest<VersionInfo> versionInfoRequest = new JsonDownloadRequest<VersionInfo>(arg.VersionUrl);
            yield return versionInfoRequest;
            VersionInfo versionInfo = versionInfoRequest.Data;
            if (!string.IsNullOrEmpty(versionInfoRequest.Error) || versionInfo == null)
            {
                result.Result = GetPrepareLoginResultCode(versionInfoRequest.Error, PrepareLoginResultCode.CannotGetVersion);
                yield break;
            }

            // Version.TryParse signals bad text with null, which is mapped to CannotGetVersion.
            Version serverVersion = Version.TryParse(versionInfo.Version);
            if (serverVersion == null)
            {
                result.Result = PrepareLoginResultCode.CannotGetVersion;
                yield break;
            }
            var clientVersion = Version.Current.PackageVersion;
            // Only PackageVersion decides whether the app is behind or ahead. A resource
            // difference is handled below by downloading instead.
            if (clientVersion.IsLess(serverVersion.PackageVersion))
            {
                result.Result = PrepareLoginResultCode.VersionLess;
                yield break;
            }
            else if (clientVersion.IsGreater(serverVersion.PackageVersion))
            {
                result.Result = PrepareLoginResultCode.VersionGreater;
                yield break;
            }
            int clientResouceVersion = G.AssetBundleLoader.GetClientVersion();
            // DownloadAssetBundles reports errors only through its callback. The lambda captures
            // the message into a local, which is checked once the download coroutine ends. The
            // progress fraction is dropped and only the text is forwarded.
            if (G.AssetBundleLoader.IsLoaded == false || clientResouceVersion != serverVersion.ResourceVersion)
            {
                string error = null;
                Action<string> onError = (err) =>
                {
                    error = err;
                };
                Action<string, float> onProgress = (m, f) =>
                {
                    arg.OnProgress(m);
                };
                yield return G.AssetBundleLoader.DownloadAssetBundles(serverVersion.ResourceVersion, onProgress, onError);
                if (string.IsNullOrEmpty(error) == false)
                {
                    result.Result = GetPrepareLoginResultCode(error, PrepareLoginResultCode.CannotLoadResource);
                    Debug.LogErrorFormat("LoginPrepareProcessor.ProcessInternal DownloadAssetBundles error:{0}", error);
                    yield break;
                }
                clientResouceVersion = G.AssetBundleLoader.GetClientVersion();
            }
            // The version is re-read after a download. A client value of 0 passes this check; any
            // other mismatch with the server fails as CannotLoadResource.
            if (clientResouceVersion != 0 && clientResouceVersion != serverVersion.ResourceVersion)
            {
                result.Result = PrepareLoginResultCode.CannotLoadResource;
                yield break;
            }
            Version.Current.ResourceVersion = serverVersion.ResourceVersion;

            // 게임 데이터를 로딩한다.
            arg.OnProgress(StringBagHelper.Translate("LoadGameData"));
            GameDataLoader loader = new GameDataLoader();
            // The loader's outcome is not inspected here; the flow goes on to the server list
            // regardless.
            yield return loader.ProcessLoad(null);

            // 서버 리스트 테이블을 다운로드하여 서버 리스트를 만든다.
            JsonDownloadRequest<ServerListInfo> serverListInfoRequest = new JsonDownloadRequest<ServerListInfo>(arg.ServerListUrl);
            yield return serverListInfoRequest;
            ServerListInfo serverListInfo = serverListInfoRequest.Data;
            if (string.IsNullOrEmpty(serverListInfoRequest.Error) == false || serverListInfo == null || serverListInfo.ServerList == null)
            {
                result.Result = GetPrepareLoginResultCode(serverListInfoRequest.Error, PrepareLoginResultCode.CannotGetServerList);
                yield break;
            }

            List<DnsEndPoint> serverEndPointList = new List<DnsEndPoint>();
            for (int i = 0; i < serverListInfo.ServerList.Count; ++i)
            {
                ServerListInfo.ServerRegionEntry entry = serverListInfo.ServerList[i];
                // A region may list several URLs; those DnsEndPointUtility cannot parse are
                // skipped silently.
                for (int j = 0; j < entry.ServerUrl.Count; ++j)
                {
                    DnsEndPoint dnsEndPoint = DnsEndPointUtility.TryParse(entry.ServerUrl[j]);
                    if (dnsEndPoint != null)
                        serverEndPointList.Add(dnsEndPoint);
                }
            }

            // An empty endpoint list yields Maintenance, except for a local package version, which
            // may proceed with no endpoints.
            if (serverEndPointList.Count == 0 && Version.Current.PackageVersion.IsLocal == false)
            {
                result.Result = PrepareLoginResultCode.Maintenance;
                yield break;
            }

            result.Result = PrepareLoginResultCode.Success;
            result.ServerEndPointList = serverEndPointList;
        }

        class VersionInfo
        {
            public string Version;
        }

        class ServerListInfo
        {
            public class ServerRegionEntry
            {
                public string Sr { get; set; }
                public List<string> ServerUrl { get; set; }
            }
            public List<ServerRegionEntry> ServerList;
        }

        /// <summary>
        /// Maps download error text to a more specific code; null or empty text returns
        /// defaultCode. Example: "Disk full ..." gives DiskFull, and text containing "Connection
        /// timed out" or ending with "Connection reset by peer" gives TimedOut. Anything else keeps
        /// the caller's code.
        /// </summary>
        private static PrepareLoginResultCode GetPrepareLoginResultCode(string error, PrepareLoginResultCode defaultCode)
        {
            if (!string.IsNullOrEmpty(error))
            {
                if (error.StartsWith("Disk full"))
                    return PrepareLoginResultCode.DiskFull;
                else if (error.Contains("Connection timed out") || error.EndsWith("Connection reset by peer"))
                    return PrepareLoginResultCode.TimedOut;
            }
            return defaultCode;
        }

        /// <summary>
        /// Shows the translated text for the code, waits for the box to close, then reloads
        /// LogoScene. For DiskFull, the size string from DownloadSizeToString is appended.
        /// </summary>
        private static IEnumerator PorcessLoginResultFail(PrepareLoginResultCode resultCode)
        {
            string msg = StringBagHelper.Translate(resultCode);
            if (resultCode == PrepareLoginResultCode.DiskFull)
            {
                msg += string.Format("\\n{0}", G.AssetBundleLoader.DownloadSizeToString());
            }
            yield return IfMsgBox.ShowMsgBox(msg, "#sb(Alert)").WaitForHide();
            SceneManager.LoadScene("LogoScene");
        }
    } 
}
