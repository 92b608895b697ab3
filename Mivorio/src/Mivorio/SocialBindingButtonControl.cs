using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// The social account buttons under a root, a connected and a not-connected one per service:
    /// Google Play Games (Android), Game Center (iOS) and Facebook. RefreshButtons shows for each
    /// service the one that matches whether the signed-in account is the one bound to the user.
    /// </summary>
    public class SocialBindingButtonControl
    {
        public Button SocialGgConnectedButton { get; private set; }
        public Button SocialGgNotConnectedButton { get; private set; }
        public Button SocialGcConnectedButton { get; private set; }
        public Button SocialGcNotConnectedButton { get; private set; }
        public Button SocialFbConnectedButton { get; private set; }
        public Button SocialFbNotConnectedButton { get; private set; }

        public void Initialize(Transform root)
        {
            SocialGgConnectedButton = TransformExt.FindChildDeep(root, "SocialGgConnectedButton").GetComponent<Button>();
            SocialGgNotConnectedButton = TransformExt.FindChildDeep(root, "SocialGgNotConnectedButton").GetComponent<Button>();
            SocialGcConnectedButton = TransformExt.FindChildDeep(root, "SocialGcConnectedButton").GetComponent<Button>();
            SocialGcNotConnectedButton = TransformExt.FindChildDeep(root, "SocialGcNotConnectedButton").GetComponent<Button>();
            SocialFbConnectedButton = TransformExt.FindChildDeep(root, "SocialFbConnectedButton").GetComponent<Button>();
            SocialFbNotConnectedButton = TransformExt.FindChildDeep(root, "SocialFbNotConnectedButton").GetComponent<Button>();
        }

        /// <summary>
        /// Each platform offers only its own service beside Facebook.
        /// </summary>
        public void RefreshButtons()
        {
            var isPlatformConnected = G.MainContext.IsLoggedInAndMatchWithUserSocial;
            SocialGgConnectedButton.gameObject.SetActive(G.IsAndroid && isPlatformConnected);
            SocialGgNotConnectedButton.gameObject.SetActive(G.IsAndroid && !isPlatformConnected);
            SocialGcConnectedButton.gameObject.SetActive(G.IsIOS && isPlatformConnected);
            SocialGcNotConnectedButton.gameObject.SetActive(G.IsIOS && !isPlatformConnected);

            var isFacebookConnected = G.MainContext.IsFacebookLoggedInAndMatchWithUserSocial;
            SocialFbConnectedButton.gameObject.SetActive(isFacebookConnected);
            SocialFbNotConnectedButton.gameObject.SetActive(!isFacebookConnected);
        }
    }
}
