/*
 * Places and animates the board marker for a tunnel portal, orienting its sprite along the single
 * track that leads into the portal and forwarding pointer hover to the portal's tunnel so the
 * tunnel's connector and speed highlight show while the cursor is over it. Build mode is tracked
 * locally so hover does not hide a connector that build mode turned on, and so the click collider
 * can switch between a narrow build-mode box and its original size. Appear and remove animations
 * share one sequence field; a new one first completes the old one, and removal defers the base
 * clear until its animation ends.
 */
using System.Linq;
using DG.Tweening;
using Game.Hud;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Board
{
    public class BoardTunnelPortal : BoardPoint
    {
        public SpriteRenderer SpriteRenderer;
        
        public TunnelPortal TunnelPortal;
        public TitlePanel Tag;
        /// <summary>
        /// Grid coordinates given to InitBoardTunnelPortal; the world position is derived from them
        /// with GameBoard.ScalePoint.
        /// </summary>
        public Vector2 GridPoint;

        private BoxCollider2D tunnelCollider;
        
        /// <summary>
        /// Collider size captured in Start, used to restore the collider when build mode ends.
        /// </summary>
        private Vector2 initialTunnelColliderSize;

        private bool isBuildModeOn = false;

        public ParticleSystem BuildParticles;

        public BoxCollider2D Collider;

        /// <summary>
        /// At most one running sequence; each new animation completes the previous one first, so
        /// the transform starts from its final scale and position.
        /// </summary>
        private Sequence activeAnimation;

        protected override bool CanBeSelectedForDetail => true;

        protected override bool CanBeSelected => false;

        private void Start()
        {
            tunnelCollider = GetComponent<BoxCollider2D>();
            // The size is cached before any resize so that later mode switches have an original to
            // restore.
            initialTunnelColliderSize = tunnelCollider.size;

            SetColliderSize(isBuildModeOn);
        }
        
        public void InitBoardTunnelPortal(Vector2 point)
        {
            GridPoint = point;
            
            transform.position = GameBoard.ScalePoint(point);

            // Completing rather than killing forces a running sequence to its end values, so the
            // localScale and localPosition read below are the resting ones.
            activeAnimation?.Complete();
            // The arguments are read when the sequence is built: it jumps up 50 units at double
            // scale with zero duration, then eases back to the captured scale and height over
            // 0.1s, then plays particles with a 20% punch scale over 0.2s.
            activeAnimation = DOTween.Sequence()
                .Join(transform.DOLocalMoveY(transform.localPosition.y + 50, 0))
                .Join(transform.DOScale(new Vector3(transform.localScale.x * 2,
                    transform.localScale.y * 2, transform.localScale.z * 2), 0))
                .Append(transform.DOScale(transform.localScale, 0.1f).SetEase(Ease.InSine))
                .Join(transform.DOLocalMoveY(transform.localPosition.y, 0.1f).SetEase(Ease.InSine))
                .AppendCallback(BuildParticles.Play)
                .Join(transform.DOPunchScale(
                        new Vector3(transform.localScale.x * 0.2f, transform.localScale.y * 0.2f, transform.localScale.z * 0.2f), 0.2f, 2, 0f)
                    .SetEase(Ease.OutQuint)).OnComplete(() => { activeAnimation = null; } ).Play();
        }

        public void UpdateDirection()
        {
            // SingleOrDefault expects at most one Track among the connections; with none, or with
            // no portal, the sprite keeps its current rotation.
            var trackTowardsPortal = TunnelPortal?.Connections.OfType<Track>().SingleOrDefault();
            if (trackTowardsPortal == null)
            {
                return;
            }
            
            var trackAzimuth = trackTowardsPortal.AzimuthFrom(TunnelPortal);
            // Maps the track azimuth to a z rotation: an azimuth of 90 gives 180 degrees, and 180
            // gives 90 degrees.
            var rotation = 270 - trackAzimuth;
            SpriteRenderer.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotation));
            // Only azimuths below 180 flip the tag text by 180 degrees; no branch here resets it
            // for larger azimuths.
            if (trackAzimuth < 180)
            {
                Tag.InfoPanelText.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
            }
            Refresh();
        }
        
        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            Tag.OnPointerEnter();

            base.OnPointerEnter(eventData);
            if (TunnelPortal.Tunnel == null)
            {
                return;
            }

            // In build mode the connector is already shown by BuildModeOn, so hover leaves it
            // alone.
            if (!InBuildMode)
            {
                TunnelPortal.Tunnel.BoardTunnel.PortalsConnectorVisible = true;
            }

            // Only in the BySpeed state does hovering a portal show the tunnel's possible upgrade
            // and speed highlight.
            if (TunnelPortal.Tunnel.BoardTunnel.State == VisualState.BySpeed)
            {
                TunnelPortal.Tunnel.BoardTunnel.DisplayPossibleUpgrade();
                TunnelPortal.Tunnel.BoardTunnel.HighlightBySpeed();
            }
        }
        
        public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            Tag.OnPointerExit();

            base.OnPointerExit(eventData);
            if (TunnelPortal.Tunnel == null)
            {
                return;
            }
            
            // Build mode keeps the connector visible after the pointer leaves.
            if (!InBuildMode)
            {
                TunnelPortal.Tunnel.BoardTunnel.PortalsConnectorVisible = false;
            }
            
            // HighlightedBySpeed is returned to plain by-speed paint; in both speed states the
            // tunnel's tag is hidden.
            switch (TunnelPortal.Tunnel.BoardTunnel.State)
            {
                case VisualState.HighlightedBySpeed:
                    TunnelPortal.Tunnel.BoardTunnel.PaintBySpeed();
                    TunnelPortal.Tunnel.BoardTunnel.Tag.Hide();
                    break;
                case VisualState.BySpeed:
                    TunnelPortal.Tunnel.BoardTunnel.Tag.Hide();
                    break;
            }
        }

        public override Node GetNodeForVisualState()
        {
            return TunnelPortal;
        }
        
        public override void Refresh()
        {
            base.Refresh();
            
            // Hidden only disables the renderer; nothing in Refresh enables it again.
            if (State == VisualState.Hidden)
            {
                SpriteRenderer.enabled = false;
                return;
            }

            // While track speeds are shown, the portal takes the tunnel's current color so both
            // read as one object; with no tunnel the previous color stays.
            if (changingTrackSpeed || State == VisualState.BySpeed)
            {
                if (TunnelPortal.Tunnel != null)
                {
                    SpriteRenderer.color = TunnelPortal.Tunnel.BoardTunnel.CurrentColor;
                }
            }
            else
            {
                SpriteRenderer.color = CurrentColor;
            }
        }

        public override Vector3 GetPosition()
        {
            return transform.position;
        }

        public override Bounds GetBounds()
        {
            return SpriteRenderer.bounds;
        }

        public override void Clear()
        {
            // Turning the collider off first stops pointer events during the exit animation.
            Collider.enabled = false;
            
            BuildParticles.Play();

            activeAnimation?.Complete();
            // The reverse of the appear animation: a punch, then after 0.1s growing to double
            // scale while rising 50 units.
            activeAnimation = DOTween.Sequence()
                .Join(transform.DOPunchScale(
                        new Vector3(transform.localScale.x * 0.2f, transform.localScale.y * 0.2f, transform.localScale.z * 0.2f), 0.2f, 2, 0f)
                    .SetEase(Ease.OutQuint))
                .Join(transform.DOScale(transform.localScale * 2, 0.1f).SetEase(Ease.InSine).SetDelay(0.1f))
                .Join(transform.DOLocalMoveY(transform.localPosition.y + 50, 0.1f).SetEase(Ease.InSine))
                .OnComplete(() =>
                {
                    activeAnimation = null;
                    // base.Clear runs only when the animation finishes, so the object stays
                    // visible until then.
                    base.Clear();
                }).Play();
        }

        /// <summary>
        /// The attribute marks the method as called implicitly, so it has no callers in code; it
        /// opens the detail panel for the first train in the tunnel, if any.
        /// </summary>
        [UsedImplicitly]
        public void TagClicked()
        {
            if (TunnelPortal.Tunnel == null)
            {
                return;
            }

            if (GameControllers != null && TunnelPortal.Tunnel.Trains.Count > 0)
            {
                GameControllers.DetailPanel.ShowTrain(TunnelPortal.Tunnel.Trains.First(), true);
            }
        }

        public override void BuildModeOn()
        {
            // The flag is set before the base call so that any Refresh or hover handling triggered
            // from there already sees the new mode.
            isBuildModeOn = true;
                
            base.BuildModeOn();
            // The connector is shown only when the portal has a Tunnel; the collider is resized
            // either way.
            if (TunnelPortal != null)
            {
                if (TunnelPortal.Tunnel != null)
                {
                    TunnelPortal.Tunnel.BoardTunnel.PortalsConnectorVisible = true;
                }
                SetColliderSize(isBuildModeOn);
            }
        }
        
        public override void BuildModeOff()
        {
            isBuildModeOn = false;
            
            base.BuildModeOff();
            if (TunnelPortal != null)
            {
                if (TunnelPortal.Tunnel != null)
                {
                    TunnelPortal.Tunnel.BoardTunnel.PortalsConnectorVisible = false;
                }
                SetColliderSize(isBuildModeOn);
            }
        }

        /// <summary>
        /// The parameter shadows the field; callers pass the field's current value.
        /// </summary>
        private void SetColliderSize(bool isBuildModeOn)
        {
            // Before Start the collider is not cached yet; Start applies the current mode.
            if (tunnelCollider == null)
            {
                return;
            }

            if(isBuildModeOn)
            {
                // In build mode the box becomes 50 units wide, shifted 20 units along local x, and
                // keeps its original height.
                tunnelCollider.offset = Vector2.right * 20;
                tunnelCollider.size = new Vector2(50, initialTunnelColliderSize.y);
            }
            else
            {
                tunnelCollider.offset = Vector2.zero;
                tunnelCollider.size = new Vector2(initialTunnelColliderSize.x, initialTunnelColliderSize.y);
            }
        }
    }
}
