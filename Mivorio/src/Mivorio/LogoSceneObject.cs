using System.Collections;
using System.Net;
using Domain;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mivorio
{
	/// <summary>
	/// LogoScene's driver, the scene the game starts in. It prepares the login (version check,
	/// asset-bundle patch, game data, server list), logs in with the device iid, asks for the terms
	/// while the agreed version is older than the current one, waits for the touch to start and
	/// loads GameScene. The terms and login-wait dialogs are the scene's own dialogs.
	/// </summary>
	public class LogoSceneObject : SceneObject
	{
		private IEnumerator Start()
		{
			// On a failed step the prepare processor has told the player and reloads LogoScene.
			var prepareResult = new PrepareLoginResult();
			yield return LoginPrepareProcessor.Process(this, OnProgress, prepareResult);
			if (prepareResult.Result != PrepareLoginResultCode.Success)
				yield break;

			G.IapManager.Initialize();

			var server = prepareResult.ServerEndPointList[0];
			var endPoint = new IPEndPoint(Dns.GetHostAddresses(server.Host)[0], server.Port);
			var login = LoginProcessor.Login(this, endPoint, G.Iid, OnProgress);
			yield return login.WaitHandle;
			if (login.Exception != null)
			{
				Debug.LogErrorFormat("Login failed: {0}", login.Exception);
				yield return IfMsgBox.ShowMsgBox(login.Exception.Message, "#sb(Alert)").WaitForHide();
				SceneManager.LoadScene("LogoScene");
				yield break;
			}
			Debug.LogFormat("Logged in. uid={0} nickname={1}", G.MainContext.Uid, G.UserContext.User.UserName);

			G.PelvarelEsManager.PreLoadFirstAds();

			// AgreeTerms stores the agreed version as user value -1.
			var agreedTerms = G.UserContext.GetUserValue(-1);
			if (agreedTerms == null || agreedTerms.Value < GameConst.Data.TermsVersion)
			{
				yield return UiManager.ShowModalRoot<IfTermsDialog>(UiManager.ModalOption.BlackCurtain, GameConst.Data.TermsVersion).WaitForHide();
			}

			yield return UiManager.ShowModalRoot<IfLoginWaitDialog>().WaitForHide();

			SceneManager.LoadScene("GameScene");
		}

		private void OnProgress(string message)
		{
			Debug.Log(message);
		}
	}
}
