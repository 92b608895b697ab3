// Stand-in for UnityEngine: cameras, renderers, sprites, textures, canvas, animation, particles, audio and asset bundles as plain state holders.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    // Orthographic screen/viewport/world mapping around the camera's position (a perspective camera maps the same way).
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // The first enabled camera tagged MainCamera; a scene without one gets one (at z -10, looking along +z).
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Player.LiveObjects())
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        var camera = go.GetComponent<Camera>();
                        if (camera != null && camera.enabled)
                            return camera;
                    }
                }
                // Unity returns null when no camera qualifies, but this stub creates a tagged
                // camera here and returns it.
                var made = new GameObject("Main Camera") { tag = "MainCamera" };
                made.transform.position = new Vector3(0, 0, -10);
                return made.AddComponent<Camera>();
            }
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        private Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);

        private Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = orthographicSize * 2, w = h * aspect;
            var local = new Vector3((position.x - 0.5f) * w, (position.y - 0.5f) * h, position.z);
            return transform.position + transform.rotation * local;
        }

        private Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = orthographicSize * 2, w = h * aspect;
            return new Vector3(local.x / w + 0.5f, local.y / h + 0.5f, local.z);
        }

        /// <summary>
        /// The orthographic mapping is applied whatever orthographic holds, whereas Unity maps a
        /// perspective camera through its field of view.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        /// <summary>
        /// Empty here, so nothing is drawn, whereas Unity's Render draws the camera's view into its
        /// target.
        /// </summary>
        public void Render()
        {
        }
    }

    public static class RectTransformUtility
    {
        // No camera: a screen-space overlay canvas, where world and screen coincide.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public float time { get; set; } = 5;
    }

    public class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; } = new Texture2D(100, 100, TextureFormat.RGBA32, false);
        public Rect rect { get; private set; } = new Rect(0, 0, 100, 100);
        public Rect textureRect => rect;

        /// <summary>
        /// The pivot argument is ignored, while Unity stores it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 100;
        public virtual int height { get; set; } = 100;
    }

    public class Texture2D : Texture
    {
        private Texture2D()
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; }

        /// <summary>
        /// ReadPixels and Apply leave the texture unchanged here, while in Unity they copy pixels
        /// from the active render target and upload them.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call makes a new texture and ignores format, where Unity hands out pooled textures
        /// of that format.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
        }
    }

    public class Shader : Object
    {
        private Shader()
        {
        }

        /// <summary>
        /// A shader is made for any name, whereas Unity returns null for a name it doesn't know.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
    }

    public class AnimationClip : Object
    {
    }

    public struct Keyframe
    {
        public float value { get; set; }
    }

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys { get; set; }
    }

    // Legacy animation: Play marks it playing; nothing moves.
    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Only the clip is renamed, while Unity also adds it to this component under newName.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
        }

        public bool Play()
        {
            return Play(clip != null ? clip.name : null);
        }

        /// <summary>
        /// Any non-null name counts as playing, while Unity returns false for a name with no clip.
        /// </summary>
        public bool Play(string animation)
        {
            isPlaying = animation != null;
            return isPlaying;
        }
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3,
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMax { get; set; }
            public AnimationCurve curve { get; set; }
            public AnimationCurve curveMax { get; set; }
            public float curveMultiplier { get; set; }
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public class CircleCollider2D : Collider2D
    {
    }

    public class AudioClip : Object
    {
    }

    // Play/Stop only set isPlaying; no sound is made.
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    // Bundles built by the Unity editor can't be read here: loading one gives null, as for a broken bundle.
    public class AssetBundle : Object
    {
        private AssetBundle()
        {
        }

        public static AssetBundle LoadFromFile(string path, uint crc) => null;
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc) => null;

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        /// <summary>
        /// Assets come from Resources, not from the bundle's contents as in Unity.
        /// </summary>
        public Object LoadAsset(string name, Type type) => Resources.Load(name, type);
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest { asset = LoadAsset(name, type) };

        public void Unload(bool unloadAllLoadedObjects)
        {
            _destroyed = true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
