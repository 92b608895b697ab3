// Stand-in for UnityEngine: the player's frame loop (lifecycle, coroutines, deferred destroy, scenes) and its settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> _methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static string _pendingScene;
        private static int _suspended;

        public static string ResourcesPath { get; set; } = Setting("MIVORIO_RESOURCES", "Resources");
        public static string PersistentDataPath { get; set; } = Setting("MIVORIO_PERSISTENT", "Persistent");
        public static string StreamingAssetsPath { get; set; } = Setting("MIVORIO_STREAMING", "StreamingAssets");
        public static string Version { get; set; } = "1.0.0";
        public static string ProductName { get; set; } = "Mivorio";
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;

        // The device's view of the network: a URL that starts with a key is fetched from the key's value instead,
        // which points the game's hosts at this machine.
        public static Dictionary<string, string> UrlMap { get; } = new Dictionary<string, string>();

        // The local player that sign-in (Social, and Play Games through it) signs in as: its id. Null, the default, is
        // not signed in. Reset clears it.
        public static string SocialUserId { get; set; }

        // Whether the ad networks (Google Mobile Ads, Tapjoy) have something to show. Off, the default, an ad load or a
        // content request fails and nothing loaded stays showable. Only a test's or a run's own call sets it; Reset clears it.
        public static bool AdsAvailable { get; set; }

        // When true, Frame sleeps so that frames take deltaTime of wall time.
        public static bool RealTime { get; set; }

        // The fingers on the screen, as Input answers them: only a test's or a run's own call sets them.
        public static List<Touch> Touches { get; } = new List<Touch>();

        // Set by Application.Quit; RunUntil stops.
        public static bool HasQuit { get; internal set; }

        public static event Action<string> SceneLoading;

        internal static string ActiveScene { get; private set; } = string.Empty;

        private static string Setting(string variable, string folder)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? Path.Combine(Path.GetTempPath(), "Mivorio", folder) : value;
        }

        public static void Frame(float deltaTime = 1f / 30)
        {
            if (RealTime)
            {
                int wait = (int)(deltaTime * 1000 - _clock.ElapsedMilliseconds);
                if (wait > 0)
                    Thread.Sleep(wait);
                _clock.Restart();
            }
            Time.Advance(deltaTime);
            LoadPendingScene();

            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._live && !mb._started)
                {
                    mb._started = true;
                    if (Call(mb, "Start") is IEnumerator routine && mb._live)
                        mb.StartCoroutine(routine);
                }
            }
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._live && mb._started)
                    Call(mb, "Update");
            }
            foreach (Coroutine coroutine in _coroutines.ToArray())
                coroutine.Step();
            _coroutines.RemoveAll(c => c.Done);
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._live && mb._started)
                    Call(mb, "LateUpdate");
            }

            RunDestroyQueue();
            LoadPendingScene();
        }

        public static bool RunUntil(Func<bool> done, int maxFrames = 10000, float deltaTime = 1f / 30)
        {
            for (int i = 0; i < maxFrames && !HasQuit; i++)
            {
                if (done())
                    return true;
                Frame(deltaTime);
            }
            return done();
        }

        // Sends OnApplicationPause(paused) to every enabled behaviour, as the player does when the app is sent back or brought up.
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._live)
                    Call(mb, "OnApplicationPause", paused);
            }
        }

        // Destroys the scene's objects and clears time, scenes, touches, sign-in and ads, for tests. What is kept across scene loads
        // (DontDestroyOnLoad) stays, as in one run of the player.
        public static void Reset()
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (go.transform._parent == null && !go._dontDestroyOnLoad)
                    DestroyNow(go);
            }
            _coroutines.RemoveAll(c => Object.IsDead(c._owner));
            _destroyQueue.Clear();
            _pendingScene = null;
            _suspended = 0;
            ActiveScene = string.Empty;
            HasQuit = false;
            Touches.Clear();
            Time.Reset();
            PlayerPrefs.Unload();
            Resources.ClearCache();
            SocialUserId = null;
            AdsAvailable = false;
            Social.Reset();
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            _behaviours.Add(mb);
        }

        internal static List<GameObject> LiveObjects()
        {
            return _objects;
        }

        internal static int RootIndex(Transform t)
        {
            int index = 0;
            foreach (GameObject go in _objects)
            {
                if (ReferenceEquals(go._transform, t))
                    return index;
                if (go._transform._parent == null)
                    index++;
            }
            return -1;
        }

        internal static void QuitAll()
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._live)
                    Call(mb, "OnApplicationQuit");
            }
            HasQuit = true;
        }

        // ---- lifecycle ----

        // Brings a behaviour's Awake/OnEnable/OnDisable up to date with its enabled flag and its object's active state.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (_suspended > 0 || mb._destroyed)
                return;
            GameObject go = mb.gameObject;
            if (!mb._awoken && go.activeInHierarchy)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            bool live = !mb._destroyed && mb.enabled && go.activeInHierarchy;
            if (live && !mb._live)
            {
                mb._live = true;
                Call(mb, "OnEnable");
            }
            else if (!live && mb._live)
            {
                mb._live = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            if (_suspended > 0 || go._destroyed)
                return;
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Refresh(mb);
                    if (!go.activeInHierarchy)
                        StopCoroutines(mb);
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
                RefreshTree(child.gameObject);
        }

        // The most derived method of that name and arity, public or not (Unity calls them by name).
        private static MethodInfo FindMethod(Type type, string name, int arity)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            if (_methods.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && !m.IsAbstract && !m.IsGenericMethodDefinition && m.GetParameters().Length == arity)
                    {
                        found = m;
                        break;
                    }
                }
            }
            _methods[key] = found;
            return found;
        }

        // Exceptions are logged and the loop goes on, as in Unity.
        internal static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in _coroutines)
            {
                if (ReferenceEquals(coroutine._owner, owner))
                    coroutine.Stop();
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            _destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunDestroyQueue()
        {
            var due = _destroyQueue.FindAll(e => e.Value <= Time.time);
            _destroyQueue.RemoveAll(e => e.Value <= Time.time);
            foreach (var entry in due)
                DestroyNow(entry.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsDead(obj))
                return;
            switch (obj)
            {
                case GameObject go:
                    go._dying = true;
                    DisableTree(go);
                    DestroyTree(go);
                    if (go._transform._parent != null)
                        RemoveRef(go._transform._parent._children, go._transform);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb);
                        if (mb._live)
                        {
                            mb._live = false;
                            Call(mb, "OnDisable");
                        }
                        if (mb._awoken)
                            Call(mb, "OnDestroy");
                        RemoveRef(_behaviours, mb);
                    }
                    c._destroyed = true;
                    RemoveRef(c.gameObject._components, c);
                    break;
                default:
                    // Any other Object, such as a ScriptableObject, is only marked destroyed here:
                    // no OnDisable or OnDestroy is sent, unlike Unity, which calls them on a
                    // ScriptableObject it destroys.
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DisableTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    if (mb._live)
                    {
                        mb._live = false;
                        Call(mb, "OnDisable");
                    }
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
                DisableTree(child.gameObject);
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb._awoken)
                        Call(mb, "OnDestroy");
                    RemoveRef(_behaviours, mb);
                }
                c._destroyed = true;
            }
            go._destroyed = true;
            RemoveRef(_objects, go);
            foreach (Transform child in go._transform._children.ToArray())
                DestroyTree(child.gameObject);
        }

        private static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int index = list.FindIndex(x => ReferenceEquals(x, item));
            if (index >= 0)
                list.RemoveAt(index);
        }

        // ---- scenes ----

        internal static void RequestScene(string name)
        {
            _pendingScene = name;
        }

        private static void LoadPendingScene()
        {
            if (_pendingScene == null)
                return;
            string name = _pendingScene;
            _pendingScene = null;
            foreach (GameObject go in _objects.ToArray())
            {
                if (go._transform._parent == null && !go._dontDestroyOnLoad)
                    DestroyNow(go);
            }
            ActiveScene = name;
            Debug.LogFormat("Loading scene {0}: the player builds its objects", name);
            // No scene file is read: the new scene's objects exist only if a SceneLoading handler
            // builds them, where Unity builds them from the scene asset.
            SceneLoading?.Invoke(name);
        }

        // ---- instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsDead(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // A plain Object is copied with MemberwiseClone, so its reference fields stay
                // shared with the original, where Unity gives the copy its own copy of the
                // serialized data.
                Object copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            _suspended++;
            GameObject clone;
            try
            {
                clone = CopyTree(source, map);
                clone.name = source.name + "(Clone)";
                // A prefab that is not there, put under a UI parent, is a blank UI element.
                if (source._placeholder && parent is RectTransform)
                {
                    clone.AddComponentQuiet(typeof(RectTransform));
                    if (clone.GetComponent(typeof(UI.Image)) == null)
                        clone.AddComponentQuiet(typeof(UI.Image));
                }
                if (parent != null)
                    clone._transform.SetParent(parent, worldSpace);
                if (position.HasValue)
                {
                    clone._transform.position = position.Value;
                    clone._transform.rotation = rotation.Value;
                }
                foreach (var pair in map)
                {
                    if (pair.Key is Component c && !(c is Transform))
                        CopyFields(c, (Component)pair.Value, map);
                }
            }
            finally
            {
                _suspended--;
            }
            RefreshTree(clone);
            return original is GameObject ? clone : map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go._activeSelf = source._activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            go.hideFlags = source.hideFlags;
            map[source] = go;
            if (source._transform is RectTransform)
                go.AddComponentQuiet(typeof(RectTransform));
            go._transform.CopyFrom(source._transform);
            map[source._transform] = go._transform;
            foreach (Component c in source._components)
            {
                if (c is Transform)
                    continue;
                // A component a RequireComponent already added is used once.
                Component made = go._components.Find(x => x.GetType() == c.GetType() && !map.ContainsValue(x));
                map[c] = made ?? go.AddComponentQuiet(c.GetType());
            }
            foreach (Transform child in source._transform._children)
            {
                GameObject copy = CopyTree(child.gameObject, map);
                copy._transform._parent = go._transform;
                go._transform._children.Add(copy._transform);
            }
            return go;
        }

        // Public and [SerializeField] fields of the project's classes, all fields of the stand-in's own;
        // references into the copied hierarchy point at the copies.
        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour b)
                ((Behaviour)target).enabled = b.enabled;
            for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool own = t.Assembly == typeof(Player).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    if (!own && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    object value = f.GetValue(source);
                    // UnityEvent fields keep what the clone's own constructor made, so listeners
                    // set up on the original are not carried over, where Unity's serialization
                    // copies an event's persistent listeners.
                    if (value is Events.UnityEventBase)
                        continue;
                    f.SetValue(target, MapValue(value, map));
                }
            }
        }

        private static object MapValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case RectOffset r:
                    return new RectOffset { left = r.left, right = r.right, top = r.top, bottom = r.bottom };
                case Array array when typeof(Object).IsAssignableFrom(array.GetType().GetElementType()):
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(MapValue(copy.GetValue(i), map), i);
                    return copy;
                case IList list when list.GetType().IsGenericType && typeof(Object).IsAssignableFrom(list.GetType().GetGenericArguments()[0]):
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                        newList.Add(MapValue(item, map));
                    return newList;
                default:
                    // Any other reference, such as a list of plain values or an instance of a
                    // serializable class, ends up shared by original and clone, where Unity's
                    // serialization gives the clone its own copy.
                    return value;
            }
        }
    }
}
