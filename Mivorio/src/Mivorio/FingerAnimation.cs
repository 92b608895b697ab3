using DG.Tweening;
using UnityEngine;

namespace Mivorio
{
    /// <summary>
    /// Plays the pointing finger of the tutorial and the hints: a click presses once, a tap
    /// pokes down and back, a long tap presses and holds. The tweens target the finger, so
    /// DOTween.IsTweening(finger) is true while it plays.
    /// </summary>
    public static class FingerAnimation
    {
        private const float PressScale = 0.8f;
        private const float PressTime = 0.15f;
        private const float TapDistance = 20f;

        /// <summary>
        /// offset is the finger's position; rotateVertical turns it upside down, for a finger
        /// placed above its target. repeatCount -1 repeats until HideFinger.
        /// </summary>
        public static void SetFinger(RectTransform finger, FingerTweenType type, Vector2? offset = null, bool rotateVertical = false, int repeatCount = -1)
        {
            finger.DOKill();
            finger.gameObject.SetActive(true);
            var position = offset ?? Vector2.zero;
            finger.anchoredPosition = position;
            finger.localRotation = rotateVertical ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity;
            finger.localScale = Vector3.one;

            var sequence = DOTween.Sequence().SetTarget(finger);
            switch (type)
            {
                case FingerTweenType.Click:
                    sequence.Append(finger.DOScale(PressScale, PressTime))
                        .Append(finger.DOScale(1f, PressTime))
                        .AppendInterval(0.5f);
                    break;
                case FingerTweenType.Tap:
                    var down = rotateVertical ? TapDistance : -TapDistance;
                    sequence.Append(finger.DOAnchorPos(position + new Vector2(0f, down), PressTime))
                        .Append(finger.DOAnchorPos(position, PressTime))
                        .AppendInterval(0.3f);
                    break;
                case FingerTweenType.LongTap:
                    sequence.Append(finger.DOScale(PressScale, PressTime))
                        .AppendInterval(1f)
                        .Append(finger.DOScale(1f, PressTime))
                        .AppendInterval(0.5f);
                    break;
            }
            sequence.SetLoops(repeatCount);
        }

        public static void HideFinger(RectTransform finger)
        {
            finger.DOKill();
            finger.gameObject.SetActive(false);
        }
    }
}
