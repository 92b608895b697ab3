/*
 * Runs the first launch from LogoScene through to GameScene against this session's server. The
 * start's version, patch and server-list files are copied into a web folder under the persistent
 * data path, and the remote base URL is mapped onto that folder. A SceneLoading handler adds the
 * objects the terms and login-wait dialogs look up each time LogoScene is built. The test then
 * waits for the terms dialog, ticks agree-all, taps OK, and checks the stored terms version. Last,
 * it taps the login button and waits for GameScene to start.
 */
using System;
using System.IO;
using Domain;
using MivorioPlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Mivorio.Tests
{
    /// <summary>
    /// J1 (start, log in, enter the town) with J3 (agree to the terms) on its path: LogoScene as the
    /// player builds it runs the real start against this session's server. The terms and login-wait
    /// dialogs are LogoScene content (engine assets), so the test lays down the few children their
    /// code looks up, and taps them as a new user would.
    /// </summary>
    [Collection("Client")]
    public class StartJobTest
    {
        /// <summary>
        /// Walks the slash-separated path one name at a time, reusing an existing child or creating
        /// a RectTransform object under the current node. The components go only on the last node,
        /// and they are added on every call, even when that node already existed. For
        /// "Content/GameUseTerms/ViewButton", up to three levels are created and only ViewButton
        /// gets a Button.
        /// </summary>
        internal static GameObject Child(Transform parent, string path, params Type[] components)
        {
            foreach (var name in path.Split('/'))
            {
                var child = parent.Find(name);
                if (child == null)
                {
                    child = new GameObject(name, typeof(RectTransform)).transform;
                    child.SetParent(parent, false);
                }
                parent = child;
            }
            foreach (var component in components)
                parent.gameObject.AddComponent(component);
            return parent.gameObject;
        }

        /// <summary>
        /// Returns true only when the GUI root exists, the dialog is found under GUICanvas/Dialog,
        /// and the dialog's own active flag is set. activeSelf ignores whether its parents are
        /// active.
        /// </summary>
        private static bool IsShown(string dialog)
        {
            var gui = GameObject.Find("GUI");
            var found = gui != null ? gui.transform.Find("GUICanvas/Dialog/" + dialog) : null;
            return found != null && found.gameObject.activeSelf;
        }

        /// <summary>
        /// Builds the scene first, then adds the dialog children, for LogoScene only. Each dialog
        /// is deactivated before its component is added, so IsShown reports false until something
        /// activates it.
        /// </summary>
        private static void BuildLogoSceneDialogs(string scene)
        {
            Scenes.Build(scene);
            if (scene != "LogoScene")
                return;
            var dialogs = GameObject.Find("GUI").transform.Find("GUICanvas/Dialog");
            var terms = Child(dialogs, "TermsDialog");
            terms.SetActive(false);
            foreach (var part in new[] { "Content/GameUseTerms", "Content/PrivatePolicy" })
            {
                Child(terms.transform, part + "/ViewButton", typeof(Button));
                Child(terms.transform, part + "/CheckToggle", typeof(Toggle));
            }
            Child(terms.transform, "AgreeAll/CheckToggle", typeof(Toggle));
            Child(terms.transform, "OkButton", typeof(Button), typeof(Image));
            terms.AddComponent<IfTermsDialog>();

            var wait = Child(dialogs, "LoginWaitDialog");
            wait.SetActive(false);
            Child(wait.transform, "LoginButton", typeof(Button));
            Child(wait.transform, "SocialBindingButton", typeof(Button));
            Child(wait.transform, "TouchToStartText", typeof(Text));
            wait.AddComponent<IfLoginWaitDialog>();
        }

        [Fact]
        public void NewUserStartsLogsInAgreesToTheTermsAndReachesGameScene()
        {
            // With login: false, logging in is left to LogoScene's start, and the uid assert after
            // the terms dialog appears checks that it happened.
            using (var session = new ClientSession(login: false))
            {
                // The start's version and server-list files, with the server list naming this
                // session's server.
                var web = Path.Combine(Player.PersistentDataPath, "web");
                var live = Path.Combine(web, "3", "Version", "live");
                var shipped = Path.Combine(Path.GetDirectoryName(Player.ResourcesPath), "StreamingAssets", "mivorio.example", "3");
                Directory.CreateDirectory(live);
                Directory.CreateDirectory(Path.Combine(web, "3", "AssetBundles", "1"));
                foreach (var file in new[] { "Version/live/version.json", "AssetBundles/1/patchList.json", "AssetBundles/1/assetNameTable.json" })
                    File.Copy(Path.Combine(shipped, file), Path.Combine(web, "3", file));
                // The shipped server list is copied with every "7200" replaced by the session
                // server's port.
                File.WriteAllText(Path.Combine(live, "serverList.json"),
                    File.ReadAllText(Path.Combine(shipped, "Version/live/serverList.json")).Replace("7200", session.Server.Port.ToString()));
                // Requests for the remote base URL resolve to the local web folder as a file URI.
                Player.UrlMap[Program.RemoteBaseUrl] = new Uri(web).AbsoluteUri;
                Player.Version = "3.1.0";
                G.InitCurrentVersion();
                // Registered before LoadScene so the first build of LogoScene gets its dialogs.
                // The finally block unhooks it and clears the URL map, so later tests in the
                // collection inherit neither.
                Player.SceneLoading += BuildLogoSceneDialogs;
                try
                {
                    // The recorder starts before the scene loads, so the change made by the OK tap
                    // is captured.
                    var userValueChanges = session.Record<GeUserValueChanged>();
                    SceneManager.LoadScene("LogoScene");
                    Assert.True(Player.RunUntil(() => IsShown("TermsDialog"), 3000, 0.01f));

                    Assert.True(G.MainContext.Uid > 0);
                    Assert.NotNull(TownData.Table);
                    // User value -1 must still be unset here; the OK tap is what stores the terms
                    // version in it.
                    Assert.Null(G.UserContext.GetUserValue(-1));
                    var terms = GameObject.Find("GUI").transform.Find("GUICanvas/Dialog/TermsDialog");
                    // Only agree-all is ticked, and the OK click is invoked directly on the
                    // button's event.
                    terms.Find("AgreeAll/CheckToggle").GetComponent<Toggle>().isOn = true;
                    terms.Find("OkButton").GetComponent<Button>().onClick.Invoke();
                    Assert.True(Player.RunUntil(() => IsShown("LoginWaitDialog"), 3000, 0.01f));
                    Assert.Equal(GameConst.Data.TermsVersion, G.UserContext.GetUserValue(-1).Value);
                    Assert.NotEmpty(userValueChanges);

                    // GameScene raises GeGameSceneStart, on which TownManager builds the town from
                    // the user context (its prefabs are engine assets; the README says how far).
                    var sceneStarts = session.Record<GeGameSceneStart>();
                    GameObject.Find("GUI").transform.Find("GUICanvas/Dialog/LoginWaitDialog/LoginButton").GetComponent<Button>().onClick.Invoke();
                    Assert.True(Player.RunUntil(() => sceneStarts.Count > 0, 3000, 0.01f));
                    Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
                    Assert.IsType<GameSceneObject>(G.ActiveSceneObject);
                }
                finally
                {
                    Player.SceneLoading -= BuildLogoSceneDialogs;
                    Player.UrlMap.Clear();
                }
            }
        }
    }
}
