// Stand-in for DOTween (DG.Tweening): the settings, sequence-building and control extension methods.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.Target = target;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.Delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.Ease = ease;
            return t;
        }

        // -1 loops forever.
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.Loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.LoopType = loopType;
            return t.SetLoops(loops);
        }

        // The end value is taken as an offset from the start value.
        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.IsRelative = true;
            return t;
        }

        // True runs the tween on unscaled time.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.IsIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.CompleteCallback = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.KillCallback = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.UpdateCallback = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            // This stub appends with no checks. DOTween instead refuses, with a warning, to add a
            // tween that is already nested in a sequence, or to change a sequence once it has
            // started.
            s.Insert(s.Duration, t, null);
            return s;
        }

        // Starts t together with the tween added last.
        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Insert(s.LastTweenStart, t, null);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.Insert(s.Duration + interval, null, null);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.Insert(s.Duration, null, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            s.Insert(atPosition, null, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            t.Kill(complete);
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            return includeLoops ? t.FullDuration - t.Delay : t.Duration;
        }

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            return t.Elapsed(includeLoops);
        }

        // Yielded in a coroutine, it waits until the tween completes or is killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitUntil(() => !t.IsActive || t.IsComplete);
        }
    }
}
