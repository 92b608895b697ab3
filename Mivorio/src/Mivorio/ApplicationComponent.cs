/*
 * Runs the app-wide per-frame work and handles session shutdown. Each frame it handles the Escape
 * key and advances every communicator channel by the wall-clock time since the last frame. It
 * sends or clears local notifications when the app pauses or resumes, and logs the user out on
 * quit. After a kick, SetKickReason stores the cause and the HandleChannelClose coroutine shows
 * it, tears down the scene, resets MainContext and reloads the logo scene. A social login event
 * starts a leaderboard update and a delayed achievement sync, which pushes local progress only
 * where it is ahead of the platform's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Akka.Interfaced.SlimSocket.Client;
using Common.Logging;

using Domain;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;

namespace Mivorio
{
	public class ApplicationComponent : MonoBehaviour
	{
		private ILog _logger;
		/// <summary>
		/// Start seeds this, so the first UpdateChannel delta covers the time since Start rather
		/// than since DateTime.MinValue.
		/// </summary>
		private DateTime _lastChannelUpdateTime;
		/// <summary>
		/// Left at the enum's default until SetKickReason is called; HandleChannelClose maps any
		/// value other than OtherSide or Admin to UseLimitation.
		/// </summary>
		private KickReason _kickReason;

		/// <summary>
		/// Registration here is paired with removal in OnDisable, so a disabled component stops
		/// receiving social-login events.
		/// </summary>
		protected void OnEnable()
		{
			_logger = LogManager.GetLogger("Application");
			G.GameEventSystem.RegisterHandler(typeof(GeSocialLoggedIn), OnGeSocialLoggedIn);
		}


		protected void OnDisable()
		{
			G.GameEventSystem.UnregisterHandler(typeof(GeSocialLoggedIn), OnGeSocialLoggedIn);
		}

		private void Start()
		{
			// FPS 30로 고정
			Application.targetFrameRate = 30;

			// 단말기의 idle 시간 동안 화면 꺼짐을 방지 (새로운 폰에 대한 처리)
			Screen.sleepTimeout = -1;

			_lastChannelUpdateTime = DateTime.UtcNow;
		}

		protected void Update()
		{
			// Input
			ProcessEscapeInput();

			// ChannelComm Update
			UpdateChannel();
		}

		/// <summary>
		/// On going to background, a notification is scheduled only from GameScene; other scenes do
		/// nothing. On resume, pending and shown notifications and the badge are always cleared.
		/// </summary>
		protected void OnApplicationPause(bool pauseStatus)
		{
			Debug.LogFormat("OnApplicationPause({0})", pauseStatus);

			if (pauseStatus)
			{
				if (SceneManager.GetActiveScene().name == "GameScene")
				{
					G.LocalNotificationManager.ClearBadgeCount();

					G.LocalNotificationManager.TrySendNotification();
				}
			}
			else
			{
				G.LocalNotificationManager.CancelAllNotification();
				G.LocalNotificationManager.ClearAllNotification();
				G.LocalNotificationManager.ClearBadgeCount();
			}
		}

		protected void OnApplicationQuit()
		{
			Debug.Log("OnApplicationQuit");

			if (G.User != null)
				G.User.WithNoReply().LogOut();
		}

		/// <summary>
		/// Elapsed time comes from DateTime.UtcNow, not Unity's Time.deltaTime, so it is real time
		/// between calls. For example, frames at 100 ms and 133 ms give a delta of 33 ms. Nothing
		/// runs while Communicator is null.
		/// </summary>
		private void UpdateChannel()
		{
			if (G.Communicator != null)
			{
				var now = DateTime.UtcNow;
				var deltaTime = now - _lastChannelUpdateTime;
				_lastChannelUpdateTime = now;

				// The snapshot list is taken from a pool and handed back after the loop, so no
				// list is allocated each frame.
				var channels = ListPool<IChannel>.Get();
				channels.AddRange(G.Communicator.Channels); // Update 도중에 Channel이 추가될 수 있으므로 스냅샷을 만들어서 순회
				foreach (var channel in channels)
				{
					channel.Update(deltaTime);
				}
				ListPool<IChannel>.Release(channels);
			}
		}

		/// <summary>
		/// Must be called before HandleChannelClose runs, because the coroutine reads the stored
		/// reason only once, at its start.
		/// </summary>
		public void SetKickReason(KickReason reason) {
			_kickReason = reason;
		}

		/// <summary>
		/// Coroutine, so the caller must start it. Example: KickReason.Admin shows
		/// ResultCode.UseAdmin, and an unset reason shows UseLimitation. Teardown waits until the
		/// message box is hidden. GameScene removes the town manager, touch controller, camera
		/// controller and GUI canvas; MiniGame scenes remove the MiniGame object. Other scenes skip
		/// teardown.
		/// </summary>
		public IEnumerator HandleChannelClose()
		{
			var reason = ResultCode.UseLimitation;
			if (_kickReason == KickReason.OtherSide)
				reason = ResultCode.UseOtherSide;
			else if (_kickReason == KickReason.Admin)
				reason = ResultCode.UseAdmin;

			yield return IfMsgBox.ShowMsgBox(reason, null, UiManager.ModalOption.AlwaysLastSibling).WaitForHide();

			var currentSceneName = SceneManager.GetActiveScene().name;
			if (currentSceneName == "GameScene")
			{
				var townManager = GameObject.Find("TownManager").GetComponent<TownManager>();
				townManager.StopAllCoroutines();
				Destroy(townManager.gameObject);
				Destroy(GameObject.Find("TouchController"));
				Destroy(Camera.main.GetComponent<CameraController>());
				Destroy(G.UiManager.GuiCanvas);
			}
			else if (currentSceneName.StartsWith("MiniGame"))
			{
				var miniGame = GameObject.Find("MiniGame").GetComponent<MonoBehaviour>();
				miniGame.StopAllCoroutines();
				Destroy(miniGame.gameObject);
			}

			G.SoundManager.StopAll();

			// Waits one frame so the deferred Destroy calls finish before the context is replaced
			// and the scene changes.
			yield return null;

			// A fresh context drops the session, so G.User and G.UserContext now come from the
			// new, empty MainContext.
			G.MainContext = new MainContext();

			SceneManager.LoadScene("LogoScene");
		}

		/// <summary>
		/// Does nothing on iOS. Otherwise it reacts to Escape key-up, which Unity also raises for
		/// the Android back button. The topmost modal dialog gets the key first. With no dialog in
		/// the game scene, an open inventory closes back to Default; otherwise a quit confirmation
		/// opens. Other scenes without a dialog ignore the key.
		/// </summary>
		public void ProcessEscapeInput()
		{
			if (G.IsIOS || Input.GetKeyUp(KeyCode.Escape) == false)
				return;

			var dialogHandle = G.UiManager.GetLastModalHandle();
			if (dialogHandle != null)
			{
				dialogHandle.Dialog.ProcessEscapeInput();
			}
			else
			{
				if (G.ActiveSceneObject is GameSceneObject)
				{
					if (G.MainContext.GameUIMode == GameUIMode.Inventory)
					{
						G.MainContext.GameUIMode = GameUIMode.Default;
					}
					else
					{
						IfMsgBox.ShowQuestionBox("#sb(QuitMsg)", "#sb(Alert)", r =>
						{
							if (r == IfMsgBox.QuestionResult.Yes)
								Application.Quit();
						}, UiManager.ModalOption.None);
					}
				}
			}
		}

		/// <summary>
		/// Syncs only when the logged-in account matches the user's social account; the leaderboard
		/// receives the current chapter.
		/// </summary>
		private void OnGeSocialLoggedIn(IGameEvent arg)
		{
			if (G.MainContext.IsLoggedInAndMatchWithUserSocial)
			{
				// update leaderboard
				G.PelvarelSocial.TryUpdateLeaderboard(LeaderBoardData.Table.GetSocialId(LeaderBoardType.Chapter), G.UserContext.User.Chapter);

				// load achievements
				StartCoroutine(StartTryLoadAchievements());
			}
		}

		/// <summary>
		/// Waits for GameScene plus 8 seconds, then checks the login match again, because the
		/// session may change during the wait.
		/// </summary>
		private IEnumerator StartTryLoadAchievements()
		{
			yield return new WaitUntil(() => SceneManager.GetActiveScene().name == "GameScene");
			yield return new WaitForSeconds(8f); // 지연을 주지 않으면, 초대가 전부 완료되지 않은 상태라서, 잘못 된 업적 데이터를 서버로 전송할 수 있다.

			if (G.MainContext.IsLoggedInAndMatchWithUserSocial)
			{
				G.PelvarelSocial.TryLoadAchievements(OnLoadAchievements);
			}
		}

		/// <summary>
		/// For game masters, every returned achievement is reported to the server. The logged
		/// "success" is values != null, not isSuccess. Ids must be unique, because Dictionary.Add
		/// throws on a repeated key.
		/// </summary>
		private void OnLoadAchievements(bool isSuccess, IAchievement[] values)
		{
			if (G.UserContext.User.GmLevel == GmLevel.GameMaster)
			{
				var sb = new StringBuilder();
				sb.AppendFormat("TryLoadAchievements count={0} success={1}", values != null ? values.Length : 0, values != null);
				sb.AppendLine();

				if (values != null)
				{
					foreach (var x in values)
					{
						sb.AppendFormat("[{0}] pc={1} c={2}", x.id, x.percentCompleted, x.completed);
						sb.AppendLine();
					}
				}

				G.User.WithNoReply().ReportClientLog(sb.ToString());
			}

			Debug.LogFormat("TryLoadAchievements count={0} success={1}", values != null ? values.Length : 0, values != null);

			if (!isSuccess)
			{
				return;
			}

			if (values == null)
				return;

			var achievements = new Dictionary<string, IAchievement>();
			for (var i = 0; i < values.Length; ++i)
				achievements.Add(values[i].id, values[i]);

			TryUpdateAchievement(achievements);
		}

		/// <summary>
		/// Each local achievement needs a table entry and a non-empty SocialId. An achievement the
		/// platform did not return counts as 0% and not completed. Progress is pushed only when it
		/// is higher and the achievement is not completed: social 40 with local 60 sends 60; 60
		/// with 60 is skipped; completed is always skipped.
		/// </summary>
		private void TryUpdateAchievement(Dictionary<string, IAchievement> achievements)
		{
			var mainContext = G.MainContext;
			if (mainContext == null)
				return;

			if (!G.MainContext.IsLoggedInAndMatchWithUserSocial)
				return;

			foreach (var kv in mainContext.UserContext.Achievements)
			{
				var achievementId = kv.Key;
				var achievement = AchievementData.Table.TryGet(achievementId);
				if (achievement == null)
					continue;

				if (string.IsNullOrEmpty(achievement.SocialId))
					continue;

				var socialId = achievement.SocialId;
				var progress = kv.Value.GetProgress(achievement);

				double spp = 0;
				bool sc = false;
				IAchievement x;
				if (achievements.TryGetValue(socialId, out x))
				{
					spp = x.percentCompleted;
					sc = x.completed;
				}

				if (spp >= progress || sc == true)
					continue;

				Debug.LogFormat("TryUpdateAchievement socialId={0} sp={1} p={2}", socialId, spp, progress);
				G.PelvarelSocial.TryUpdateAchievement(socialId, progress);
			}
		}


	}
}
