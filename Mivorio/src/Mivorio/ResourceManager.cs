using System;
using UnityEngine;

namespace Mivorio
{
	/// <summary>
	/// Loads assets by Resources path ("Prefab/Ui/...", "Sound/..."). A downloaded asset bundle
	/// holding the path wins; otherwise the asset comes from Resources. Backslashes in a path
	/// count as slashes.
	/// </summary>
	public class ResourceManager
	{
		public T Load<T>(string path) where T : UnityEngine.Object
		{
			return (T)Load(path, typeof(T));
		}

		/// <summary>
		/// Null when neither a bundle nor Resources has the asset.
		/// </summary>
		public UnityEngine.Object Load(string path, Type type)
		{
			path = path.Replace('\\', '/');
			UnityEngine.Object asset = null;
			if (G.AssetBundleLoader.IsLoaded)
			{
				asset = G.AssetBundleLoader.Load(path, type);
			}
			return asset != null ? asset : Resources.Load(path, type);
		}

		/// <summary>
		/// A given localPosition is set after parenting, in the parent's space.
		/// </summary>
		public GameObject Instantiate(string prefabPath, Transform parent, bool worldPositionStays = false, Vector3? localPosition = null)
		{
			var go = Instantiate(Load<GameObject>(prefabPath), parent, worldPositionStays);
			if (localPosition.HasValue)
			{
				go.transform.localPosition = localPosition.Value;
			}
			return go;
		}

		public GameObject Instantiate(GameObject prefab, Transform parent, bool worldPositionStays = false)
		{
			return UnityEngine.Object.Instantiate(prefab, parent, worldPositionStays);
		}
	}
}
