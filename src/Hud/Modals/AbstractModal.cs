/*
 * Base behaviour for modal dialogs. Awake hides Content, and Show raises the overlay chosen by
 * OverlayType, plays an optional open sound and activates the object and its Content. Hide plays
 * the close sound and defers teardown to DestroyLate, which the board-cleared event also triggers
 * while the modal is enabled. DestroyLate hides Content, removes the matching overlay and destroys
 * the object. The three escape queries all read Content's active flag, so they hold only while the
 * modal is shown.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

namespace Game.Hud.Modals
{
    public abstract class AbstractModal : MonoBehaviour
    {
        public GameObject Content;
        public EventReference OpenSound, CloseSound;
        public OverlayController.OverlayType OverlayType;
        public bool PreventsEscape = false;
        public bool ClosableWithEscape = false;
        public bool MultipleInstancesPossible = false;

        protected virtual void Awake()
        {
            // Starting hidden makes IsShown, IsBlockingEscape and CanBeClosedWithEscape report
            // false until Show runs.
            Content.SetActive(false);
        }

        protected virtual void OnEnable()
        {
            Context.Ctx.Deps.EventManager.BoardCleared += BoardCleared;
        }

        protected virtual void OnDisable()
        {
            Context.Ctx.Deps.EventManager.BoardCleared -= BoardCleared;
        }

        protected virtual void BoardCleared()
        {
            StartCoroutine(DestroyLate());
        }

        public virtual void Show()
        {
            // Overlay types other than Fade and Blur add no overlay; DestroyLate repeats this
            // switch so that every overlay shown here is hidden there.
            switch (OverlayType)
            {
                case OverlayController.OverlayType.Fade:
                    Context.Ctx.Deps.OverlayController.ShowOverlay();
                    break;
                case OverlayController.OverlayType.Blur:
                    Context.Ctx.Deps.OverlayController.ShowBlurOverlay();
                    break;
            }

            if (!OpenSound.IsNull)
            {
                RuntimeManager.PlayOneShot(OpenSound);
            }
            
            gameObject.SetActive(true);   
            Content.SetActive(true);
        }
        
        public virtual void Hide()
        {
            RuntimeManager.PlayOneShot(CloseSound);
            StartCoroutine(DestroyLate());
        }

        public IEnumerator DestroyLate()
        {
            // Deferring to the end of the frame lets the rest of the current frame, such as the
            // click handler that called Hide, finish before Content is hidden and the object is
            // destroyed.
            yield return new WaitForEndOfFrame();
            
            Content.SetActive(false);

            switch (OverlayType)
            {
                case OverlayController.OverlayType.Fade:
                    Context.Ctx.Deps.OverlayController.HideOverlay();
                    break;
                case OverlayController.OverlayType.Blur:
                    Context.Ctx.Deps.OverlayController.HideBlurOverlay();
                    break;
            }

            // Content was deactivated just above, so this destroys the object unless Content was
            // active again by this point.
            if (!IsShown())
            {
                Destroy(gameObject);
            }
        }

        public bool IsBlockingEscape()
        {
            return Content.activeSelf && PreventsEscape;
        }

        public bool IsShown()
        {
            return Content.activeSelf;
        }
        
        public bool CanBeClosedWithEscape()
        {
            return Content.activeSelf && ClosableWithEscape;
        }
    }
}
