// Stand-in for DOTween (DG.Tweening): the DOTween entry points, the ease curves and the tween runner on the Unity frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    /// <summary>
    /// Only a few of DOTween's eases exist here; DOTween also has Unset, InQuad, the Sine, Expo,
    /// Elastic and Flash families and others.
    /// </summary>
    public enum Ease
    {
        Linear,
        InCubic,
        OutQuad,
        OutCubic,
        OutQuint,
        OutCirc,
        OutBack,
        OutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum PathType
    {
        CatmullRom
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd
    }

    public static class DOTween
    {
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod = 0;

        /// <summary>
        /// The argument is ignored and nothing is returned, unlike DOTween's Init, which takes
        /// recycling, safe-mode and log settings and returns an object for further setup; here it
        /// only makes the driver object.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null)
        {
            TweenManager.EnsureDriver();
        }

        public static Sequence Sequence()
        {
            return TweenManager.Add(new Sequence());
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.FloatTo(null, () => getter(), v => setter(v), endValue, duration);
        }

        public static Tweener To(DOGetter<Rect> getter, DOSetter<Rect> setter, Rect endValue, float duration)
        {
            return TweenManager.To(null, () => getter(), v => setter(v), endValue, duration,
                (a, b, t) => new Rect(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.width + (b.width - a.width) * t, a.height + (b.height - a.height) * t),
                (a, b) => new Rect(a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height));
        }

        /// <summary>
        /// Only tweens whose target is targetOrId by reference count here, unlike DOTween, which
        /// also matches a tween by its id.
        /// </summary>
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            return TweenManager.Find(targetOrId).Exists(t => !alsoCheckIfIsPlaying || t.IsPlaying);
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    // Holds the running top-level tweens; a hidden object's Update advances them every frame.
    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static TweenDriver _driver;

        internal static void EnsureDriver()
        {
            if (_driver != null)
                return;
            // The driver is gone when the player was reset; its tweens went with it.
            _tweens.Clear();
            var go = new GameObject("[DOTween]");
            go.hideFlags = HideFlags.HideInHierarchy;
            UnityEngine.Object.DontDestroyOnLoad(go);
            _driver = go.AddComponent<TweenDriver>();
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            EnsureDriver();
            _tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            _tweens.Remove(tween);
        }

        internal static List<Tween> Find(object target)
        {
            return _tweens.FindAll(t => t.IsActive && target != null && ReferenceEquals(t.Target, target));
        }

        internal static void Update()
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (!tween.IsActive || !tween.IsPlaying)
                    continue;
                // Safe mode: a tween whose target was destroyed, or that throws, is dropped quietly.
                var unityTarget = tween.Target as UnityEngine.Object;
                if (!ReferenceEquals(unityTarget, null) && unityTarget == null)
                {
                    tween.Drop();
                    continue;
                }
                try
                {
                    // Each tween steps in Update by the plain frame delta, unlike DOTween, which
                    // also multiplies it by its global timeScale and can run tweens in LateUpdate
                    // or FixedUpdate.
                    tween.Step(tween.IsIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: a tween was killed after an error: " + e);
                    tween.Drop();
                }
            }
        }

        internal static Tweener To<T>(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            return Custom(target, duration, relative =>
            {
                var from = getter();
                var to = relative ? add(from, endValue) : endValue;
                return t => setter(lerp(from, to, t));
            });
        }

        internal static Tweener Custom(object target, float duration, Func<bool, Action<float>> setup)
        {
            return Add(new Tweener(duration, setup) { Target = target });
        }

        internal static Tweener FloatTo(object target, Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return To(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        internal static Tweener Vector2To(object target, Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration)
        {
            return To(target, getter, setter, endValue, duration, UnityEngine.Vector2.LerpUnclamped, (a, b) => a + b);
        }

        internal static Tweener Vector3To(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            return To(target, getter, setter, endValue, duration, UnityEngine.Vector3.LerpUnclamped, (a, b) => a + b);
        }

        internal static Tweener ColorTo(object target, Func<Color> getter, Action<Color> setter, Color endValue, float duration)
        {
            return To(target, getter, setter, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));
        }
    }

    internal class TweenDriver : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update();
        }
    }
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        // Returns the eased 0..1 progress of time out of duration.
        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration, float overshootOrAmplitude, float period)
        {
            if (customEase != null)
                return customEase(time, duration, overshootOrAmplitude, period);
            float t = duration > 0 ? time / duration : 1;
            float u = t - 1;
            switch (easeType)
            {
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutQuad:
                    return 1 - u * u;
                case Ease.OutCubic:
                    return u * u * u + 1;
                case Ease.OutQuint:
                    return u * u * u * u * u + 1;
                case Ease.OutCirc:
                    return (float)Math.Sqrt(Math.Max(0, 1 - u * u));
                case Ease.OutBack:
                    return u * u * ((overshootOrAmplitude + 1) * u + overshootOrAmplitude) + 1;
                case Ease.OutBounce:
                    return OutBounce(t);
                default:
                    return t;
            }
        }

        private static float OutBounce(float t)
        {
            if (t < 1 / 2.75f)
                return 7.5625f * t * t;
            if (t < 2 / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
