using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mivorio
{
    /// <summary>
    /// Passes this object's pointer down and up on to whoever set the events.
    /// </summary>
    public class PointerHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Action<PointerEventData> OnPointerDownEvent;
        public Action<PointerEventData> OnPointerUpEvent;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (OnPointerDownEvent != null)
            {
                OnPointerDownEvent(eventData);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (OnPointerUpEvent != null)
            {
                OnPointerUpEvent(eventData);
            }
        }
    }
}
