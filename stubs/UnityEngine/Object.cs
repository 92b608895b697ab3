// Stand-in for UnityEngine: Object (destroyed objects equal null), GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public class Object
    {
        internal bool _destroyed;
        private string _name = string.Empty;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public HideFlags hideFlags { get; set; }

        internal Object CloneShallow()
        {
            return (Object)MemberwiseClone();
        }

        internal static bool IsDead(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xDead = IsDead(x), yDead = IsDead(y);
            if (xDead || yDead)
                return xDead && yDead;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsDead(exists);
        }

        public override bool Equals(object other)
        {
            if (other == null)
                return IsDead(this);
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0);
        }

        // Deferred to the end of the frame (or t seconds of scaled time later).
        public static void Destroy(Object obj, float t)
        {
            if (IsDead(obj))
                return;
            Player.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsDead(go))
                return;
            // The root of a child object is marked here, so its whole tree is kept, unlike Unity,
            // which accepts only a root object or a component on one and warns on any other.
            go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Player.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Player.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return (T)Player.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Player.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Player.Clone(original, parent, true, position, rotation);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            // No Awake or OnEnable is sent to the new instance here, unlike Unity, which calls
            // both when a ScriptableObject is created.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = string.Empty;
            return so;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _asset;
        internal bool _placeholder;
        internal bool _dontDestroyOnLoad;
        internal bool _dying;

        public int layer { get; set; }
        /// <summary>
        /// Any string is taken as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
                AddComponent(type);
        }

        // An asset (a prefab Resources made up) stays outside the scene: no lifecycle, not found, kept across scenes.
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            _asset = asset;
            _transform = new Transform();
            _transform.gameObject = this;
            _components.Add(_transform);
            if (!asset)
                Player.Register(this);
        }

        public GameObject gameObject => this;
        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || _dying || !_activeSelf)
                    return false;
                Transform parent = _transform._parent;
                return parent == null ? !_asset : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_destroyed || _activeSelf == value)
                return;
            _activeSelf = value;
            Player.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentQuiet(componentType);
            if (c is MonoBehaviour mb)
                Player.Refresh(mb);
            return c;
        }

        // Creates the component without running its Awake/OnEnable (the caller does, or Instantiate does later).
        internal Component AddComponentQuiet(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(require.m_Type0) == null)
                    AddComponentQuiet(require.m_Type0);
            }

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform))
                    _transform.ReplaceWith(new RectTransform());
                return _transform;
            }

            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour mb)
                Player.Register(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t)
                    return t;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                T own = GetComponent<T>();
                if (own != null)
                    return own;
            }
            foreach (Transform child in _transform._children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (includeInactive || activeInHierarchy)
            {
                foreach (Component c in _components)
                {
                    if (c is T t)
                        results.Add(t);
                }
            }
            foreach (Transform child in _transform._children)
                child.gameObject.CollectInChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        // A name, or a path "root/child/..." from a root object; active objects only.
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in Player.LiveObjects())
            {
                if (go.name != parts[0] || !go.activeInHierarchy)
                    continue;
                if (parts.Length == 1)
                    return go;
                if (go._transform._parent != null)
                    continue;
                Transform found = go._transform.Find(parts[1]);
                if (found != null && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject._transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (this is MonoBehaviour mb && !_destroyed)
                    Player.Refresh(mb);
            }
        }

        public bool isActiveAndEnabled => _enabled && !_destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _live;
        internal bool _started;

        // Runs the first step now; the rest on the frame loop. Refused (null) on an inactive object, as in Unity.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (_destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogErrorFormat("Coroutine couldn't be started because the game object '{0}' is inactive!", name);
                return null;
            }
            return Player.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine._owner == this)
                routine.Stop();
        }

        public void StopAllCoroutines()
        {
            Player.StopCoroutines(this);
        }
    }
}
