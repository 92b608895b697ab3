/*
 * Passes the event system's begin-drag, drag and end-drag calls on this object to public delegate
 * fields. A field left unset turns its call into a no-op, so a listener can take any subset of the
 * three.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mivorio
{
    /// <summary>
    /// Passes a drag of this object on to whoever set the events.
    /// </summary>
    public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// These are plain fields, not events, so assigning one replaces any earlier listener
        /// instead of adding to it.
        /// </summary>
        public Action<PointerEventData> OnBeginDragEvent;
        public Action<PointerEventData> OnDragEvent;
        public Action<PointerEventData> OnEndDragEvent;

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (OnBeginDragEvent != null)
            {
                OnBeginDragEvent(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (OnDragEvent != null)
            {
                OnDragEvent(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (OnEndDragEvent != null)
            {
                OnEndDragEvent(eventData);
            }
        }
    }
}
