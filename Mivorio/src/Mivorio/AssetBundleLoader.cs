/*
 * Keeps the current platform's downloaded asset bundles in step with a server version and loads
 * assets from them by logical path. DownloadAssetBundles must finish first: it fetches the patch
 * list, downloads bundles that fail to load locally, deletes stale files, saves the version and
 * fills the bundle and asset-path tables. Until it sets IsLoaded, every Load method gets no bundle
 * and returns null or an empty array. A path such as ui/popup/button maps to a bundle name, that
 * bundle and its dependencies are opened with reference counting, and the asset name is looked up
 * in the path table.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Domain;

namespace Mivorio
{
	public class AssetBundleLoader : IAssetBundleLoader
	{
		public static readonly long KB = 1024;
		public static readonly long MB = 1024 * 1024;
		public static readonly string VERSION_FILE_NAME = "resourceVersion.json";
		public static readonly string PATCH_LIST_FILE_NAME = "patchList.json";
		public static readonly string ASSET_NAME_TABLE_FILE_NAME = "assetNameTable.json";

		/// <summary>
		/// Bundle metadata keyed by bundle name, filled from the latest patch list; its dependency
		/// arrays drive LoadAssetBundle.
		/// </summary>
		private Dictionary<string, AssetBundleEntity> _assetBundleEntityTable = new Dictionary<string, AssetBundleEntity>();
		/// <summary>
		/// Open bundles keyed by name; each handle's RefCount counts loads not yet matched by
		/// UnloadAssetBundleInternal.
		/// </summary>
		private Dictionary<string, AssetBundleHandle> _assetBundleHandleTable = new Dictionary<string, AssetBundleHandle>();
		/// <summary>
		/// Asset path entries grouped by bundle name, rebuilt from assetNameTable.json at the end
		/// of each successful download pass.
		/// </summary>
		private MultiValueDictionary<string, AssetPathEntity> _assetPathEntityTable = new MultiValueDictionary<string, AssetPathEntity>();
		/// <summary>
		/// Bytes still to download in the current pass; reset to 0 once every queued bundle has
		/// been fetched.
		/// </summary>
		private long _downloadSize;

		/// <summary>
		/// GetPlatformName returns null on platforms it does not list, and Path.Combine then
		/// throws, so these paths work only on the listed platforms.
		/// </summary>
		private static string PLATFROM_PATH { get { return Path.Combine(Application.persistentDataPath, AssetBundleUtility.GetPlatformName()); } }
		private static string ASSETBUNDLES_PATH { get { return Path.Combine(PLATFROM_PATH, "AssetBundles"); } }
		private static string LOCAL_VERSION_PATH { get { return Path.Combine(PLATFROM_PATH, VERSION_FILE_NAME); } }

		public bool IsLoaded { get; private set; }

		/// <summary>
		/// Reads the saved version from resourceVersion.json; returns 0 when the file is absent or
		/// deserializes to null, while a JSON parse exception propagates to the caller.
		/// </summary>
		public int GetClientVersion()
		{
			int version = 0;

			if (File.Exists(LOCAL_VERSION_PATH))
			{
				using (StreamReader reader = File.OpenText(LOCAL_VERSION_PATH))
				{
					if (reader != null)
					{
						AssetBundleVersion clientVersion = JsonConvert.DeserializeObject<AssetBundleVersion>(reader.ReadToEnd());

						if (clientVersion != null)
						{
							version = clientVersion.Version;
						}
					}

					reader.Close();
				}
			}

			return version;
		}

		/// <summary>
		/// Formats the pending size in MB with two decimals, for example 3,670,016 bytes gives
		/// "3.50 MB"; returns an empty string when nothing is pending.
		/// </summary>
		public string DownloadSizeToString()
		{
			return _downloadSize == 0 ? string.Empty : string.Format("{0:F2} MB", ((double)_downloadSize / MB));
		}

		/// <summary>
		/// Coroutine that brings local bundles to targetVersion; each failure is reported through
		/// onError, directly or through a request's OnError, and ends the coroutine with IsLoaded
		/// still false.
		/// </summary>
		public IEnumerator DownloadAssetBundles(int targetVersion, Action<string, float> onProgress, Action<string> onError)
		{
			IsLoaded = false;

			try
			{
				if (!Directory.Exists(PLATFROM_PATH))
				{
					Directory.CreateDirectory(PLATFROM_PATH);
				}

				if (!Directory.Exists(ASSETBUNDLES_PATH))
				{
					Directory.CreateDirectory(ASSETBUNDLES_PATH);
				}
			}
			catch (Exception e)
			{
				onError(e.Message);
				yield break;
			}

			var baseUrl = LoginUrl.PlatformAssetBundlesUrl;
			// Every patch file for this version lives under baseUrl/targetVersion, for example
			// .../12/patchList.json.
			string PATCH_URL = CombineUrl(baseUrl, targetVersion.ToString());

			// 패치 리스트를 조회한다.
			JsonDownloadRequest<List<AssetBundleEntity>> patchListRequest =
				new JsonDownloadRequest<List<AssetBundleEntity>>(CombineUrl(PATCH_URL, PATCH_LIST_FILE_NAME), Path.Combine(ASSETBUNDLES_PATH, PATCH_LIST_FILE_NAME))
				{
					OnProgress = p => onProgress(StringBagHelper.Translate("DownloadPatchList"), 0),
					OnError = onError,
				};

			yield return patchListRequest;

			// A failed request has already reported through OnError, so only stopping is needed
			// here.
			if (patchListRequest.Data == null)
			{
				yield break;
			}

			List<AssetBundleEntity> patchEntityList = patchListRequest.Data;
			List<AssetBundleEntity> downloadEntityList = new List<AssetBundleEntity>();

			// 패치 리스트를 확인하고 다운로드 리스트를 만든다.
			try
			{
				for (int i = 0; i < patchEntityList.Count; i++)
				{
					AssetBundleEntity entity = patchEntityList[i];

					// A local file that opens with the expected CRC counts as current; a missing,
					// corrupt or outdated file yields null and is queued for download.
					AssetBundle assetBundle = AssetBundleUtility.LoadFromFile(Path.Combine(ASSETBUNDLES_PATH, entity.BundleName), entity.IsEncrypt, entity.CRC);

					if (assetBundle != null)
					{
						// 다운로드 없이 이미 있는 에셋번들을 언로드
						assetBundle.Unload(true);
					}
					else
					{
						downloadEntityList.Add(entity);
					}

					onProgress(string.Format("{0} {1}/{2}", StringBagHelper.Translate("DownloadPatchReady"), i + 1, patchEntityList.Count), 0);
				}
			}
			catch (Exception e)
			{
				onError(e.Message);
				yield break;
			}

			// 총 데이터 계산
			_downloadSize = downloadEntityList.Count == 0 ? 0 : downloadEntityList.Select(e => e.DownloadSize).Sum();
			// The confirmation appears only for more than 1 MB when the device is not on a local
			// area network, such as on mobile data; answering No quits the application.
			if (_downloadSize > MB && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
			{
				var msgBox = IfMsgBox.ShowQuestionBox(StringBagHelper.Translate("#sb(PatchMsg)", DownloadSizeToString()), "#sb(Alert)", null, UiManager.ModalOption.None);
				yield return msgBox.WaitForHide();

				if ((IfMsgBox.QuestionResult)msgBox.ReturnValue == IfMsgBox.QuestionResult.No) Application.Quit();
			}

			// 패치 리스트를 확인하고 각 패치 파일들을 다운로드
			for (int i = 0; i < downloadEntityList.Count; i++)
			{
				AssetBundleEntity entity = downloadEntityList[i];
				// Progress climbs to 0.98 after the last bundle; with four bundles it goes 0.245,
				// 0.49, 0.735, 0.98.
				float progressValue = (float)(i + 1) / downloadEntityList.Count * 0.98f;
				AssetBundleDownloadRequest downloadRequest =
					new AssetBundleDownloadRequest(PATCH_URL, ASSETBUNDLES_PATH, entity.BundleName, entity.IsEncrypt, entity.CRC)
					{
						OnProgress = p => onProgress(string.Format("{0} {1}/{2}", StringBagHelper.Translate("DownloadPatch"), i + 1, downloadEntityList.Count), progressValue),
						OnError = onError,
					};

				yield return downloadRequest;

				// Stops on the first failed bundle; files already fetched stay on disk and are
				// skipped on the next run if they load.
				if (downloadRequest.Error != null)
				{
					yield break;
				}

				// The bundle was opened here only to validate it; Unload(true) releases it so
				// later loads go through the handle table.
				downloadRequest.AssetBundle.Unload(true);
			}

			_downloadSize = 0;

			// true : 삭제
			try
			{
				// The asset name table file is not excluded, so it is deleted here too and written
				// again by the request below when that request succeeds.
				Directory.GetFiles(ASSETBUNDLES_PATH)
					.Where(p => !patchEntityList.Exists(e => e.BundleName == Path.GetFileName(p)) && PATCH_LIST_FILE_NAME != Path.GetFileName(p)) // 목록에 없을 시 true 을 반환하여 삭제 시킴
					.ToList()
					.ForEach(p => File.Delete(p));

				// 모든 패치파일이 준비가 되었으므로 다음 번들의 버전을 저장한다.
				AssetBundleVersion newClientVersion = new AssetBundleVersion { Version = targetVersion };
				// The version is written only after every download succeeded and stale files were
				// removed.
				File.WriteAllText(LOCAL_VERSION_PATH, JsonConvert.SerializeObject(newClientVersion));
			}
			catch (Exception e)
			{
				onError(e.Message);
				yield break;
			}

			// Existing entries are replaced so the table reflects this patch list; entries for
			// bundles no longer listed remain.
			foreach (AssetBundleEntity entity in patchEntityList)
			{
				if (_assetBundleEntityTable.ContainsKey(entity.BundleName))
				{
					_assetBundleEntityTable.Remove(entity.BundleName);
				}

				_assetBundleEntityTable.Add(entity.BundleName, entity);
			}

			// 에셋 경로 리스트를 조회한다.
			var pathListRequest = new JsonDownloadRequest<List<AssetPathEntity>>(CombineUrl(PATCH_URL, ASSET_NAME_TABLE_FILE_NAME), Path.Combine(ASSETBUNDLES_PATH, ASSET_NAME_TABLE_FILE_NAME))
			{
				OnError = onError,
			};

			yield return pathListRequest;

			if (pathListRequest.Data == null)
			{
				yield break;
			}

			// Cleared only after a successful fetch, so a failed request leaves the previous table
			// in place.
			_assetPathEntityTable.Clear();
			pathListRequest.Data.ForEach(e => _assetPathEntityTable.AddValue(e.BundleName, e));

			// Set last, so Load calls find a bundle only when both tables are populated.
			IsLoaded = true;
		}

		/// <summary>
		/// Opens the bundle and its dependencies, then loads the one asset whose table path equals
		/// path; returns null for an unknown bundle or path. Each call adds a reference to the
		/// bundle.
		/// </summary>
		public UnityEngine.Object Load(string path)
		{
			string bundleName = GetAssetBundleName(path);
			AssetBundle assetBundle = LoadAssetBundle(bundleName);
			if (assetBundle == null)
			{
				return null;
			}

			string assetName = GetAssetName(bundleName, path);

			return string.IsNullOrEmpty(assetName) ? null : assetBundle.LoadAsset(assetName);
		}

		public UnityEngine.Object Load(string path, Type type)
		{
			string bundleName = GetAssetBundleName(path);
			AssetBundle assetBundle = LoadAssetBundle(bundleName);
			if (assetBundle == null)
			{
				return null;
			}

			string assetName = GetAssetName(bundleName, path);

			return string.IsNullOrEmpty(assetName) ? null : assetBundle.LoadAsset(assetName, type);
		}

		public T Load<T>(string path) where T : UnityEngine.Object
		{
			string bundleName = GetAssetBundleName(path);
			AssetBundle assetBundle = LoadAssetBundle(bundleName);
			if (assetBundle == null)
			{
				return null;
			}

			string assetName = GetAssetName(bundleName, path);

			return string.IsNullOrEmpty(assetName) ? null : assetBundle.LoadAsset<T>(assetName);
		}

		/// <summary>
		/// Loads every asset whose table path starts with path followed by '.' or '/', dropping
		/// null results; a bundle that can't be opened gives an empty array.
		/// </summary>
		public UnityEngine.Object[] LoadAll(string path)
		{
			string bundleName = GetAssetBundleName(path);
			AssetBundle assetBundle = LoadAssetBundle(bundleName);
			if (assetBundle == null)
			{
				return new UnityEngine.Object[0];
			}

			UnityEngine.Object[] assets = GetAssetNames(bundleName, path)
				.Select(n => assetBundle.LoadAsset(n))
				.Where(o => o != null)
				.ToArray();

			return assets;
		}

		public UnityEngine.Object[] LoadAll(string path, Type type)
		{
			string bundleName = GetAssetBundleName(path);
			AssetBundle assetBundle = LoadAssetBundle(bundleName);
			if (assetBundle == null)
			{
				return new UnityEngine.Object[0];
			}

			UnityEngine.Object[] assets = GetAssetNames(bundleName, path)
				.Select(n => assetBundle.LoadAsset(n, type))
				.Where(o => o != null)
				.ToArray();

			return assets;
		}

		public T[] LoadAll<T>(string path) where T : UnityEngine.Object
		{
			string bundleName = GetAssetBundleName(path);
			AssetBundle assetBundle = LoadAssetBundle(bundleName);
			if (assetBundle == null)
			{
				return new T[0];
			}

			T[] assets = GetAssetNames(bundleName, path)
				.Select(n => assetBundle.LoadAsset<T>(n))
				.Where(o => o != null)
				.ToArray();

			return assets;
		}

		/// <summary>
		/// Returns null when the bundle can't be opened, but returns a request wrapping null when
		/// the asset name is unknown, which completes at once with a null Asset.
		/// </summary>
		public AssetLoadRequest LoadAsync(string path)
		{
			string bundleName = GetAssetBundleName(path);
			AssetBundle assetBundle = LoadAssetBundle(bundleName);
			if (assetBundle == null)
			{
				return null;
			}

			string assetName = GetAssetName(bundleName, path);

			return new AssetLoadRequest(string.IsNullOrEmpty(assetName) ? null : assetBundle.LoadAssetAsync(assetName));
		}

		public AssetLoadRequest LoadAsync(string path, Type type)
		{
			string bundleName = GetAssetBundleName(path);
			AssetBundle assetBundle = LoadAssetBundle(bundleName);
			if (assetBundle == null)
			{
				return null;
			}

			string assetName = GetAssetName(bundleName, path);

			return new AssetLoadRequest(string.IsNullOrEmpty(assetName) ? null : assetBundle.LoadAssetAsync(assetName, type));
		}

		public AssetLoadRequest LoadAsync<T>(string path) where T : UnityEngine.Object
		{
			string bundleName = GetAssetBundleName(path);
			AssetBundle assetBundle = LoadAssetBundle(bundleName);
			if (assetBundle == null)
			{
				return null;
			}

			string assetName = GetAssetName(bundleName, path);

			return new AssetLoadRequest(string.IsNullOrEmpty(assetName) ? null : assetBundle.LoadAssetAsync<T>(assetName));
		}

		private static string CombineUrl(string url0, string url1)
		{
			return string.Format("{0}/{1}", url0, url1);
		}

		/// <summary>
		/// Opens a bundle or adds a reference to it; returns null before DownloadAssetBundles has
		/// finished, for names not in the patch list, or when the file is missing. A new handle
		/// starts at RefCount 1, so only the first load opens the file and later loads just
		/// increment.
		/// </summary>
		private AssetBundleHandle LoadAssetBundleInternal(string bundleName)
		{
			if (!IsLoaded)
			{
				return null;
			}

			AssetBundleEntity assetBundleEntity = null;

			if (!_assetBundleEntityTable.TryGetValue(bundleName, out assetBundleEntity))
			{
				return null;
			}

			string localPath = Path.Combine(ASSETBUNDLES_PATH, bundleName);
			if (!File.Exists(localPath))
			{
				return null;
			}

			AssetBundleHandle assetBundleHandle = null;

			if (_assetBundleHandleTable.TryGetValue(bundleName, out assetBundleHandle))
			{
				assetBundleHandle.RefCount++;
			}
			else
			{
				assetBundleHandle = new AssetBundleHandle(AssetBundleUtility.LoadFromFile(Path.Combine(ASSETBUNDLES_PATH, bundleName), assetBundleEntity.IsEncrypt));
				_assetBundleHandleTable[bundleName] = assetBundleHandle;
			}

			return assetBundleHandle;
		}

		/// <summary>
		/// Each call references the bundle and each of its dependencies once; dependencies are
		/// opened only when the main bundle opened, and a dependency that can't be opened is
		/// ignored.
		/// </summary>
		public AssetBundle LoadAssetBundle(string bundleName)
		{
			AssetBundleHandle handle = LoadAssetBundleInternal(bundleName);
			if (handle != null)
			{
				string[] dependencies = GetAssetBundleAllDependencies(bundleName);

				for (int i = 0; i < dependencies.Length; i++)
				{
					LoadAssetBundleInternal(dependencies[i]);
				}

				return handle.AssetBundle;
			}

			return null;
		}

		/// <summary>
		/// Does the same synchronous loads as LoadAssetBundle but yields an extra frame after each
		/// bundle whose RefCount is 1, meaning one freshly opened, so file opens spread across
		/// frames.
		/// </summary>
		private IEnumerator LoadAssetBundleAsync(string bundleName)
		{
			yield return null;

			AssetBundleHandle handle = LoadAssetBundleInternal(bundleName);
			if (handle != null)
			{
				if (handle.RefCount == 1)
				{
					yield return null;
				}

				string[] dependencies = GetAssetBundleAllDependencies(bundleName);

				for (int i = 0; i < dependencies.Length; i++)
				{
					AssetBundleHandle depHandle = LoadAssetBundleInternal(dependencies[i]);
					if (depHandle != null && depHandle.RefCount == 1)
					{
						yield return null;
					}
				}
			}

			yield return null;
		}

		/// <summary>
		/// Drops one reference; at zero, Unload(false) closes the bundle while leaving assets
		/// already loaded from it alive, and the handle is removed. Returns false for a name with
		/// no handle.
		/// </summary>
		private bool UnloadAssetBundleInternal(string bundleName)
		{
			AssetBundleHandle handle;
			if (_assetBundleHandleTable.TryGetValue(bundleName, out handle))
			{
				handle.RefCount--;

				if (handle.RefCount == 0)
				{
					handle.AssetBundle.Unload(false);
					_assetBundleHandleTable.Remove(bundleName);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Maps a logical path to a bundle name by its folders: ui/button gives ui and
		/// ui/popup/button gives ui_popup. Any other depth, or backslash separators, gives an empty
		/// string.
		/// </summary>
		private string GetAssetBundleName(string path)
		{
			string[] paths = path.ToLower().Split('/');

			if (paths.Length == 2)
			{
				return paths[0];
			}
			else if (paths.Length == 3)
			{
				return string.Format("{0}_{1}", paths[0], paths[1]);
			}

			return string.Empty;
		}

		/// <summary>
		/// Lower-cases path and turns backslashes into slashes before an exact match against table
		/// paths, returning the first matching entry's Name or an empty string.
		/// </summary>
		private string GetAssetName(string bundleName, string path)
		{
			if (_assetPathEntityTable.ContainsKey(bundleName))
			{
				string findPath = path.ToLower().Replace('\\', '/');
				var list = _assetPathEntityTable[bundleName];

				for (int i = 0; i < list.Count; i++)
				{
					AssetPathEntity entity = list[i];

					if (entity.Path == findPath)
					{
						return entity.Name;
					}
				}
			}

			return string.Empty;
		}

		private string[] GetAssetNames(string bundleName, string path)
		{
			List<string> results = new List<string>();

			if (_assetPathEntityTable.ContainsKey(bundleName))
			{
				string findPath = path.ToLower().Replace('\\', '/');
				// The '.' and '/' suffixes match path as a file with any extension or as a folder,
				// so ui/icon matches ui/icon.png and ui/icon/a.png but not ui/icons.png.
				string findPath1 = findPath + '.';
				string findPath2 = findPath + '/';
				var list = _assetPathEntityTable[bundleName];

				for (int i = 0; i < list.Count; i++)
				{
					AssetPathEntity entity = list[i];

					if (entity.Path.StartsWith(findPath1) || entity.Path.StartsWith(findPath2))
					{
						results.Add(entity.Name);
					}
				}
			}

			return results.ToArray();
		}

		/// <summary>
		/// Groups each path under the bundle name GetAssetBundleName gives it.
		/// </summary>
		private MultiValueDictionary<string, string> GetBundleNameToPaths(string[] paths)
		{
			MultiValueDictionary<string, string> bundleNameToPaths = new MultiValueDictionary<string, string>();

			Array.ForEach(paths, p =>
			{
				bundleNameToPaths.AddValue(GetAssetBundleName(p), p);
			});

			return bundleNameToPaths;
		}

		/// <summary>
		/// Returns the dependency array from the patch list entry, or an empty array for an unknown
		/// bundle.
		/// </summary>
		private string[] GetAssetBundleAllDependencies(string bundleName)
		{
			AssetBundleEntity entity;

			if (_assetBundleEntityTable.TryGetValue(bundleName, out entity))
			{
				return entity.Dependencies;
			}

			return new string[0];
		}

		/// <summary>
		/// Pairs an open bundle with its count of outstanding loads; it is created with RefCount 1
		/// for the load that opened it.
		/// </summary>
		public class AssetBundleHandle
		{
			public AssetBundleHandle(UnityEngine.AssetBundle assetBundle)
			{
				AssetBundle = assetBundle;
				RefCount = 1;
			}

			public UnityEngine.AssetBundle AssetBundle { get; set; }
			public int RefCount { get; set; }
		}
	}
}
