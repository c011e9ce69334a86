/*
 * Drives the on-board visual of a signal node: it places the signal, turns its sprite toward the
 * track it acts from, and picks sprite, material, glow and queue label from the signal's type,
 * state and the camera's detail level. Refresh is the central redraw. It runs on detail-level
 * changes, at the end of UpdateDirection, and from Update whenever the auto-route queue length or
 * perpetual-route status changes. Build and removal play tween sequences stored in
 * activeBuildAnimation, and removal defers the base Clear until its sequence finishes. Hovering
 * highlights the first queued route target and can request a manual route preview.
 */
using System;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;

namespace Game.Board
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class BoardSemaphore : BoardPoint
    {
        #pragma warning disable 1591

        /// <summary>
        /// Palette fetched in Awake; it supplies the allocated and occupied glow colors.
        /// </summary>
        private Colors colors;
        public GameObject RotationTarget;
        public SpriteRenderer SpriteRenderer;
        public SpriteRenderer Glow;
        public Light2D PointLight;
        public Sprite[] AutoSemaphoreSprite;
        public Sprite[] ShuntingSemaphoreSprite;
        public Sprite[] NotActingSemaphoreSprite;
        public Sprite[] ManualSemaphoreSprite;
        public TextMeshPro QueueLength;
        public TextMeshPro Perpetual;
        public GameObject ParticlesGameObject;
        public ParticleSystem NumberParticle;
        public Tooltip Tooltip;
        public StudioEventEmitter PathCreatedSound;
        public Material NormalMaterial;
        public Material ShineMaterial;
        public Material Lod2Mat;
        [SerializeField] public Semaphore Semaphore;
        /// <summary>
        /// Board-space position computed by InitSemaphore; GetPosition returns it rather than the
        /// live transform position.
        /// </summary>
        private Vector3 ScaledPoint { get; set; }
        protected override bool CanBeSelectedForDetail => true;
        /// <summary>
        /// Last queue value Update reacted to, with -1 standing for a perpetual auto route, so
        /// switching to or from one counts as a change even if the count is unchanged.
        /// </summary>
        private int displayedQueueLength;
        /// <summary>
        /// Current camera detail level. It indexes every sprite array, so each array needs an entry
        /// per reported level; level 2 selects the low-detail material and full scale.
        /// </summary>
        private int lodLevel;
        /// <summary>
        /// Sprite scale used below detail level 2; it halves only the width.
        /// </summary>
        private Vector3 halfScale = new Vector3(0.5f, 1f, 1f);
        private Highlighter highlight;
        public ParticleSystem BuildParticles;
        public BoxCollider2D Collider;
        public bool SuppressAnimations;
        /// <summary>
        /// Running build or removal sequence, reset to null by its OnComplete; UpdateDirection
        /// checks it before tweening rotation.
        /// </summary>
        private Sequence activeBuildAnimation;
        private Sequence activeRotationAnimation;

        /// <summary>
        /// Offsets for the queue label, perpetual marker and particles, one per 45-degree octant of
        /// the sprite rotation, chosen in UpdateDirection.
        /// </summary>
        private static readonly Vector2[] labelPositions =
        {
            new Vector2(22.9f, 28),
            new Vector2(38f, 6.31f),
            new Vector2(28.6f, 20.3f),
            new Vector2(-0.55f, 35.8f),
            new Vector2(-15, 28),
            new Vector2(-31.5f, -3.3f),
            new Vector2(31, -15.1f),
            new Vector2(37.59f, -3.3f)
        };

        protected override void Awake()
        {
            base.Awake();
            colors = MainControllerHolder.Current.GetColors();
        }

        public override Node GetNodeForVisualState() => Semaphore;

        protected override void OnEnable()
        {
            base.OnEnable();
            Ctx.Deps.EventManager.LodChanged += LodChanged;
            // Applying the current level right after subscribing also performs the first Refresh,
            // since Update only redraws on a queue change.
            LodChanged(MainControllerHolder.Current.GetBoardCamera().LodLevel);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Ctx.Deps.EventManager.LodChanged -= LodChanged;
        }

        private void OnDestroy()
        {
            activeBuildAnimation?.Kill();
        }

        private void LodChanged(int newLevel)
        {
            lodLevel = newLevel;
            Refresh();
        }

        private void Update()
        {
            if (Semaphore == null) return;
            // Redraws only when the compressed value changes, e.g. the queue going from 2 to 3 or
            // a perpetual route appearing (-1).
            if (displayedQueueLength == CompressedQueueLength()) return;

            Refresh();
            displayedQueueLength = CompressedQueueLength();

            int CompressedQueueLength()
            {
                if (Semaphore.PerpetualAutoRouteTo != null) return -1;
                return Semaphore.AutoRouteQueue.Count;
            }
        }

        public void UpdateDirection()
        {
            // Stays 0 when the signal neither acts from a connection nor has exactly one
            // connection; the two formulas below differ by 180 degrees for the same azimuth.
            var rotationAngle = 0f;
            if (Semaphore.ActingFrom != null)
                rotationAngle = 270 - Semaphore.ActingFrom.AzimuthFrom(Semaphore);
            else if (Semaphore.Connections.Count == 1)
            {
                var singleValueOrDefault = Semaphore.Connections.SingleOrDefault();
                if (singleValueOrDefault != null)
                    rotationAngle = 90 - singleValueOrDefault.AzimuthFrom(Semaphore);
            }

            Quaternion newRotation = Quaternion.Euler(new Vector3(0f, 0f, rotationAngle));
            
            // During the build sequence the rotation is set directly, so punch tweens don't
            // overlap the build's scale and move tweens.
            if (activeBuildAnimation != null && activeBuildAnimation.IsPlaying())
            {
                RotationTarget.transform.rotation = newRotation;
            }
            else
            {
                // Finishing earlier tweens first settles scale, position and rotation, so the new
                // punch starts from rest and the comparison below sees the final rotation.
                activeRotationAnimation?.Complete();
                RotationTarget.transform.DOComplete();
                if (RotationTarget.transform.rotation != newRotation)
                {
                    activeRotationAnimation = DOTween.Sequence()
                        .Join(RotationTarget.transform.DOPunchScale(RotationTarget.transform.localScale * 0.4f, 0.2f, 2)
                            .SetEase(Ease.OutQuint))
                        .Join(RotationTarget.transform.DOPunchPosition(Vector3.up * 20, 0.2f, 2)
                            .SetEase(Ease.OutQuint))
                        .Join(RotationTarget.transform.DORotate(newRotation.eulerAngles, 0.2f))
                        .OnKill(() => { activeRotationAnimation = null; }).Play();
                }
            }

            var glowTransform = Glow.transform;
            var glowPosition = glowTransform.localPosition;
            // Auto signals place the glow at a different horizontal offset than other types.
            glowPosition = new Vector3(Semaphore.Type == Semaphore.SemaphoreType.Auto ? -24.6f : -22.4f,
                glowPosition.y, glowPosition.z);
            glowTransform.localPosition = glowPosition;

            // Maps the angle to an octant: 90 degrees gives (450/360)*8 = 10, and 10 mod 8 = 2; 0
            // degrees gives 8 mod 8 = 0.
            int n = (int) (Math.Truncate((rotationAngle + 360) / 360 * 8) % 8);
            var positionToSet = new Vector3(labelPositions[n].x, labelPositions[n].y, 0f);
            Perpetual.transform.localPosition = positionToSet;
            QueueLength.transform.localPosition = positionToSet;
            ParticlesGameObject.transform.localPosition = positionToSet;

            // Octants 4 and 5 (180 up to 270 degrees) have negative x offsets, so their text is
            // right-aligned to extend away from the sprite.
            QueueLength.alignment = n == 4 || n == 5 ? TextAlignmentOptions.BottomRight : TextAlignmentOptions.BottomLeft;
            Perpetual.alignment = n == 4 || n == 5 ? TextAlignmentOptions.BottomRight : TextAlignmentOptions.BottomLeft;

            Refresh();
        }

        public void InitSemaphore(Vector2 point)
        {
            ScaledPoint = GameBoard.ScalePoint(point);
            transform.position = ScaledPoint;
            
            if (SuppressAnimations) return;
            
            // Completing with callbacks applies the old sequence's end state and runs its
            // OnComplete before the new one is stored.
            activeBuildAnimation?.Complete(true);
            // Target scale and height are read when the sequence is built, before its zero-length
            // tweens run. The signal therefore snaps 50 units up at double size and eases back in
            // 0.1 s. The Join after AppendCallback starts the punch as the particles fire.
            activeBuildAnimation = DOTween.Sequence()
                .Join(DOTween.Sequence()
                    .Join(RotationTarget.transform.DOLocalMoveY(RotationTarget.transform.localPosition.y + 50, 0f))
                    .Join(RotationTarget.transform.DOScale(new Vector3(RotationTarget.transform.localScale.x * 2,
                            RotationTarget.transform.localScale.y * 2,
                            RotationTarget.transform.localScale.z * 2), 0f)))
                .Join(RotationTarget.transform
                    .DOScale(RotationTarget.transform.localScale, 0.1f)
                    .SetEase(Ease.OutQuint))
                .Join(RotationTarget.transform
                    .DOLocalMoveY(RotationTarget.transform.localPosition.y, 0.1f)
                    .SetEase(Ease.OutQuint))
                .AppendCallback(() => BuildParticles.Play())
                .Join(RotationTarget.transform
                    .DOPunchScale(new Vector3(RotationTarget.transform.localScale.x * 0.2f,
                        RotationTarget.transform.localScale.y * 0.2f,
                        RotationTarget.transform.localScale.z * 0.2f), 0.2f, 2)
                    .SetEase(Ease.OutCirc))
                .OnComplete(() => { activeBuildAnimation = null; })
                .Play();
        }

        public override void Clear()
        {
            if (SuppressAnimations)
            {
                base.Clear();
                return;
            }
            
            // Disabling the collider stops pointer events while the removal plays.
            Collider.enabled = false;
            BuildParticles.Play();
            activeBuildAnimation?.Complete(true);
            // The sprite punches and rises 50 units, and after a 0.1 s delay doubles in size.
            // base.Clear runs only on completion.
            activeBuildAnimation = DOTween.Sequence()
                .Join(RotationTarget.transform
                    .DOPunchScale(new Vector3(RotationTarget.transform.localScale.x * 0.2f,
                        RotationTarget.transform.localScale.y * 0.2f,
                        RotationTarget.transform.localScale.z * 0.2f), 0.2f, 2)
                    .SetEase(Ease.OutQuint))
                .Join(RotationTarget.transform.DOScale(RotationTarget.transform.localScale * 2, 0.1f)
                    .SetEase(Ease.InSine).SetDelay(0.1f))
                .Join(RotationTarget.transform.DOLocalMoveY(RotationTarget.transform.localPosition.y + 50, 0.1f)
                    .SetEase(Ease.InSine))
                .OnComplete(() =>
                {
                    activeBuildAnimation = null;
                    base.Clear();
                })
                .Play();
        }

        public override void Refresh()
        {
            base.Refresh();
            // Hidden state or a missing semaphore turns off sprite, glow and both labels.
            if (State == VisualState.Hidden || Semaphore == null)
            {
                SpriteRenderer.enabled = false;
                Glow.gameObject.SetActive(false);
                QueueLength.gameObject.SetActive(false);
                Perpetual.gameObject.SetActive(false);
                return;
            }

            // Glow only for active, acting, non-shunting signals at detail level 0.
            Glow.gameObject.SetActive(Semaphore.Active &&
                                      Semaphore.IsActing &&
                                      lodLevel < 1 &&
                                      Semaphore.Type != Semaphore.SemaphoreType.Shunting);

            var glowColor = DetermineGlowColor();
            Glow.color = glowColor;
            PointLight.color = glowColor;

            SpriteRenderer.enabled = true;
            SpriteRenderer.color = lodLevel == 2 ? CurrentColor + Colors.Lod2Adjustment : CurrentColor;
            // Below level 2, the shine material marks any color other than the default.
            SpriteRenderer.material = lodLevel == 2 ? Lod2Mat : CurrentColor == Colors.DefaultColor ? NormalMaterial : ShineMaterial;
            SpriteRenderer.transform.localScale = lodLevel == 2 ? Vector3.one : halfScale;
            Tooltip.enabled = !Semaphore.IsActing;

            // Non-acting signals share one sprite; acting types other than Auto and Shunting use
            // the manual sprite.
            if (!Semaphore.IsActing) SpriteRenderer.sprite = NotActingSemaphoreSprite[lodLevel];
            else
                switch (Semaphore.Type)
                {
                    case Semaphore.SemaphoreType.Auto:
                    {
                        SpriteRenderer.sprite = AutoSemaphoreSprite[lodLevel];
                        break;
                    }
                    case Semaphore.SemaphoreType.Shunting:
                    {
                        SpriteRenderer.sprite = ShuntingSemaphoreSprite[lodLevel];
                        break;
                    }
                    default:
                    {
                        SpriteRenderer.sprite = ManualSemaphoreSprite[lodLevel];
                        break;
                    }
                }

            if (Semaphore.PerpetualAutoRouteTo == null)
            {
                // An empty queue shows nothing and counts above three collapse, e.g. 5 queued
                // routes display "3+".
                QueueLength.text = Semaphore.AutoRouteQueue.Count switch
                {
                    0 => "",
                    1 or 2 or 3 => Semaphore.AutoRouteQueue.Count.ToString(),
                    _ => "3+"
                };

                QueueLength.gameObject.SetActive(true);
                Perpetual.gameObject.SetActive(false);
            }
            else
            {
                QueueLength.gameObject.SetActive(false);
                Perpetual.gameObject.SetActive(true);
            }

            SetQueueNumber();
        }

        /// <summary>
        /// Repeats Refresh's label update without redrawing the sprite, for UpdateQueueNumber.
        /// </summary>
        private void SetQueueNumber()
        {
            if (Semaphore.PerpetualAutoRouteTo == null)
            {
                QueueLength.text = Semaphore.AutoRouteQueue.Count switch
                {
                    0 => "",
                    1 or 2 or 3 => Semaphore.AutoRouteQueue.Count.ToString(),
                    _ => "3+"
                };

                QueueLength.gameObject.SetActive(true);
                Perpetual.gameObject.SetActive(false);
            }
            else
            {
                QueueLength.gameObject.SetActive(false);
                Perpetual.gameObject.SetActive(true);
            }
        }

        public void UpdateQueueNumber()
        {
            SetQueueNumber();
            LabelAnimation();
        }

        public void LabelAnimation()
        {
            // Stopping before playing restarts the burst even if one is still running.
            NumberParticle.Stop();
            NumberParticle.Play();
        }

        public override Vector3 GetPosition() => ScaledPoint;

        public override Bounds GetBounds() => SpriteRenderer.bounds;

        private Color DetermineGlowColor()
        {
            // Every state other than Allocated uses the occupied color.
            if (Semaphore.AllocationState == Node.State.Allocated)
                return colors.AllocatedColor;
            return colors.OccupiedColor;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            // Clearing the old highlight first keeps at most one highlight per semaphore.
            if (highlight != null) highlight.Clear();
            if (Semaphore.AutoRouteQueue.Count > 0)
                highlight = Ctx.Deps.HighlightController.Highlight(Semaphore.AutoRouteQueue.First().GetBoardNode().GetBounds());
            
            if (Ctx.Deps.CurrentMode != GameMode.Editor &&
                Semaphore.Type == Semaphore.SemaphoreType.Manual &&
                Ctx.Deps.InterfaceController.ManualSignalRoutePreview)
                Ctx.Deps.GameControllers.ManualRoutingController.SignalSelectedForRoutePreview(Semaphore);
            
            PunchScale();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            
            if (Ctx.Deps.CurrentMode != GameMode.Editor &&
                Semaphore.Type == Semaphore.SemaphoreType.Manual && 
                Ctx.Deps.GameControllers.ManualRoutingController.SemaphoreSelectedForRoutePreview)
                Ctx.Deps.GameControllers.ManualRoutingController.ClearSelection();
            
            if (highlight != null)
            {
                Ctx.Deps.HighlightController.ClearHighlight(highlight);
                highlight = null;
            }
        }

        public void AutoRouteDone(Connection destination)
        {
            PathCreatedSound.Play();
        }
    }
}
