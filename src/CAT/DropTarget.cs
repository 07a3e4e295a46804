/*
 * Fires "OnDrop" with the dragged object when a drop lands on this UI element.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace EldeVia.CAT
{
    public class DropTarget : CATEventManager, IDropHandler
    {
        #region IDropHandler implementation

        public void OnDrop(PointerEventData eventData)
        {
            // The drop counts only if the current mouse position lies inside this element's rect.
            if (RectTransformUtility.RectangleContainsScreenPoint(this.transform as RectTransform, Input.mousePosition))
            {
                FireEvent("OnDrop", eventData.pointerDrag);
            }
        }

        #endregion
    }
}
