/*
 * Drag handle that moves a Target sprite across the board. Its own sprite shows only while the
 * pointer is over it. Each frame its sprite and box collider take the target's size, so the whole
 * target area can be grabbed. A drag disables camera panning, records the offset between target
 * and pointer on a plane facing the camera, and keeps that offset while moving, optionally
 * snapping to the grid.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Placeables.Construction
{
    public class PlaceableMover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler,
        IEndDragHandler
    {
        public SpriteRenderer Target;
        private SpriteRenderer spriteRenderer;
        private BoxCollider2D boxCollider2D;

        private Camera mainCamera;

        private Plane dragPlane;
        private Vector3 offset;

        private readonly Vector2 sizeOffset = new(20, 20);

        private void Awake()
        {
            mainCamera = Ctx.Deps.MainCamera;
            spriteRenderer = GetComponent<SpriteRenderer>();
            boxCollider2D = GetComponent<BoxCollider2D>();
            spriteRenderer.enabled = false;
        }

        private void Update()
        {
            // Chained assignment: Target.size goes to the sprite renderer, then the same value to
            // the collider.
            boxCollider2D.size = spriteRenderer.size = Target.size;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            spriteRenderer.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            spriteRenderer.enabled = false;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            Ctx.Deps.CameraController.DisablePanning();
            // The plane passes through the target and is perpendicular to the view, so camera rays
            // become world points at the target's depth.
            dragPlane = new Plane(mainCamera.transform.forward,
                Target.transform.position);
            var camRay = mainCamera.ScreenPointToRay(eventData.position);
            dragPlane.Raycast(camRay, out float hit);
            // Keeps the grab point fixed. With the target at (2,3) and the pointer at (1,1), the
            // offset is (1,2), so the target does not jump to the pointer.
            offset = Target.transform.position - camRay.GetPoint(hit);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Ray camRay = mainCamera.ScreenPointToRay(Ctx.Deps.InputController.GetInteractionPosition());
            dragPlane.Raycast(camRay, out float hit);

            if (Ctx.Deps.PlaceableController.IsAlignToGridPressed())
            {
                // The offset is added before snapping, so the target's own position, not the
                // pointer, lands on the grid.
                Target.transform.position = Board.GameBoard.AlignToGrid(camRay.GetPoint(hit) + offset);
            }
            else
            {
                Target.transform.position = camRay.GetPoint(hit) + offset;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Ctx.Deps.CameraController.EnablePanning();
        }
    }
}
