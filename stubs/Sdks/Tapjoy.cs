// Stand-in for the Tapjoy SDK (TapjoyUnity): it never connects and has no content; a connect or content request fails through its event.
using System;

#pragma warning disable CS0067 // The events of a connection or of shown content are never raised.

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static bool IsConnected { get; }

        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
        public static event Action OnSetUserIDSuccess;
        public static event Action<string> OnSetUserIDFailure;
        public static event Action OnVideoStart;
        public static event Action OnVideoComplete;
        public static event Action<string> OnVideoError;

        public static void Connect(string sdkKey)
        {
            NextFrame.Post(() => OnConnectFailure?.Invoke());
        }

        public static void SetDebugEnabled(bool enable)
        {
        }

        public static void SetGcmSender(string senderId)
        {
        }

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
            NextFrame.Post(() => OnRequestFailure?.Invoke(this, "No content available"));
        }

        public bool IsContentAvailable()
        {
            return false;
        }

        public void ShowContent()
        {
        }
    }
}
