/*
 * Adds a long press to the UI button. A press records the unscaled time, and Update raises
 * onLongClick once after a second of holding while the button is interactable. Releasing the
 * pointer or leaving the button before then cancels the hold. The click that ends a long press is
 * swallowed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// A Button that also tells a long press: held for LongClickTime, it raises onLongClick once,
    /// and the release after it is not a click.
    /// </summary>
    public class ButtonEx : Button
    {
        private const float LongClickTime = 1f;

        private bool _isPressed;
        private bool _isLongClicked;
        private float _pressTime;

        public UnityEvent onLongClick { get; set; } = new UnityEvent();

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            _isPressed = true;
            // Cleared on every press, so a normal click works again after an earlier long press.
            _isLongClicked = false;
            // Unscaled time, so a hold still counts while Time.timeScale is 0.
            _pressTime = Time.unscaledTime;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            _isPressed = false;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            _isPressed = false;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // This stays true until the next press, so the click on release after a long press is
            // dropped.
            if (_isLongClicked)
            {
                return;
            }
            base.OnPointerClick(eventData);
        }

        private void Update()
        {
            if (_isPressed && !_isLongClicked && Time.unscaledTime - _pressTime >= LongClickTime && IsInteractable())
            {
                _isLongClicked = true;
                onLongClick.Invoke();
            }
        }
    }
}
