/*
 * Board component of the rectangle item that shows its editing handles only in build mode. Refresh
 * toggles the mover with the placeable's build mode. The resizers appear on pointer enter in build
 * mode and hide on exit, except one that is being dragged.
 */
using Game.Placeables.Construction;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Placeables.Items
{
    public class BoardRectanglePlaceable : BoardPlaceable, IPointerEnterHandler, IPointerExitHandler
    {
        private AddressablePlaceable placeable;
        private PlaceableMover mover;
        private PlaceableResizer[] resizers;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws for a placeable that is not an AddressablePlaceable. Refresh and the
            // pointer handlers read this field.
            this.placeable = (AddressablePlaceable)placeable;
        }

        private void Awake()
        {
            mover = GetComponentInChildren<PlaceableMover>();
            resizers = GetComponentsInChildren<PlaceableResizer>();
        }

        public override void Refresh()
        {
            if (placeable.InBuildMode)
            {
                mover.gameObject.SetActive(true);
            }
            else
            {
                mover.gameObject.SetActive(false);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!placeable.InBuildMode) return;

            foreach (PlaceableResizer resizer in resizers)
                resizer.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            foreach (PlaceableResizer resizer in resizers)
            {
                // A resizer being dragged stays visible, so the pointer can leave the rectangle
                // mid-resize without losing the handle.
                if (!resizer.Resizing)
                {
                    resizer.gameObject.SetActive(false);
                }
            }
        }
    }
}
