using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using ICSharpCode.SharpZipLib.Zip;
#if UNITY_ANDROID || UNITY_IOS
using BestHTTP.Extensions;
#endif

namespace Mivorio
{
	public interface IAssetBundleLoader {
		bool IsLoaded { get; }
		int GetClientVersion();
		string DownloadSizeToString();
		IEnumerator DownloadAssetBundles(int targetVersion, Action<string, float> onProgress = null, Action<string> onError = null);
		UnityEngine.Object Load(string path);
		UnityEngine.Object Load(string path, Type type);
		T Load<T>(string path) where T : UnityEngine.Object;
		UnityEngine.Object[] LoadAll(string path);
		UnityEngine.Object[] LoadAll(string path, Type type);
		T[] LoadAll<T>(string path) where T : UnityEngine.Object;
		AssetLoadRequest LoadAsync(string path);
		AssetLoadRequest LoadAsync(string path, Type type);
		AssetLoadRequest LoadAsync<T>(string path) where T : UnityEngine.Object;
	}
}
