using System.Collections.Generic;
using UnityEngine;

namespace Mivorio
{
	/// <summary>
	/// Reuses spawned objects. Despawn parks an instance, inactive, under the hidden root of the
	/// pool it came from ("Fx", "Ui"), and the next Spawn of the same prefab takes it back.
	/// Fx and Ui prefabs are loaded from "Prefab/Fx/{name}" and "Prefab/Ui/{name}".
	/// </summary>
	public static class Pooled
	{
		private class Instance
		{
			public Transform Prefab;
			public Transform PoolRoot;
		}

		private static Dictionary<Transform, Instance> _spawned = new Dictionary<Transform, Instance>();
		private static Dictionary<Transform, Stack<Transform>> _despawned = new Dictionary<Transform, Stack<Transform>>();
		private static Dictionary<string, Transform> _poolRoots = new Dictionary<string, Transform>();

		/// <summary>
		/// The instance comes back active, under parent, with the prefab's local transform.
		/// </summary>
		public static Transform Spawn(string poolName, Transform prefab, Transform parent)
		{
			Transform instance = null;
			Stack<Transform> stack;
			if (_despawned.TryGetValue(prefab, out stack))
			{
				// Parked instances die with their scene, so dead ones are skipped.
				while (stack.Count > 0 && instance == null)
				{
					instance = stack.Pop();
				}
			}

			if (instance == null)
			{
				instance = G.ResourceManager.Instantiate(prefab.gameObject, parent, false).transform;
			}
			else
			{
				instance.SetParent(parent, false);
			}
			instance.localPosition = prefab.localPosition;
			instance.localRotation = prefab.localRotation;
			instance.localScale = prefab.localScale;
			instance.gameObject.SetActive(true);

			_spawned[instance] = new Instance { Prefab = prefab, PoolRoot = GetPoolRoot(poolName) };
			return instance;
		}

		/// <summary>
		/// A given localPosition, rotation or scale replaces the prefab's.
		/// </summary>
		public static Transform SpawnFx(string fxName, Transform parent, Vector3? localPosition = null, Quaternion? localRotation = null, Vector3? localScale = null)
		{
			var prefab = G.ResourceManager.Load<GameObject>("Prefab/Fx/" + fxName).transform;
			var instance = Spawn("Fx", prefab, parent);
			instance.localPosition = localPosition ?? instance.localPosition;
			instance.localRotation = localRotation ?? instance.localRotation;
			instance.localScale = localScale ?? instance.localScale;
			return instance;
		}

		public static Transform SpawnUi(string uiName, Transform parent)
		{
			var prefab = G.ResourceManager.Load<GameObject>("Prefab/Ui/" + uiName).transform;
			return Spawn("Ui", prefab, parent);
		}

		/// <summary>
		/// An object that was not spawned here is destroyed.
		/// </summary>
		public static void Despawn(Transform instance)
		{
			Despawn(instance.gameObject);
		}

		/// <summary>
		/// With isReused false the instance is destroyed instead of going back to its pool.
		/// </summary>
		public static void Despawn(GameObject instance, bool isReused = true)
		{
			Instance spawned;
			if (isReused == false || _spawned.TryGetValue(instance.transform, out spawned) == false)
			{
				_spawned.Remove(instance.transform);
				Object.Destroy(instance);
				return;
			}

			_spawned.Remove(instance.transform);
			instance.SetActive(false);
			instance.transform.SetParent(spawned.PoolRoot, false);

			Stack<Transform> stack;
			if (_despawned.TryGetValue(spawned.Prefab, out stack) == false)
			{
				stack = new Stack<Transform>();
				_despawned.Add(spawned.Prefab, stack);
			}
			stack.Push(instance.transform);
		}

		/// <summary>
		/// Despawns every child of parent; pooled ones leave it at once.
		/// </summary>
		public static void DespawnChildren(Transform parent)
		{
			var children = new List<Transform>();
			foreach (Transform child in parent)
			{
				children.Add(child);
			}
			children.ForEach(Despawn);
		}

		private static Transform GetPoolRoot(string poolName)
		{
			Transform root;
			if (_poolRoots.TryGetValue(poolName, out root) == false || root == null)
			{
				var go = new GameObject("Pool" + poolName);
				go.SetActive(false);
				root = go.transform;
				_poolRoots[poolName] = root;
			}
			return root;
		}
	}
}
