/*
 * Static registry for the client's shared services and settings. Its static constructor runs on
 * first access. It hooks unhandled exceptions, starts DOTween, loads or creates the persisted
 * install id, builds the core services, loads client game data and records the app version. In
 * play mode it finds or creates a persistent BaseSystem object and adds one child GameObject per
 * component service (ApplicationComponent, sound, social, ES, IAP). It then sets a default
 * language before LoadConfig applies saved settings. Properties that read from the session return
 * empty, zero or null while MainContext is null. Settings are kept in PlayerPrefs.
 */
using System;
using Pelvarel;
using Domain;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using System.Collections;
using Akka.Interfaced.SlimSocket.Client;

namespace Mivorio
{
	public static class G
	{
		/// <summary>
		/// Member names double as PlayerPrefs keys via ToString, so renaming a member orphans its
		/// saved value.
		/// </summary>
		public enum ConfigType
		{
			Language,
			BgmSoundDisabled,
			SfxSoundDisabled,
			ShowInformation,
		}
 
		private static bool isFpsShow = false;

		/// <summary>
		/// Replaceable through the MainContext setter; ApplicationComponent swaps in a new instance
		/// after a kick.
		/// </summary>
		private static MainContext _mainContext;
		private static readonly LocalStorage _localStorage;
		private static readonly IAssetBundleLoader _assetBundleLoader;
		private static readonly ResourceManager _resourceManager;
		private static readonly GameEventSystem _gameEventSystem;
		private static readonly LocalNotificationManager _localNotificationManager;

		private static SoundManager _soundManager;
		private static PelvarelSocial _pelvarelSocial;
		private static PelvarelEsManager _pelvarelEsManager;
		private static IapManager _iapManager;

		static G()
		{
			AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionEventHandler;

			DOTween.Init(true);

			// The id is logged before and after LoadIid, so the log shows whether one was just
			// created.
			Debug.LogFormat("Iid0. iid={0}", PlayerPrefs.GetString(iidKey));
			LoadIid();
			Debug.LogFormat("Iid1. iid={0}", PlayerPrefs.GetString(iidKey));

			_mainContext = new MainContext();
			_localStorage = new LocalStorage();
			_resourceManager = new ResourceManager();
			_gameEventSystem = new GameEventSystem();
			_localNotificationManager = new LocalNotificationManager();

			// AssetBundle, Resource Manager 
			_assetBundleLoader = new AssetBundleLoader();
			_resourceManager = new ResourceManager();

			// Game Data 로딩
			var gameDataLoader = new GameDataLoader();
			gameDataLoader.LoadClientData();

			// 문자 데이터 백업
			NameChars.Instance.Initialize();

			// 현재 앱 버전
			InitCurrentVersion();

			// Outside play mode, no GameObjects are created, so SoundManager, PelvarelSocial,
			// PelvarelEsManager, IapManager and ApplicationComponent stay null.
			if (Application.isPlaying)
			{
				// An existing BaseSystem is reused as is; only a newly created one is marked
				// DontDestroyOnLoad here, which keeps it across scene loads.
				var baseSystem = GameObject.Find("BaseSystem");
				if (baseSystem == null)
				{
					baseSystem = new GameObject("BaseSystem");
					UnityEngine.Object.DontDestroyOnLoad(baseSystem);
				}

				ApplicationComponent = AddBaseSystem<ApplicationComponent>("ApplicationComponent", baseSystem);
				_soundManager = AddBaseSystem<SoundManager>("SoundManager", baseSystem);

				_pelvarelSocial = AddBaseSystem<PelvarelSocial>("PelvarelSocial", baseSystem);
				Debug.LogFormat("pelvarelSocial initialize (android={0} ios={1} release={2})", IsAndroid, IsIOS, IsRelease);
				_pelvarelSocial.Initialize(IsAndroid, IsIOS, true, IsRelease);

				_pelvarelEsManager = AddBaseSystem<PelvarelEsManager>("PelvarelEsManager", baseSystem);
				Debug.LogFormat("pelvarelEsManager initialize (release={0})", IsRelease);
				_pelvarelEsManager.Initialize(IsRelease);

				_iapManager = AddBaseSystem<IapManager>("IapManager", baseSystem);

				// Order matters: on first run this writes the locale-based language into
				// PlayerPrefs, and LoadConfig then reads it back and applies it.
				TrySetDefaultLanguage();
				LoadConfig();
			}
		}

		public static SceneObject ActiveSceneObject { get; set; }
		/// <summary>
		/// Throws a NullReferenceException while ActiveSceneObject is unset; IsFpsShow's setter
		/// depends on this too.
		/// </summary>
		public static UiManager UiManager { get { return ActiveSceneObject.UiManager; } }

		public static bool IsFpsShow { 
			get{ return isFpsShow; }
			set{ isFpsShow = value; UiManager.ShowFps(isFpsShow); }
		}


		public static MainContext MainContext {
			get { return _mainContext; }
			set { _mainContext = value; }
		}

		public static LocalStorage		LocalStorage { get { return _localStorage; } }
		public static IAssetBundleLoader AssetBundleLoader { get { return _assetBundleLoader; } }
		public static ResourceManager	ResourceManager { get { return _resourceManager; } }
		public static GameEventSystem   GameEventSystem { get { return _gameEventSystem; } }
		public static LocalNotificationManager LocalNotificationManager { get { return _localNotificationManager; } }

		public static SoundManager		SoundManager { get { return _soundManager; } }
		public static PelvarelSocial      PelvarelSocial { get { return _pelvarelSocial; } }
		public static PelvarelEsManager   PelvarelEsManager { get { return _pelvarelEsManager; } }
		public static IapManager		IapManager { get { return _iapManager; } }
		public static ApplicationComponent ApplicationComponent { get; set; }

		/// <summary>
		/// These session shortcuts fall back to an empty string, 0 or null when there is no
		/// MainContext.
		/// </summary>
		public static string SocialGg { get { return MainContext != null ? MainContext.SocialGg : string.Empty; } }
		public static string SocialGc { get { return MainContext != null ? MainContext.SocialGc : string.Empty; } }
		public static string SocialFb { get { return MainContext != null ? MainContext.SocialFb : string.Empty; } }
		public static int Uid { get { return MainContext != null ? MainContext.Uid : 0; } }

		public static TrackableUserContext UserContext { get { return MainContext != null ? MainContext.UserContext : null; } }
		public static UserRef User { get { return MainContext != null ? MainContext.User : null; } }

		[Obsolete]
		public static GmUserRef GmUser { get { return MainContext != null ? MainContext.GmUser : null; } }

		private static Communicator communicator;
		public static Communicator Communicator { get { return communicator; } set { communicator = value; } }

		private static string iidKey = "69472B1AE727";
		/// <summary>
		/// A non-empty DevIid overrides the persisted RealIid without changing what is stored.
		/// </summary>
		public static string Iid { get { return string.IsNullOrEmpty(DevIid) ? RealIid : DevIid; } }
		public static string RealIid { get; private set; }
		public static string DevIid { get; set; }

		public static bool IsStage { get; set; }
		public static bool IsLive { get; set; }

		public static Language Language { get { return LanguageConfig.Current; } set { LanguageConfig.Current = value; } }

		public static bool IsShowInformation { get; set; }

		/// <summary>
		/// Setting any non-empty message marks a forced quit; clearing it to null or empty undoes
		/// that.
		/// </summary>
		public static bool IsForcedQuit { get { return !string.IsNullOrEmpty(ForcedQuitMessage); } }
		public static string ForcedQuitMessage { get; set; }

		public static bool IsAndroid { get { return BuildConfig.IsAndroid; } }
		public static bool IsIOS { get { return BuildConfig.IsIOS; } }
		public static bool IsWindows { get { return BuildConfig.IsWindows; } }
		public static bool IsEditor { get { return BuildConfig.IsEditor; } }
		public static bool IsLocal { get { return BuildConfig.IsLocal; } }
		public static bool IsRelease { get { return BuildConfig.IsRelease; } }
		public static bool IsDebug { get { return BuildConfig.IsDebug; } }
		public static bool IsXignCode { get { return BuildConfig.IsXignCode; } }

		/// <summary>
		/// Each call makes a new child GameObject under parent and returns the added component.
		/// </summary>
		private static T AddBaseSystem<T>(string name, GameObject parent) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform);
			return go.AddComponent<T>();
		}

		public static string DataPath { get { return Application.persistentDataPath; } }

		/// <summary>
		/// Only keys already present override the current values. A stored integer of 0 means false
		/// and any other value true. Enum.Parse throws if the stored language string is not a
		/// Language member. SoundManager must exist, so this only works after play-mode setup.
		/// </summary>
		public static void LoadConfig()
		{
			if (PlayerPrefs.HasKey(ConfigType.Language.ToString()))
			{
				var lang = PlayerPrefs.GetString(ConfigType.Language.ToString());
				Language = (Language)Enum.Parse(typeof(Language), lang);
			}
				
			if (PlayerPrefs.HasKey(ConfigType.BgmSoundDisabled.ToString()))
				SoundManager.IsBgmSoundDisabled = PlayerPrefs.GetInt(ConfigType.BgmSoundDisabled.ToString()) == 0 ? false : true;

			if (PlayerPrefs.HasKey(ConfigType.SfxSoundDisabled.ToString()))
				SoundManager.IsSfxSoundDisabled = PlayerPrefs.GetInt(ConfigType.SfxSoundDisabled.ToString()) == 0 ? false : true;

			if (PlayerPrefs.HasKey(ConfigType.ShowInformation.ToString()))
				IsShowInformation = PlayerPrefs.GetInt(ConfigType.ShowInformation.ToString()) == 0 ? false : true;
		}

		/// <summary>
		/// Writes all four settings at once and flushes them to disk with PlayerPrefs.Save.
		/// </summary>
		public static void SaveConfig()
		{
			PlayerPrefs.SetString(ConfigType.Language.ToString(), Language.ToString());
			PlayerPrefs.SetInt(ConfigType.BgmSoundDisabled.ToString(), SoundManager.IsBgmSoundDisabled ? 1 : 0);
			PlayerPrefs.SetInt(ConfigType.SfxSoundDisabled.ToString(), SoundManager.IsSfxSoundDisabled ? 1 : 0);
			PlayerPrefs.SetInt(ConfigType.ShowInformation.ToString(), IsShowInformation ? 1 : 0);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// A missing key returns 0, so callers cannot tell a missing key from a saved 0.
		/// </summary>
		public static int LoadCustomConfig(string key)
		{
			if (PlayerPrefs.HasKey(key))
				return PlayerPrefs.GetInt(key);
			return 0;
		}

		public static void SaveCustomConfig(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
			PlayerPrefs.Save();
		}
	
		/// <summary>
		/// Writes the preference only and leaves Language unchanged; LoadConfig is what applies it.
		/// Once a language is stored, it is never overwritten here.
		/// </summary>
		public static void TrySetDefaultLanguage()
		{
			if (PlayerPrefs.HasKey(ConfigType.Language.ToString()))
			{
				Debug.LogFormat("Language already set. cc={0}", PlayerPrefs.GetString(ConfigType.Language.ToString()));
				return;
			}

			var localeCountryCode = UnityMobileNetworkInfo.GetLocaleCountryCode();
			var defaultLanguage = LanguageConfig.GetDefaultLanguage(localeCountryCode);

			Debug.LogFormat("cc={0} lang={1}", localeCountryCode, defaultLanguage);
			PlayerPrefs.SetString(ConfigType.Language.ToString(), defaultLanguage.ToString());
		}

		/// <summary>
		/// If Application.version does not parse, Version.Current keeps its existing package
		/// version.
		/// </summary>
		public static void InitCurrentVersion()
		{
			var packageVersion = PackageVersion.TryParse(Application.version);
			if (packageVersion != null)
				Version.Current.PackageVersion = packageVersion;
		}

		private static void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs args)
		{
		}

		/// <summary>
		/// A GUID is generated and saved only the first time; later launches reuse the stored
		/// value.
		/// </summary>
		private static void LoadIid()
		{
			if(PlayerPrefs.HasKey(iidKey) == false)
			{
				var iid = Domain.GuidUtility.GenerateGuidString();
				PlayerPrefs.SetString(iidKey, iid);
				PlayerPrefs.Save();

				RealIid = iid;
			}
			else
			{
				RealIid = PlayerPrefs.GetString(iidKey);
			}
		}

		/// <summary>
		/// Replaces the persisted id with a new GUID; Iid still returns DevIid while DevIid is set.
		/// </summary>
		public static void ResetIid()
		{
			var iid = Domain.GuidUtility.GenerateGuidString();
			PlayerPrefs.SetString(iidKey, iid);
			PlayerPrefs.Save();

			RealIid = iid;
		}

		/// <summary>
		/// A 버전은 유저 서버에 이름을 등록하지 않으므로, 
		/// 비어있는 경우 기본 이름을 사용하도록 한다. (원래는 Dummy로 사용됨)
		/// </summary>
		public static string GetDefaultUserNameIfEmpty(string userName)
		{
			if (string.IsNullOrEmpty(userName))
				return StringBagHelper.Translate("DefaultUserName");

			return userName;
		}

		/// <summary>
		/// Coroutine that yields one frame at a time until the user context's version reaches the
		/// target, so it never finishes if that version never arrives. It reads MainContext each
		/// frame, so a replaced context is the one checked.
		/// </summary>
		public static IEnumerator WaitForUserContextChanged(int version)
		{
			while (MainContext.UserContext.GetVersion() < version)
			{
				yield return null;
			}
		}
	}
}
