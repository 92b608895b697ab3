// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): while UnityEngine.Player.AdsAvailable says the network has an ad (off by default), a load loads one and Show plays it (opening, started, rewarded, closed); otherwise a load fails through OnAdFailedToLoad.
using System;
using UnityEngine;

#pragma warning disable CS0067 // OnAdLeavingApplication is never raised: the shown ad is never left for another app.

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        private bool _loaded;

        // A loaded ad is showable only while the network still has ads (the setting is cleared between tests).
        public bool IsLoaded()
        {
            return _loaded && Player.AdsAvailable;
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            NextFrame.Post(() =>
            {
                _loaded = Player.AdsAvailable;
                if (_loaded)
                    OnAdLoaded?.Invoke(this, EventArgs.Empty);
                else
                    OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No ad available" });
            });
        }

        // Plays the loaded ad to its end: the user watches it, is rewarded and closes it.
        public void Show()
        {
            if (!IsLoaded())
                return;
            _loaded = false;
            NextFrame.Post(() =>
            {
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                OnAdStarted?.Invoke(this, EventArgs.Empty);
                OnAdRewarded?.Invoke(this, new Reward());
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
