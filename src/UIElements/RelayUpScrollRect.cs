/*
 * Passes scroll-wheel input to the nearest enclosing ScrollRect so that nested views scroll their
 * parent; it scrolls itself only when it has no ancestor ScrollRect.
 */
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIElements
{
    public class RelayUpScrollRect : ScrollRect {
        public override void OnScroll(PointerEventData data) {
            var parentScroll = gameObject
                .GetComponentsInParent<ScrollRect>()
                .FirstOrDefault(c => c != this);
            if (parentScroll == null)
            {
                base.OnScroll(data);
                return;
            }
            
            parentScroll.OnScroll(data);
        }
    }
}
