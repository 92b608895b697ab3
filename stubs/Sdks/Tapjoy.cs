// Stand-in for the Tapjoy SDK (TapjoyUnity): Connect succeeds; while UnityEngine.Player.AdsAvailable says the network has content (off by default), a placement's content request succeeds with content ready and ShowContent shows it and then dismisses it; otherwise a content request fails through its event.
using System;
using UnityEngine;

#pragma warning disable CS0067 // The connect-failure, user-id and video events are never raised: connecting succeeds, the user id goes nowhere and the content has no video.

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static bool IsConnected { get; private set; }

        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
        public static event Action OnSetUserIDSuccess;
        public static event Action<string> OnSetUserIDFailure;
        public static event Action OnVideoStart;
        public static event Action OnVideoComplete;
        public static event Action<string> OnVideoError;

        public static void Connect(string sdkKey)
        {
            // The SDK key is ignored and success comes on the next frame, whereas Tapjoy itself
            // can fail to connect and answer through OnConnectFailure.
            NextFrame.Post(() =>
            {
                IsConnected = true;
                OnConnectSuccess?.Invoke();
            });
        }

        public static void SetDebugEnabled(bool enable)
        {
        }

        public static void SetGcmSender(string senderId)
        {
        }

        /// <summary>
        /// Tapjoy answers this through OnSetUserIDSuccess or OnSetUserIDFailure, but neither is
        /// raised here.
        /// </summary>
        public static void SetUserID(string userId)
        {
        }

        public static void SetUserLevel(int userLevel)
        {
        }

        public static void SetUserCohortVariable(int variableIndex, string value)
        {
        }

        public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId)
        {
        }

        public static void TrackEvent(string category, string name, long value)
        {
        }
    }

    public class TJPlacement
    {
        private readonly string _name;
        private bool _contentAvailable;

        public static event Action<TJPlacement> OnRequestSuccess;
        public static event Action<TJPlacement, string> OnRequestFailure;
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentShow;
        public static event Action<TJPlacement> OnContentDismiss;
        public static event Action<TJPlacement> OnVideoStart;
        public static event Action<TJPlacement> OnVideoComplete;
        public static event Action<TJPlacement, string> OnVideoError;

        private TJPlacement(string name)
        {
            _name = name;
        }

        public static TJPlacement CreatePlacement(string placementName)
        {
            return new TJPlacement(placementName);
        }

        public string GetName()
        {
            return _name;
        }

        public void RequestContent()
        {
            NextFrame.Post(() =>
            {
                _contentAvailable = Player.AdsAvailable;
                if (_contentAvailable)
                {
                    OnRequestSuccess?.Invoke(this);
                    OnContentReady?.Invoke(this);
                }
                else
                {
                    OnRequestFailure?.Invoke(this, "No content available");
                }
            });
        }

        // Content is available only while the network still has content (the setting is cleared between tests).
        public bool IsContentAvailable()
        {
            return _contentAvailable && Player.AdsAvailable;
        }

        // Shows the content and the user dismisses it.
        public void ShowContent()
        {
            if (!IsContentAvailable())
                return;
            _contentAvailable = false;
            // Show and dismiss run in the same frame, whereas Tapjoy's content stays up until the
            // user closes it.
            NextFrame.Post(() =>
            {
                OnContentShow?.Invoke(this);
                OnContentDismiss?.Invoke(this);
            });
        }
    }
}
