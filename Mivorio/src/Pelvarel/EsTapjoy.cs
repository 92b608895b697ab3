/*
 * Adapts the Tapjoy SDK to the Pelvarel ad, tracking and service interfaces. Initialize subscribes
 * to the static SDK events and connects. Once connected, either straight away or through
 * OnTapjoyConnectSuccess, InitTjPlacement builds a map from EsPlacement.Name to a Tapjoy placement
 * wrapper. A show either displays content that is ready or parks the wrapper in _pendingShowObj
 * and requests content. The SDK event handlers then finish the flow by calling the single stored
 * _resultCallback and clearing it. While that callback is set, further shows fail with Fail and
 * IsRewardedAdAvailable returns false.
 */
using System;
using System.Collections.Generic;
using TapjoyUnity;
using UnityEngine;

namespace Pelvarel
{
    public class EsTapjoy : IEsAds, IEsTrackEvent, IExternalService
    {
        /// <summary>
        /// IsRequestContent is true while a content request is in flight. The request handlers
        /// clear it, and RequestContent checks it to avoid issuing a second request.
        /// </summary>
        private class TjPlacementObj
        {
            public TJPlacement TjPlacement;
            public bool IsRequestContent = false;
        }

        public string ServiceName { get; set; }

        private ExternalServiceConfig _externalServiceConfig;
        /// <summary>
        /// Keyed by EsPlacement.Name, not by the Tapjoy placement name; it stays null until
        /// InitTjPlacement runs.
        /// </summary>
        private Dictionary<string, TjPlacementObj> _tjPlacementMap;
        private bool _isInitialized = false;
        /// <summary>
        /// Callback of the one show in progress; null means no show is active.
        /// </summary>
        private Action<AdShowResult.T> _resultCallback;
        /// <summary>
        /// Placement still waiting for content before it can be shown. Only a request result for
        /// this same wrapper completes the pending show.
        /// </summary>
        private TjPlacementObj _pendingShowObj;

        public EsTapjoy() { }

        /// <summary>
        /// Connect uses TapjoySdkKey_Android. Placement setup waits for OnTapjoyConnectSuccess
        /// unless the SDK reports it is already connected.
        /// </summary>
        public void Initialize(EsInitOption initOption, ExternalServiceConfig config)
        {
            _externalServiceConfig = config;

            Tapjoy.SetDebugEnabled(_externalServiceConfig.TapjoyEnableDebug);
            Tapjoy.SetGcmSender(_externalServiceConfig.GooglePlay_ProjectNumber);

            Tapjoy.OnConnectFailure += OnTapjoyConnectFailure;
            Tapjoy.OnConnectSuccess += OnTapjoyConnectSuccess;
            Tapjoy.OnSetUserIDFailure += OnTapjoySetUserIDFailure;
            Tapjoy.OnSetUserIDSuccess += OnTapjoySetUserIDSuccess;
            Tapjoy.OnVideoComplete += OnTapjoyVideoComplete;
            Tapjoy.OnVideoError += OnTapjoyVideoError;
            Tapjoy.OnVideoStart += OnTapjoyVideoStart;

            TJPlacement.OnRequestSuccess += OnTJPlacementRequestSuccess;
            TJPlacement.OnRequestFailure += OnTJPlacementRequestFailure;
            TJPlacement.OnContentReady += OnTJPlacementContentReady;
            TJPlacement.OnContentShow += OnTJPlacementContentShow;
            TJPlacement.OnContentDismiss += OnTJPlacementContentDismiss;
            TJPlacement.OnVideoComplete += OnTJPlacementVideoComplete;
            TJPlacement.OnVideoError += OnTJPlacementVideoError;
            TJPlacement.OnVideoStart += OnTJPlacementVideoStart;

            if (!Tapjoy.IsConnected) {
                Tapjoy.Connect(config.TapjoySdkKey_Android);
            } else {
                // already connected
                InitTjPlacement();
            }
        }

        /// <summary>
        /// These setters are dropped, not queued, when Tapjoy is not connected.
        /// </summary>
        public void SetCustomUserId(string userId)
        {
            if (Tapjoy.IsConnected) {
                Tapjoy.SetUserID(userId);
            }
        }

        public void SetUserLevel(int level)
        {
            if (Tapjoy.IsConnected) {
                Tapjoy.SetUserLevel(level);
            }
        }

        public void SetUserCohortVariable(int variableIndex, string value)
        {
            if (Tapjoy.IsConnected) {
                Tapjoy.SetUserCohortVariable(variableIndex, value);
            }
        }

        public void OnUpdate() { }

        /// <summary>
        /// Runs once. Config entries with an empty TapjoyPlacementName are skipped, so the map
        /// holds only Tapjoy-backed placements. Dictionary.Add throws if two entries share a Name.
        /// </summary>
        private void InitTjPlacement()
        {
            if (_isInitialized) {
                return;
            }

            _tjPlacementMap = new Dictionary<string, TjPlacementObj>();
            foreach (var placement in _externalServiceConfig.PlacementList) {
                if (string.IsNullOrEmpty(placement.TapjoyPlacementName)) {
                    continue;
                }

                TjPlacementObj newObj = new TjPlacementObj();
                newObj.TjPlacement = TJPlacement.CreatePlacement(placement.TapjoyPlacementName);
                // Announcements request content up front; other placements wait until their first
                // show request.
                if (placement.IsAnnouncement) {
                    RequestContent(newObj);
                }

                _tjPlacementMap.Add(placement.Name, newObj);
            }

            _isInitialized = true;
        }

        /// <summary>
        /// Linear search by reference. It returns null for SDK placements that were not created
        /// here.
        /// </summary>
        private TjPlacementObj GetTjPlacementObj(TJPlacement tjPlacement)
        {
            foreach (var obj in _tjPlacementMap) {
                if (obj.Value.TjPlacement == tjPlacement) {
                    return obj.Value;
                }
            }

            return null;
        }

        private void RequestContent(TjPlacementObj tjPlacementObj)
        {
            if (tjPlacementObj.IsRequestContent == false) {
                tjPlacementObj.TjPlacement.RequestContent();
                tjPlacementObj.IsRequestContent = true;
            }
        }

        /// <summary>
        /// True as soon as the name is mapped, without checking whether content has loaded. It is
        /// false before initialization or while another show holds _resultCallback.
        /// </summary>
        public bool IsRewardedAdAvailable(EsPlacement placement)
        {
            if (!_isInitialized || _resultCallback != null) {
                return false;
            }

            TjPlacementObj tjPlacementObj = null;
            if (_tjPlacementMap.TryGetValue(placement.Name, out tjPlacementObj)) {
                return true;
            }
            return false;
        }

        public void ShowRewardedAd(EsPlacement placement, Action<AdShowResult.T> resultCallback)
        {
            ShowTjContent(placement, resultCallback);
        }

        public void ShowAnnouncement(EsPlacement placement, Action<AdShowResult.T> resultCallback)
        {
            ShowTjContent(placement, resultCallback);
        }

        /// <summary>
        /// Shared by rewarded ads and announcements, so both compete for the same single
        /// _resultCallback slot.
        /// </summary>
        private void ShowTjContent(EsPlacement placement, Action<AdShowResult.T> resultCallback)
        {
            if (!_isInitialized || _resultCallback != null) {
                // not initialized or showing other ad
                if (resultCallback != null) {
                    resultCallback(AdShowResult.T.Fail);
                }
                return;
            }

            TjPlacementObj tjPlacementObj = null;
            if (_tjPlacementMap.TryGetValue(placement.Name, out tjPlacementObj)) {
                // With content ready, the show starts now, and the result arrives later through
                // OnTJPlacementContentDismiss or OnTJPlacementVideoError.
                if (tjPlacementObj.TjPlacement.IsContentAvailable()) {
                    tjPlacementObj.TjPlacement.ShowContent();
                    _pendingShowObj = null;
                    _resultCallback = resultCallback;
                } else { // no content
                    if (!tjPlacementObj.IsRequestContent) {
                        RequestContent(tjPlacementObj);
                    }
                    // The callback is stored even while waiting for content, which blocks other
                    // shows until the request succeeds or fails.
                    _pendingShowObj = tjPlacementObj;
                    _resultCallback = resultCallback;
                }
            } else { // no placement
                // An unmapped name fails immediately and leaves the pending state unchanged.
                if (resultCallback != null) {
                    resultCallback(AdShowResult.T.Fail);
                }
            }
        }

        /// <summary>
        /// Skipped before initialization; the decimal price is converted to double for the SDK
        /// call.
        /// </summary>
        public void TrackIapPurchase(string storeSpecificId, string currency, decimal price, string transactionId)
        {
            if (!_isInitialized) {
                return;
            }

            Tapjoy.TrackPurchase(storeSpecificId, currency, (double)price, null);
            Debug.LogFormat("PelvarelEs: Tapjoy TrackPurchase. storeSpecificId={0}, currency={1}, price={2}", storeSpecificId, currency, price.ToString());
        }

        /// <summary>
        /// Forwards Category, InAppEventName and Value; a null info is ignored.
        /// </summary>
        public void TrackEvent(EsTrackEventInfo info)
        {
            if (!_isInitialized || info == null) {
                return;
            }

            Tapjoy.TrackEvent(info.Category, info.InAppEventName, info.Value);
        }

        // EVENT
        private void OnTapjoyConnectFailure()
        {
            Debug.LogWarning("PelvarelEs: Tapjoy failed to connect.");
        }

        /// <summary>
        /// Connecting is what triggers construction of the placement map when Initialize found the
        /// SDK disconnected.
        /// </summary>
        private void OnTapjoyConnectSuccess()
        {
            InitTjPlacement();
        }

        private void OnTapjoySetUserIDFailure(string error)
        {
            Debug.LogWarningFormat("PelvarelEs: Tapjoy failed to setUserID. error={0}", error);
        }

        private void OnTapjoySetUserIDSuccess() { }

        private void OnTapjoyVideoComplete() { }

        private void OnTapjoyVideoError(string error) { }

        private void OnTapjoyVideoStart() { }

        /// <summary>
        /// Clears the in-flight flag, then completes a pending show for this placement. If content
        /// is available it is shown, and _resultCallback stays set until dismissal or a video
        /// error; otherwise the caller gets FailNoAvailableAd.
        /// </summary>
        private void OnTJPlacementRequestSuccess(TJPlacement placement)
        {
            TjPlacementObj tjPlacementObj = GetTjPlacementObj(placement);
            if (tjPlacementObj != null) {
                tjPlacementObj.IsRequestContent = false;
            }

            if (_resultCallback != null && tjPlacementObj != null && tjPlacementObj == _pendingShowObj) {
                _pendingShowObj = null;
                if (tjPlacementObj.TjPlacement.IsContentAvailable()) {
                    tjPlacementObj.TjPlacement.ShowContent();
                } else {
                    _resultCallback(AdShowResult.T.FailNoAvailableAd);
                    _resultCallback = null;
                }
            }
        }

        /// <summary>
        /// Same bookkeeping as request success, but a pending show always ends with
        /// FailNoAvailableAd.
        /// </summary>
        private void OnTJPlacementRequestFailure(TJPlacement placement, string error)
        {
            TjPlacementObj tjPlacementObj = GetTjPlacementObj(placement);
            if (tjPlacementObj != null) {
                tjPlacementObj.IsRequestContent = false;
            }

            if (_resultCallback != null && tjPlacementObj != null && tjPlacementObj == _pendingShowObj) {
                _pendingShowObj = null;
                _resultCallback(AdShowResult.T.FailNoAvailableAd);
                _resultCallback = null;
            }

            Debug.LogWarningFormat("PelvarelEs: Tapjoy failed to request content. name={0}, error={1}", placement.GetName(), error);
        }

        private void OnTJPlacementContentReady(TJPlacement placement) { }

        private void OnTJPlacementContentShow(TJPlacement placement) { }

        /// <summary>
        /// Any dismissal, announcements included, is reported as Completed. The placement then
        /// requests new content so a later show can find it ready.
        /// </summary>
        private void OnTJPlacementContentDismiss(TJPlacement placement)
        {
            if (_resultCallback != null) {
                _resultCallback(AdShowResult.T.Completed);
                _resultCallback = null;
            }

            TjPlacementObj tjPlacementObj = GetTjPlacementObj(placement);
            if (tjPlacementObj != null) {
                RequestContent(tjPlacementObj);
            }
        }

        private void OnTJPlacementVideoComplete(TJPlacement placement) { }

        /// <summary>
        /// Reports FailServiceReason, which DoShowRewardedAd treats as an ad error, then requests
        /// new content for the placement.
        /// </summary>
        private void OnTJPlacementVideoError(TJPlacement placement, string error)
        {
            Debug.LogWarningFormat("PelvarelEs: Tapjoy video occur error. name={0}, error={1}", placement.GetName(), error);
            if (_resultCallback != null) {
                _resultCallback(AdShowResult.T.FailServiceReason);
                _resultCallback = null;
            }

            TjPlacementObj tjPlacementObj = GetTjPlacementObj(placement);
            if (tjPlacementObj != null) {
                RequestContent(tjPlacementObj);
            }
        }

        private void OnTJPlacementVideoStart(TJPlacement placement) { }
    }
}
