// Stand-in for DOTween (DG.Tweening): the shortcut tweens on Transform, SpriteRenderer (DOTween43) and UI (DOTween46) that the client calls.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.Vector3To(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return TweenManager.FloatTo(target, () => target.localScale.x, v => target.localScale = new Vector3(v, target.localScale.y, target.localScale.z), endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return TweenManager.FloatTo(target, () => target.localScale.y, v => target.localScale = new Vector3(target.localScale.x, v, target.localScale.z), endValue, duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            // The snapping argument is ignored here and in every other shortcut that takes one.
            // DOTween rounds the tweened values to whole numbers when snapping is true.
            return TweenManager.Vector3To(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Vector3To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.FloatTo(target, () => target.localPosition.x, v => target.localPosition = new Vector3(v, target.localPosition.y, target.localPosition.z), endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.FloatTo(target, () => target.localPosition.y, v => target.localPosition = new Vector3(target.localPosition.x, v, target.localPosition.z), endValue, duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return TweenManager.To(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, Quaternion.Slerp, (a, b) => b * a);
        }

        // Fast turns the short way, FastBeyond360 through every degree of the Euler difference,
        // WorldAxisAdd adds the angles to the start rotation.
        private static Tweener Rotate(Transform target, Func<Quaternion> getter, Action<Quaternion> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            // RotateMode.LocalAxisAdd has no case here, so it falls through to an absolute Euler
            // target, as FastBeyond360 does. DOTween instead adds the angles about the local axes.
            return TweenManager.Custom(target, duration, relative =>
            {
                var from = getter();
                if (mode == RotateMode.WorldAxisAdd)
                    return v => setter(Quaternion.Euler(endValue * v) * from);
                var fromEuler = from.eulerAngles;
                var to = relative ? fromEuler + endValue : endValue;
                if (mode == RotateMode.Fast)
                    to = fromEuler + new Vector3(Mathf.DeltaAngle(fromEuler.x, to.x), Mathf.DeltaAngle(fromEuler.y, to.y), Mathf.DeltaAngle(fromEuler.z, to.z));
                return v => setter(Quaternion.Euler(Vector3.LerpUnclamped(fromEuler, to, v)));
            });
        }

        // Hops numJumps times, jumpPower high, on the way to endValue.
        public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return TweenManager.Custom(target, duration, relative =>
            {
                var from = target.localPosition;
                var to = relative ? from + endValue : endValue;
                return v =>
                {
                    float hop = v * numJumps - (float)Math.Floor(v * numJumps);
                    target.localPosition = Vector3.LerpUnclamped(from, to, v) + Vector3.up * (jumpPower * 4 * hop * (1 - hop));
                };
            });
        }

        // Moves through the waypoints on a Catmull-Rom curve, the time shared out by the distance
        // between them. Relative waypoints are offsets from the start position.
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType)
        {
            // pathType is ignored, so even PathType.Linear follows the curve below. DOTween moves
            // along straight segments for Linear.
            return TweenManager.Custom(target, duration, relative =>
            {
                var points = new Vector3[path.Length + 1];
                points[0] = target.position;
                for (int i = 0; i < path.Length; i++)
                    points[i + 1] = relative ? points[0] + path[i] : path[i];
                var lengths = new float[points.Length];
                for (int i = 1; i < points.Length; i++)
                    lengths[i] = lengths[i - 1] + Vector3.Distance(points[i - 1], points[i]);
                return v => target.position = PathPoint(points, lengths, v);
            });
        }

        private static Vector3 PathPoint(Vector3[] p, float[] lengths, float v)
        {
            int last = p.Length - 1;
            float total = lengths[last];
            if (v >= 1 || total <= 0)
                return p[last];
            float d = Math.Max(v, 0) * total;
            int i = 1;
            while (i < last && lengths[i] < d)
                i++;
            float segment = lengths[i] - lengths[i - 1];
            float u = segment > 0 ? (d - lengths[i - 1]) / segment : 1;
            Vector3 p0 = p[Math.Max(i - 2, 0)], p1 = p[i - 1], p2 = p[i], p3 = p[Math.Min(i + 1, last)];
            return 0.5f * (2 * p1 + (p2 - p0) * u + (2 * p0 - 5 * p1 + 4 * p2 - p3) * (u * u) + (3 * p1 - p0 - 3 * p2 + p3) * (u * u * u));
        }

        // Swings the scale by punch vibrato times, dying out, and back to the start.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return TweenManager.Custom(target, duration, relative =>
            {
                var from = target.localScale;
                return v =>
                {
                    float swing = v >= 1 ? 0 : (float)Math.Sin(v * Math.PI * vibrato) * (1 - v);
                    target.localScale = from + punch * (swing < 0 ? swing * elasticity : swing);
                };
            }).SetEase(Ease.Linear);
        }

        // Jitters the scale by up to strength, fading out if asked, and back to the start.
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            // randomness is ignored, and each frame draws a fresh random offset on each axis.
            // DOTween uses randomness to vary the shake direction.
            return TweenManager.Custom(target, duration, relative =>
            {
                var from = target.localScale;
                return v =>
                {
                    float amount = v >= 1 ? 0 : strength * (fadeOut ? 1 - v : 1);
                    target.localScale = from + new Vector3(UnityEngine.Random.Range(-amount, amount), UnityEngine.Random.Range(-amount, amount), UnityEngine.Random.Range(-amount, amount));
                };
            }).SetEase(Ease.Linear);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            var tweens = TweenManager.Find(target);
            foreach (var t in tweens)
                t.Kill(complete);
            return tweens.Count;
        }

        public static int DOPause(this Component target)
        {
            var tweens = TweenManager.Find(target);
            tweens.ForEach(t => t.IsPlaying = false);
            return tweens.Count;
        }

        public static int DOPlay(this Component target)
        {
            var tweens = TweenManager.Find(target);
            tweens.ForEach(t => t.IsPlaying = true);
            return tweens.Count;
        }
    }

    public static class ShortcutExtensions43
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return TweenManager.FloatTo(target, () => target.color.a, v => target.color = new Color(target.color.r, target.color.g, target.color.b, v), endValue, duration);
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return TweenManager.FloatTo(target, () => target.color.a, v => target.color = new Color(target.color.r, target.color.g, target.color.b, v), endValue, duration);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return TweenManager.ColorTo(target, () => target.color, v => target.color = v, endValue, duration);
        }

        // Types the text in: the first part of endValue in proportion to the progress.
        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            return TweenManager.Custom(target, duration, relative => v => target.text = endValue.Substring(0, (int)Math.Round(endValue.Length * Mathf.Clamp01(v))));
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Vector2To(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.FloatTo(target, () => target.anchoredPosition.x, v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.FloatTo(target, () => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Vector2To(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.FloatTo(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration);
        }
    }
}
