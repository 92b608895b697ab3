/*
 * Builds the URLs from which the client fetches version and server-list JSON files and asset
 * bundles for the live and stage branches. BaseUrl picks either a folder under the app's streaming
 * assets or a remote S3 bucket, depending on G.IsLocal. PlatformBaseUrl then adds a numeric folder
 * taken from a BuildPlatform value. The Version and AssetBundles URLs branch from that folder, and
 * each file URL chains further down. Every property is recomputed on each read, so changing the
 * public fields alters all URLs built afterwards.
 */
using System.IO;
using UnityEngine;

namespace Mivorio {
    /// <summary>
    /// Class for URL of LiveOps
    /// </summary>
    public static class LoginUrl {

        /// <summary>
        /// Branch folder names and file names are joined into the paths by the properties below.
        /// They are mutable statics, not constants.
        /// </summary>
        public static string BranchLive = "live";

        public static string BranchStage = "stage";

        public static string VersionFileName = "version.json";

        public static string ServerListFileName = "serverList.json";

        /// <summary>
        /// https base url
        /// </summary>
        public static string BaseUrl {
            get {
                if (G.IsLocal) {
                    return string.Format("{0}{1}", (G.IsAndroid && !G.IsEditor) ? string.Empty : "file://", Path.Combine(Application.streamingAssetsPath, "mivorio.example"));
                }

                return "https://s3.us-west-1.amazonaws.com/mivorio.example";
            }

        }

        /// <summary>
        /// platform base url, baseurl/11(platform)
        /// </summary>
        public static string PlatformBaseUrl {
            get {
                string baseUrl = BaseUrl;

                // The platform choice has two levels: the local or remote tree first, then OS,
                // then debug or release. Each local case maps to a Local* member and each remote
                // case to the matching non-local member.
                BuildPlatform platform;
                if (G.IsLocal) {
                    if (G.IsAndroid) {
                        if (G.IsDebug) {
                            platform = BuildPlatform.LocalAndroidDebug;
                        }
                        else {
                            platform = BuildPlatform.LocalAndroidRelease;
                        }
                    }
                    else if (G.IsIOS) {
                        if (G.IsDebug) {
                            platform = BuildPlatform.LocaliOSDebug;
                        }
                        else {
                            platform = BuildPlatform.LocaliOSRelease;
                        }
                    }
                    else if (G.IsWindows) {
                        if (G.IsDebug) {
                            platform = BuildPlatform.LocalWindowsDebug;
                        }
                        else {
                            platform = BuildPlatform.LocalWindowsRelease;
                        }
                    }
                    else {
                        // When the OS is none of the three checked, the result is empty.
                        // Path.Combine then returns its second argument unchanged, so
                        // PlatformVersionUrl becomes just "Version" and LiveVersionFileUrl becomes
                        // "Version/live/version.json", a relative path.
                        return string.Empty;
                    }
                }
                else {
                    if (G.IsAndroid) {
                        if (G.IsDebug) {
                            platform = BuildPlatform.AndroidDebug;
                        }
                        else {
                            platform = BuildPlatform.AndroidRelease;
                        }
                    }
                    else if (G.IsIOS) {
                        if (G.IsDebug) {
                            platform = BuildPlatform.iOSDebug;
                        }
                        else {
                            platform = BuildPlatform.iOSRelease;
                        }
                    }
                    else if (G.IsWindows) {
                        if (G.IsDebug) {
                            platform = BuildPlatform.WindowsDebug;
                        }
                        else {
                            platform = BuildPlatform.WindowsRelease;
                        }
                    }
                    else {
                        return string.Empty;
                    }
                }

                // The folder name is the enum's underlying number, not its name. This result is
                // not slash-normalized, so Path.Combine can leave backslashes in it on Windows.
                return Path.Combine(baseUrl, ((short)platform).ToString());
            }
        }


        /// <summary>
        /// platform Version and AssetBundles url, platformbaseurl/Version, platformbaseurl/AssetBundles
        /// </summary>
        public static string PlatformVersionUrl {
            get {
                // Replace runs on the whole combined string, so it also turns any backslashes
                // inherited from PlatformBaseUrl into forward slashes.
                return Path.Combine(PlatformBaseUrl, "Version").Replace("\\", "/");
            }
        }

        /// <summary>
        /// platform Version and AssetBundles url, platformbaseurl/Version, platformbaseurl/AssetBundles
        /// </summary>
        public static string PlatformAssetBundlesUrl {
            get {
                // Asset bundles sit beside the Version folder under the same platform folder and
                // are not split into live and stage branches.
                return Path.Combine(PlatformBaseUrl, "AssetBundles").Replace("\\", "/");
            }
        }

        /// <summary>
        /// Live url, platformverionurl/live
        /// </summary>
        public static string LiveBaseUrl {
            get {
                return Path.Combine(PlatformVersionUrl, BranchLive).Replace("\\", "/");
            }
        }

        /// <summary>
        /// Live Version File Name url, LiveBaseUrl/version.json
        /// </summary>
        public static string LiveVersionFileUrl {
            get {
                // Through the chained properties this resolves to
                // BaseUrl/platform/Version/live/version.json.
                return Path.Combine(LiveBaseUrl, VersionFileName).Replace("\\", "/");
            }
        }

        /// <summary>
        /// Live Server List File Name url, LiveBaseUrl/serverList.json
        /// </summary>
        public static string LiveServerListFileUrl {
            get {
                return Path.Combine(LiveBaseUrl, ServerListFileName).Replace("\\", "/");
            }
        }

        /// <summary>
        /// Stage url, platformverionurl/stage
        /// </summary>
        public static string StageBaseUrl {
            get {
                // The stage properties mirror the live ones and differ only in using BranchStage
                // as the folder under Version.
                return Path.Combine(PlatformVersionUrl, BranchStage).Replace("\\", "/");
            }
        }

        /// <summary>
        /// Stage Version File Name url, StageBaseUrl/version.json
        /// </summary>
        public static string StageVersionFileUrl {
            get {
                return Path.Combine(StageBaseUrl, VersionFileName).Replace("\\", "/");
            }
        }

        /// <summary>
        /// Stage Server List File Name url, StageBaseUrl/serverList.json
        /// </summary>
        public static string StageServerListFileUrl {
            get {
                return Path.Combine(StageBaseUrl, ServerListFileName).Replace("\\", "/");
            }
        }


    }
}
