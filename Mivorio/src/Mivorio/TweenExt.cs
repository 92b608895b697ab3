using DG.Tweening;
using UnityEngine;

namespace Mivorio
{
    public static class TweenExt
    {
        /// <summary>
        /// Grows the transform from nothing back to its current scale. The tween's target is the
        /// transform, so DOTween.IsTweening(transform) is true while it plays.
        /// </summary>
        public static Tween PlayZoomIn(this Transform transform)
        {
            var scale = transform.localScale;
            transform.localScale = Vector3.zero;
            return transform.DOScale(scale, 0.3f).SetEase(Ease.OutBack);
        }
    }
}
