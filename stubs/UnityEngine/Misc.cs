// Stand-in for UnityEngine: Time, Debug, Application, Resources, TextAsset, PlayerPrefs, Screen, Input and small engine services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1;

        /// <summary>
        /// Time moves only when this is called. No cap is put on delta, while Unity limits
        /// deltaTime to Time.maximumDeltaTime. realtimeSinceStartup grows only by the deltas passed
        /// in, while Unity reads it from the clock.
        /// </summary>
        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
            unscaledTime += delta;
            realtimeSinceStartup += delta;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0;
            frameCount = 0;
            timeScale = 1;
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        private static void Write(LogType type, string message)
        {
            Console.Out.WriteLine(type == LogType.Log ? message : type + ": " + message);
        }

        public static void Log(object message) => Write(LogType.Log, Convert.ToString(message));
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, Convert.ToString(message));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, Convert.ToString(message));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.ToString());
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        WebGLPlayer = 17,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public static class Application
    {
        public static string persistentDataPath => Folder(Player.PersistentDataPath);
        public static string streamingAssetsPath => Folder(Player.StreamingAssetsPath);
        public static string version => Player.Version;
        public static string productName => Player.ProductName;
        public static RuntimePlatform platform => Player.Platform;
        public static bool isPlaying => true;
        /// <summary>
        /// This can be set here and starts at a fixed value. In Unity it is read-only and reports
        /// the device's real network state.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        private static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenURL(string url)
        {
            // Only logs the URL. Unity hands it to the system to open.
            Debug.Log("OpenURL " + url);
        }

        public static void Quit()
        {
            Player.QuitAll();
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text))
        {
        }

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public byte[] bytes => _bytes;
        public string text => Encoding.UTF8.GetString(_bytes);

        public override string ToString() => text;
    }

    // Reads <ResourcesPath>/<path>.<ext> (ext .bytes, .txt, .json, then any) as a TextAsset; missing data is null.
    // Any other type asked for is art that is not there: a blank placeholder of that type, the same one each time.
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _placeholders = new Dictionary<string, Object>();
        private static readonly string[] _extensions = { ".bytes", ".txt", ".json" };

        internal static void ClearCache()
        {
            _placeholders.Clear();
        }

        private static string FindFile(string path)
        {
            string basePath = Path.Combine(Player.ResourcesPath, path);
            foreach (string ext in _extensions)
            {
                if (File.Exists(basePath + ext))
                    return basePath + ext;
            }
            string folder = Path.GetDirectoryName(basePath);
            if (!Directory.Exists(folder))
                return null;
            return Directory.EnumerateFiles(folder, Path.GetFileName(basePath) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(path);
                return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            string key = systemTypeInstance.FullName + ":" + path;
            if (!_placeholders.TryGetValue(key, out Object asset) || Object.IsDead(asset))
            {
                asset = Placeholder(path, systemTypeInstance);
                _placeholders[key] = asset;
            }
            return asset;
        }

        internal static Object Placeholder(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(GameObject))
                return new GameObject(name, true) { _placeholder = true };
            if (typeof(Component).IsAssignableFrom(type))
                return new GameObject(name, true).AddComponent(type);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return LoadAll(path, typeof(T)).Cast<T>().ToArray();
        }

        // TextAssets: every file in the folder. Other types: one placeholder.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string folder = Path.Combine(Player.ResourcesPath, path);
                if (!Directory.Exists(folder))
                    return Array.Empty<Object>();
                return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => (Object)new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
            }
            return new[] { Load(path, systemTypeInstance) };
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset is loaded at once. In Unity the request can finish in a later frame.
            return new ResourceRequest { asset = Load(path, type) };
        }
    }

    // Kept in memory and written to <PersistentDataPath>/PlayerPrefs.json on Save (read back on first use).
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> _values;

        private static string FilePath => Path.Combine(Player.PersistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return _values;
            }
        }

        internal static void Unload()
        {
            _values = null;
        }

        private static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void Save()
        {
            Directory.CreateDirectory(Player.PersistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    // Public fields and properties by their exact names (System.Text.Json with fields).
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Unity's JsonUtility reads fields only, not properties, and needs the types marked
        /// serializable. System.Text.Json here also fills public properties.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, _options);
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height are read-only and report the real display. Here they can
        /// be set and start at fixed values.
        /// </summary>
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static int sleepTimeout { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }

    // The touches are Player.Touches; no key is pressed.
    public static class Input
    {
        public static int touchCount => Player.Touches.Count;

        // Past the last touch the list's ArgumentOutOfRangeException is Unity's ArgumentException.
        public static Touch GetTouch(int index)
        {
            return Player.Touches[index];
        }

        public static bool GetKeyUp(KeyCode key) => false;
    }

    // Unity's built-in layers; a layer the project settings would add gets the next user layer on first ask.
    public struct LayerMask
    {
        private static readonly List<string> _layers = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
        };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            int index = _layers.IndexOf(layerName);
            // Unity returns -1 for a name with no layer defined instead of adding one.
            if (index < 0)
            {
                _layers.Add(layerName);
                index = _layers.Count - 1;
            }
            return index;
        }
    }
}
