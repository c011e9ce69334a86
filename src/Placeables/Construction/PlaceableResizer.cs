/*
 * Drag handle on one side or corner of a Target sprite that resizes it. PivotPoint selects which
 * axes the handle affects and in which direction. The size changes by twice the pointer's movement
 * along those axes. Each frame the handle shifts by half the size change, so it follows the
 * target's edge. Resizing stays true during a drag so the owning board object keeps the handle
 * shown.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Placeables.Construction
{
    public class PlaceableResizer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler,
        IDragHandler, IEndDragHandler
    {
        public SpriteRenderer Target;
        public Vector2 PivotPoint;
        public Vector2 MinSize;

        [HideInInspector] public bool Resizing;

        private Camera mainCamera;
        private SpriteRenderer spriteRenderer;

        private Plane dragPlane;
        private Vector3 offset;
        private Vector2 originalSize;
        private Vector2 initialSize;
        private Vector3 initialPosition;
        private Vector2 newSize;

        private void Awake()
        {
            mainCamera = Ctx.Deps.MainCamera;
            // The size and local position at Awake are the baseline that Update measures from.
            initialSize = Target.size;
            initialPosition = transform.localPosition;
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
            // Example: with PivotPoint (1,0) and the target grown from 2x2 to 4x2, (1,0)*(2,0)/2
            // moves the handle 1 unit right of its initial position.
            transform.localPosition = initialPosition + (Vector3)(PivotPoint * (Target.size - initialSize) / 2);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            spriteRenderer.color = Ctx.Deps.Colors.HighlightedColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            spriteRenderer.color = Ctx.Deps.Colors.UiSecondaryColor;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragPlane = new Plane(mainCamera.transform.forward,
                transform.position);
            Ray camRay = mainCamera.ScreenPointToRay(Ctx.Deps.InputController.GetInteractionPosition());
            Ctx.Deps.CameraController.DisablePanning();
            Resizing = true;

            dragPlane.Raycast(camRay, out float hit);
            // The pointer's world point at drag start; later movement is measured from here.
            offset = camRay.GetPoint(hit);
            originalSize = Target.size;
        }

        public void OnDrag(PointerEventData eventData)
        {
            Ray camRay = mainCamera.ScreenPointToRay(Ctx.Deps.InputController.GetInteractionPosition());
            dragPlane.Raycast(camRay, out float hit);
            if (Ctx.Deps.PlaceableController.IsAlignToGridPressed())
            {
                // With the grid modifier held, the pointer displacement itself is snapped before
                // it is scaled.
                newSize = (Vector2)Board.GameBoard.AlignToGrid(camRay.GetPoint(hit) - offset) * 2 * PivotPoint +
                          originalSize;
            }
            else
            {
                // Example: PivotPoint (1,0), originalSize (2,2), pointer moved 0.5 right gives
                // (0.5,0)*2*(1,0) = (1,0), so the new size is (3,2). A negative component makes
                // movement in that axis's negative direction grow the target.
                newSize = (Vector2)(camRay.GetPoint(hit) - offset) * 2 * PivotPoint + originalSize;
            }

            // Each axis is clamped to MinSize separately, so dragging past the opposite side stops
            // at the minimum.
            if (newSize.x < MinSize.x)
            {
                newSize = new Vector2(MinSize.x, newSize.y);
            }

            if (newSize.y < MinSize.y)
            {
                newSize = new Vector2(newSize.x, MinSize.y);
            }

            Target.size = newSize;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Resizing = false;
            Ctx.Deps.CameraController.EnablePanning();
        }
    }
}
