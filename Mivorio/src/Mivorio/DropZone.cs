using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mivorio
{
    /// <summary>
    /// Passes a dragged object's entering, leaving and dropping on this object on to whoever set
    /// the events; PointerEventData.pointerDrag is the dragged object.
    /// </summary>
    public class DropZone : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Action<PointerEventData> OnPointerEnterEvent;
        public Action<PointerEventData> OnPointerExitEvent;
        public Action<PointerEventData> OnDropEvent;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (OnPointerEnterEvent != null)
            {
                OnPointerEnterEvent(eventData);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (OnPointerExitEvent != null)
            {
                OnPointerExitEvent(eventData);
            }
        }

        public void OnDrop(PointerEventData eventData)
        {
            if (OnDropEvent != null)
            {
                OnDropEvent(eventData);
            }
        }
    }
}
