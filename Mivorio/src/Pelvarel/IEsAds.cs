using System;

namespace Pelvarel
{
    /// <summary>
    /// An external service that shows rewarded ads.
    /// </summary>
    public interface IEsAds : IExternalService
    {
        bool IsRewardedAdAvailable(EsPlacement placement);

        /// <summary>
        /// The callback gets the result once the ad has closed or failed.
        /// </summary>
        void ShowRewardedAd(EsPlacement placement, Action<AdShowResult.T> resultCallback);
    }
}
