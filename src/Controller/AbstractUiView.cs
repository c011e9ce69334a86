/*
 * Base for UI views whose visibility comes from their own Canvas being enabled or, without a
 * Canvas, from the GameObject being active. Show and Hide switch that state and make sure OnShow
 * or OnHide runs once per change, whether Unity's OnEnable/OnDisable triggers it or the call does
 * directly. IsShown also requires every ancestor view to be shown, and Update forwards to
 * OnUiUpdate only then. Awake resolves the canvas, group and parent view that the other methods
 * read.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Controller
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class AbstractUiView : AbstractController
    {
        /// <summary>
        /// When set and no Canvas exists, Awake adds a disabled Canvas with a GraphicRaycaster, so
        /// the view starts hidden and is toggled through the canvas instead of SetActive.
        /// </summary>
        public bool ControlVisibilityByCanvas = false;

        [HideInInspector] public Canvas Canvas;
        [HideInInspector] public CanvasGroup CanvasGroup;
        [HideInInspector] public RectTransform RectTransform;

        private AbstractUiView parent = null;

        /// <summary>
        /// Null until Awake; IsShownSelf then falls back to activeSelf.
        /// </summary>
        private bool? hasOwnCanvas;
        // Set when OnEnable/OnDisable ran OnShow/OnHide; views that declare their own
        // OnEnable/OnDisable never set them.
        private bool shownByEnable;
        private bool hiddenByDisable;

        protected override void Awake()
        {
            base.Awake();

            Canvas = GetComponent<Canvas>();
            CanvasGroup = GetComponent<CanvasGroup>();

            if (ControlVisibilityByCanvas && Canvas == null)
            {
                Canvas = gameObject.AddComponent<Canvas>();
                Canvas.enabled = false;
                Canvas.additionalShaderChannels = AdditionalCanvasShaderChannels.TexCoord1 |
                                                  AdditionalCanvasShaderChannels.Normal |
                                                  AdditionalCanvasShaderChannels.Tangent;
                gameObject.AddComponent<GraphicRaycaster>();
            }

            hasOwnCanvas = Canvas != null;
            // Raycast blocking follows the canvas state so a hidden canvas view does not catch
            // clicks; Show and Hide keep the two in step.
            if ((hasOwnCanvas == true) && (CanvasGroup == null))
            {
                CanvasGroup = gameObject.AddComponent<CanvasGroup>();
                CanvasGroup.blocksRaycasts = Canvas.enabled;
            }

            if (transform.parent != null)
            {
                // Starts from the parent transform so the view does not find itself;
                // GetComponentInParent includes that parent object.
                parent = transform.parent.GetComponentInParent<AbstractUiView>();
            }

            RectTransform = transform as RectTransform;
        }

        protected void Update()
        {
            if (!IsShown())
            {
                return;
            }

            OnUiUpdate();
        }

        protected virtual void OnEnable()
        {
            // Fires OnShow only when the whole ancestor chain is shown; OnDisable calls OnHide
            // unconditionally.
            if (IsShown())
            {
                shownByEnable = true;
                OnShow();
            }
        }

        protected virtual void OnDisable()
        {
            hiddenByDisable = true;
            OnHide();
        }

        protected virtual void OnUiUpdate()
        {
        }

        protected virtual void OnShow()
        {
        }

        protected virtual void OnHide()
        {
        }

        public void Show()
        {
            if (IsShownSelf())
            {
                return;
            }

            if (hasOwnCanvas == true)
            {
                if (CanvasGroup != null)
                {
                    CanvasGroup.blocksRaycasts = true;
                }
                Canvas.enabled = true;
            }
            else
            {
                // Reset first because SetActive(true) runs OnEnable synchronously; a stale true
                // from an earlier enable would otherwise skip OnShow.
                shownByEnable = false;
                gameObject.SetActive(true);
                if (shownByEnable)
                {
                    // OnEnable has already called OnShow.
                    return;
                }
            }

            // Reached when SetActive did not trigger OnShow, for example when an inactive ancestor
            // kept OnEnable from running, or when the canvas path was taken on an inactive object.
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning($"Game Object {string.Join("/" , gameObject.GetComponentsInParent<Transform>().Select(t => t.name).Reverse().ToArray())} Show() called but not active in hierarchy. OnShow will not be called", gameObject);
                return;
            }

            // OnShow is deferred by one frame through the coroutine, whereas Hide calls OnHide
            // immediately.
            StartCoroutine(OnShowLate());
        }

        IEnumerator OnShowLate()
        {
            yield return null;
            OnShow();
        }

        public void Hide()
        {
            if (!IsShownSelf())
            {
                return;
            }

            if (hasOwnCanvas == true)
            {
                Canvas.enabled = false;
                if (CanvasGroup != null)
                {
                    CanvasGroup.blocksRaycasts = false;
                }
            }
            else
            {
                // Mirrors Show: SetActive(false) runs OnDisable synchronously, which calls OnHide
                // and sets the flag.
                hiddenByDisable = false;
                gameObject.SetActive(false);
                if (hiddenByDisable)
                {
                    // OnDisable has already called OnHide.
                    return;
                }
            }

            OnHide();
        }

        public void ToggleVisibility()
        {
            // Checks the full chain here, while Show and Hide check only the view itself. With a
            // hidden ancestor, this calls Show, which returns at once because the view itself is
            // already shown.
            if (IsShown())
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        public bool IsShown()
        {
            return IsShownSelf() && (!parent.NotNull() || parent.IsShown());
        }

        public bool IsShownSelf()
        {
            if (hasOwnCanvas == true)
            {
                return Canvas.enabled;
            }
            else
            {
                return gameObject.activeSelf;
            }
        }
    }
}
