/*
 * Implements the ad and service interfaces for Unity Ads without calling any SDK: it never reports
 * an ad as available and answers every show request with Fail.
 */
using System;

namespace Pelvarel
{
    public class EsUnityAds : IEsAds, IExternalService
    {
        public string ServiceName { get; set; }

        private Action<AdShowResult.T> _resultCallback;

        public EsUnityAds() { }

        public void Initialize(EsInitOption initOption, ExternalServiceConfig config) { }

        public void SetCustomUserId(string userId) { }

        public bool IsRewardedAdAvailable(EsPlacement placement)
        {
            if (string.IsNullOrEmpty(placement.UnityAdsIntegrationId)) {
                // placement is not available by placement setting in Unity Ads platform
                return false;
            }

            return false;
        }

        /// <summary>
        /// The callback runs synchronously with Fail, so callers get their result before this
        /// method returns.
        /// </summary>
        public void ShowRewardedAd(EsPlacement placement, Action<AdShowResult.T> resultCallback)
        {
            if (resultCallback != null) {
                resultCallback(AdShowResult.T.Fail);
            }
        }
    }
}
