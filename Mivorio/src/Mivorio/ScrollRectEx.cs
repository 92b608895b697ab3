using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// A ScrollRect whose dragging can be switched off, e.g. while a tutorial points into it.
    /// </summary>
    public class ScrollRectEx : ScrollRect
    {
        public bool IsScrollEnabled { get; set; } = true;

        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (IsScrollEnabled)
            {
                base.OnBeginDrag(eventData);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (IsScrollEnabled)
            {
                base.OnDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (IsScrollEnabled)
            {
                base.OnEndDrag(eventData);
            }
        }
    }
}
