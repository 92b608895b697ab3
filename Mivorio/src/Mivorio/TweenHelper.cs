using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Mivorio
{
    /// <summary>
    /// The show, hide and punch effects the UI shares, played on a transform's scale. A transform
    /// counts as hidden from the moment a hide is played on it until a show is played, so IsHide
    /// is already true while the hide is running.
    /// </summary>
    public static class TweenHelper
    {
        private const float ShowTime = 0.3f;
        private const float HideTime = 0.2f;
        private const float FlipTime = 0.15f;
        private const float MagPunchTime = 0.5f;

        private static readonly HashSet<Transform> _hiddenSet = new HashSet<Transform>();

        /// <summary>
        /// Grows the transform to full size; immediate sets it there at once and gives no tween.
        /// </summary>
        public static Tween PlayShow(Transform tf, bool immediate = false)
        {
            return PlayScale(tf, Vector3.one, true, immediate, Ease.OutBack);
        }

        /// <summary>
        /// Shrinks the transform to nothing; immediate sets it there at once and gives no tween.
        /// </summary>
        public static Tween PlayHide(Transform tf, bool immediate = false)
        {
            return PlayScale(tf, Vector3.zero, false, immediate, Ease.InCubic);
        }

        /// <summary>
        /// Like PlayShow, along one axis: the width when horizontal, else the height.
        /// </summary>
        public static Tween PlayShowAxis(Transform tf, bool horizontal, bool immediate)
        {
            return PlayScale(tf, horizontal ? new Vector3(1f, tf.localScale.y, 1f) : new Vector3(tf.localScale.x, 1f, 1f), true, immediate, Ease.OutBack);
        }

        public static Tween PlayHideAxis(Transform tf, bool horizontal, bool immediate)
        {
            return PlayScale(tf, horizontal ? new Vector3(0f, tf.localScale.y, 1f) : new Vector3(tf.localScale.x, 0f, 1f), false, immediate, Ease.InCubic);
        }

        public static bool IsShow(Transform tf)
        {
            return !_hiddenSet.Contains(tf);
        }

        public static bool IsHide(Transform tf)
        {
            return _hiddenSet.Contains(tf);
        }

        public static bool IsShowAxis(Transform tf)
        {
            return !_hiddenSet.Contains(tf);
        }

        public static bool IsHideAxis(Transform tf, bool horizontal)
        {
            return _hiddenSet.Contains(tf);
        }

        private static Tween PlayScale(Transform tf, Vector3 scale, bool show, bool immediate, Ease ease)
        {
            if (show)
            {
                _hiddenSet.Remove(tf);
            }
            else
            {
                _hiddenSet.Add(tf);
            }

            tf.DOKill();
            if (immediate)
            {
                tf.localScale = scale;
                return null;
            }
            return tf.DOScale(scale, show ? ShowTime : HideTime).SetEase(ease);
        }

        /// <summary>
        /// Turns a two-sided panel over: from folds away along the axis, then to unfolds in its
        /// place and from is left inactive.
        /// </summary>
        public static void PlayFlipPanel(GameObject from, GameObject to, bool horizontal = true, bool immediate = false)
        {
            var fromTf = from.transform;
            var toTf = to.transform;
            fromTf.DOKill(true);
            toTf.DOKill(true);
            if (immediate)
            {
                from.SetActive(false);
                to.SetActive(true);
                return;
            }

            var folded = horizontal ? new Vector3(0f, 1f, 1f) : new Vector3(1f, 0f, 1f);
            fromTf.DOScale(folded, FlipTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                from.SetActive(false);
                fromTf.localScale = Vector3.one;
                to.SetActive(true);
                toTf.localScale = folded;
                toTf.DOScale(Vector3.one, FlipTime).SetEase(Ease.Linear);
            });
        }

        /// <summary>
        /// A short swell of the whole transform, to draw the eye to it (e.g. a cost the player
        /// cannot pay).
        /// </summary>
        public static void PlayMagPunch(Transform tf)
        {
            tf.DOKill(true);
            tf.DOPunchScale(Vector3.one * 0.3f, MagPunchTime, 4, 0.5f);
        }

        /// <summary>
        /// Swings the scale by punch (negative presses it in) over duration and back.
        /// </summary>
        public static void PlayPunch(Transform tf, float punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            tf.DOKill(true);
            tf.DOPunchScale(Vector3.one * punch, duration, vibrato, elasticity);
        }
    }
}
