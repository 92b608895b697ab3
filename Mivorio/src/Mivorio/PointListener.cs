using UnityEngine;
using UnityEngine.EventSystems;

namespace Mivorio
{
    /// <summary>
    /// Tells whether the pointer is held down on this object.
    /// </summary>
    public class PointListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool IsPressed { get; private set; }

        public void OnPointerDown(PointerEventData eventData)
        {
            IsPressed = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            IsPressed = false;
        }
    }
}
