using System.Linq;
using System.Collections.Generic;
namespace PathologicalGames {
	/// <summary>
	/// Backed by a HashSet, so each prefab appears at most once and enumeration order is not
	/// defined.
	/// </summary>
	public class PrefabSet : ICollection<UnityEngine.Transform> {
		/// <summary>
		/// Prefabs in the spawn manager's pool
		/// </summary>
		HashSet<UnityEngine.Transform> _prefabs = new HashSet<UnityEngine.Transform>();
		
		public override string ToString() {
			// An empty set prints "[]"; names follow the set's enumeration order.
			var names = _prefabs.Select(p => p.name).ToArray();
			return string.Format("[{0}]", string.Join(", ", names));
		}

		internal void _Add(UnityEngine.Transform prefab) {
			// Adding a prefab already held leaves the set unchanged.
			this._prefabs.Add(prefab);
		}
		
		internal bool _Remove(UnityEngine.Transform prefab) {
			// Returns false when the prefab was not held.
			return this._prefabs.Remove(prefab);
		}
		
		internal void _Clear() {
			this._prefabs.Clear();
		}
		
		
		#region ICollection<Transform> implementation
		
		public int Count {
			get { return this._prefabs.Count; }
		}
		
		/// <summary>
		/// No direct modification for now, this could be changed to allow direct modification of the collection, which 
		/// would be an easy way to add and remove prefabs to the SpawnPool.
		/// </summary>
		public bool IsReadOnly {
			// Reports true because the public Add, Remove and Clear always throw.
			get { return true; }
		}
		
		public bool Contains(UnityEngine.Transform prefab) {
			return this._prefabs.Contains(prefab);
		}
		
		/// <summary>
		/// No direct modification for now, this could be changed to allow direct modification of the collection, which 
		/// would be an easy way to add and remove prefabs to the SpawnPool.
		/// </summary>
		public void Add(UnityEngine.Transform item) {
			throw new System.NotImplementedException("Read-Only");
		}
		
		/// <summary>
		/// No direct modification for now, this could be changed to allow direct modification of the collection, which 
		/// would be an easy way to add and remove prefabs to the SpawnPool.
		/// </summary>
		public bool Remove(UnityEngine.Transform item) {
			throw new System.NotImplementedException("Read-Only");
		}
		
		/// <summary>
		/// No direct modification for now, this could be changed to allow direct modification of the collection, which 
		/// would be an easy way to add and remove prefabs to the SpawnPool.
		/// </summary>
		public void Clear() {
			throw new System.NotImplementedException("Read-Only");
		}
		
		/// <summary>
		/// Doesn't make much sense for this data-type.
		/// </summary>
		public void CopyTo(UnityEngine.Transform[] array, int arrayIndex) {
			throw new System.NotImplementedException("Cannot be copied");
		}
		
		public IEnumerator<UnityEngine.Transform> GetEnumerator() {
			// Enumerating while the pool calls _Add, _Remove or _Clear makes the HashSet
			// enumerator throw InvalidOperationException on its next step.
			return _prefabs.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return _prefabs.GetEnumerator();
		}
		#endregion
	}
}
