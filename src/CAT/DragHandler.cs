using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    /// <summary>
    /// Drop targets only get the drop if this object stops blocking raycasts while dragged.
    /// </summary>
    public class DragHandler : CATEventManager, IDragHandler, IEndDragHandler, IBeginDragHandler
    {
        // The start position before this object was dragged.
        public Vector3 startPosition;
        // The start parent before this object was dragged.
        public Transform startParent;
        // Whether or not this object was successfully dropped.
        public bool successfulDrop;

        // The canvas group associated with this object.
        CanvasGroup canvasGroup;
        // The previous value of the blocksRaycasts variable in the canvasGroup when the object was being dragged.
        bool previousRaycastValue;

        protected override void Start()
        {
            // Looked up once, so a canvas group added later is never used.
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            FireEvent("OnBeginDrag", eventData);
            if (canvasGroup != null)
            {
                // Saved so the end of the drag restores the old setting rather than forcing it
                // true.
                previousRaycastValue = canvasGroup.blocksRaycasts;
                // Lets the pointer reach the object underneath, which a drop needs.
                canvasGroup.blocksRaycasts = false;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            FireEvent("OnDrag", eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            FireEvent("OnEndDrag", eventData);
            if (canvasGroup != null)
                canvasGroup.blocksRaycasts = previousRaycastValue;
        }
    }
}
