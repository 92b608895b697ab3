#define UNITY_ANDROID // This build is the Android one (BuildConfig.IsAndroid): the ad unit id is the placement's Android one.
using UnityEngine;
using System;
using GoogleMobileAds.Api;

namespace Pelvarel
{
    public class EsAdmob : IEsAds, IExternalService
    {
        static string _editorUnitId = "unused";
        RewardBasedVideoAd _rewardBasedVideo;
        Action<AdShowResult.T> _resultCallback;
        bool _isRequestLoadAd;
        EsPlacement _currentPlacement;

        public EsAdmob()
        {
        }

        public string ServiceName { get; set; }

        public void Initialize(EsInitOption initOption, ExternalServiceConfig config)
        {
            _rewardBasedVideo = RewardBasedVideoAd.Instance;
            _rewardBasedVideo.OnAdLoaded += OnAdmobAdLoaded;
            _rewardBasedVideo.OnAdFailedToLoad += OnAdmobAdFailedToLoad;
            _rewardBasedVideo.OnAdOpening += OnAdmobAdOpening;
            _rewardBasedVideo.OnAdStarted += OnAdmobAdStarted;
            _rewardBasedVideo.OnAdClosed += OnAdmobAdClosed;
            _rewardBasedVideo.OnAdRewarded += OnAdmobAdRewarded;
            _rewardBasedVideo.OnAdLeavingApplication += OnAdmobAdLeavingApplication;
        }

        public void SetCustomUserId(string userId)
        {
            // admob custom user id SetUserId()는 사용하지 않는다. (광고 타겟팅 채널 설정용 임)
        }

        string GetAdUnitId(EsPlacement placement)
        {
            string adUnitId = string.Empty;

            // 플랫폼에 따른 adUnitId를 알아오기
#if UNITY_EDITOR || UNITY_ANDROID
            adUnitId = placement.AdmobUnitId_Android;
#elif UNITY_IOS
            adUnitId = placement.AdmobUnitId_Ios;
#endif
            return adUnitId;
        }

        public bool IsRewardedAdAvailable(EsPlacement placement)
        {
            string adUnitId = GetAdUnitId(placement);
            if (string.IsNullOrEmpty(adUnitId))
            {
                return false;
            }

            return true;
        }

        public void ShowRewardedAd(EsPlacement placement, Action<AdShowResult.T> resultCallback)
        {
            if (IsRewardedAdAvailable(placement))
            {
                _currentPlacement = placement;
                _resultCallback = resultCallback;
                if (_rewardBasedVideo.IsLoaded())
                {
                    _rewardBasedVideo.Show();
                }
                else
                {
                    PreloadRewardedAd(placement);
                }
            }
            else
            {
                if (resultCallback != null)
                {
                    resultCallback(AdShowResult.T.Fail);
                }
            }
        }

        public void PreloadRewardedAd(EsPlacement placement)
        {
            if (_isRequestLoadAd)
            {
                return;
            }
            if (_rewardBasedVideo.IsLoaded())
            {
                return;
            }

            string adUnitId = GetAdUnitId(placement);
            if (!string.IsNullOrEmpty(adUnitId))
            {
                AdRequest request = new AdRequest.Builder().Build();
                _rewardBasedVideo.LoadAd(request, adUnitId);
                _isRequestLoadAd = true;
            }
        }

        void OnAdmobAdLoaded(object sender, EventArgs args)
        {
            _isRequestLoadAd = false;
            if (_rewardBasedVideo.IsLoaded())
            {
                if (_resultCallback != null)
                {
                    _rewardBasedVideo.Show();
                }
            }
            else
            {
                Debug.LogWarning("PelvarelEs: Admob loading is strange");
                if (_resultCallback != null)
                {
                    _resultCallback(AdShowResult.T.FailNoAvailableAd);
                    _resultCallback = null;
                    _currentPlacement = null;
                }
            }
        }
        void OnAdmobAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            _isRequestLoadAd = false;
            Debug.LogWarningFormat("PelvarelEs: Admob failed to load. message={0}", args.Message);
            if (_resultCallback != null)
            {
                _resultCallback(AdShowResult.T.FailNoAvailableAd);
                _resultCallback = null;
                _currentPlacement = null;
            } 
        }
        void OnAdmobAdOpening(object sender, EventArgs args)
        {
        }
        void OnAdmobAdStarted(object sender, EventArgs args)
        {
        }
        void OnAdmobAdClosed(object sender, EventArgs args)
        {
            if (_resultCallback != null)
            {
                _resultCallback(AdShowResult.T.FailSkippedAd);
                _resultCallback = null;
            }
            if (_currentPlacement != null)
            {
                PreloadRewardedAd(_currentPlacement);
                _currentPlacement = null;
            }
        }
        void OnAdmobAdRewarded(object sender, Reward args)
        {
            if (_resultCallback != null)
            {
                _resultCallback(AdShowResult.T.Completed);
                _resultCallback = null;
            }
        }
        void OnAdmobAdLeavingApplication(object sender, EventArgs args)
        {
            Debug.LogWarning("PelvarelEs: Admob OnAdLeavingApplication");
        }
    }
}
