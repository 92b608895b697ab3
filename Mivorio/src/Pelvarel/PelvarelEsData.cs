/*
 * Serializable configuration for placements and external service keys, plus the shared result
 * codes and the option and event data passed to the adapters.
 */
using System;

namespace Pelvarel
{
    [Serializable]
    public class EsPlacement
    {
        /// <summary>
        /// Key used by the Tapjoy adapter's placement map.
        /// </summary>
        public string Name;
        public bool IsAnnouncement;
        public string UnityAdsIntegrationId;
        /// <summary>
        /// Empty means the Tapjoy adapter leaves this placement out entirely.
        /// </summary>
        public string TapjoyPlacementName;
        public string AdmobUnitId_Android;
        public string AdmobUnitId_iOS;
        public string AppLovinPlacementName;
    }

    [Serializable]
    public class ExternalServiceConfig
    {
        public string[] ExternalServiceList;
        public string GooglePlay_ProjectNumber;
        public string TapjoySdkKey_Android;
        public string TapjoySdkKey_iOS;
        public bool TapjoyEnableDebug;
        public string AppLovinSdkKey;
        public string AppsFlyerDevKey;
        public string AppsFlyerAppId_Android;
        public string AppsFlyerAppId_iOS;
        public EsPlacement[] PlacementList;
    }

    /// <summary>
    /// Classifies show outcomes for callers such as DoShowRewardedAd.
    /// </summary>
    public class AdShowResult
    {
        public enum T
        {
            None = 0,
            Completed, // show was successful, and user should be rewarded
            Fail,
            FailShowingOther,
            FailServiceReason,
            FailSkippedAd, 
            FailNoAvailableAd,
            FailAdTimeTooLong,
        }

        public static bool IsRewardable(T result)
        {
            return result == T.Completed;
        }

        /// <summary>
        /// None, FailShowingOther, FailSkippedAd and FailNoAvailableAd are neither rewardable nor
        /// errors, so callers must handle them separately or ignore them.
        /// </summary>
        public static bool IsAdError(T result)
        {
            return
                result == T.Fail ||
                result == T.FailServiceReason ||
                result == T.FailAdTimeTooLong;
        }
    }

    public class EsInitOption
    {
        public UnityEngine.GameObject Parent;
        public bool IsDebug = false;
    }

    /// <summary>
    /// The Tapjoy adapter reads only Category, InAppEventName and Value.
    /// </summary>
    public class EsTrackEventInfo
    {
        public string Category;
        public string InAppEventName;
        public long Value;
        public string ParamName0;
        public string ParamValue0;
    }
}
