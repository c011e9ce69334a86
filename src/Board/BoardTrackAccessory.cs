/*
 * Base board piece for track accessories: InitPoint places it and plays a build animation, Refresh
 * shows a marker when the accessory's configuration is invalid, and Clear disables clicks and
 * plays a hide animation before the base clear runs. Show and hide animations share one
 * activeAnimation slot, and each new one first completes the previous one.
 */
using DG.Tweening;
using Game.Railroad;
using UnityEngine;
using static Utils.Animations;

namespace Game.Board
{
    public abstract class BoardTrackAccessory : BoardPoint
    {
        public GameObject InvalidConfiguration;
        private Sequence activeAnimation;
        public ParticleSystem BuildParticles;
        public TrackAccessory TrackAccessory;
        public SpriteRenderer SpriteRenderer;
        public BoxCollider2D Collider;

        protected override bool CanBeSelectedForDetail => true;

        public abstract void SetTrackAccessory(TrackAccessory trackAccessory);

        public virtual void InitPoint(Vector2 point)
        {
            transform.position = GameBoard.ScalePoint(point, 0.15f);

            // Complete(true) also fires the previous animation's OnComplete, so a pending hide
            // finishes its base clear before the new show starts.
            activeAnimation?.Complete(true);
            activeAnimation = ShowBuildAnimation(SpriteRenderer, BuildParticles).OnComplete(() =>
            {
                activeAnimation = null;
            }).Play();
        }

        public override void Refresh()
        {
            base.Refresh();

            if (TrackAccessory == null) return;
            InvalidConfiguration.SetActive(!TrackAccessory.ConfigurationIsValid);
        }

        public override Bounds GetBounds()
        {
            return SpriteRenderer.bounds;
        }

        public override Vector3 GetPosition()
        {
            return transform.position;
        }

        public override void Clear()
        {
            Collider.enabled = false;

            BuildParticles.Play();
            activeAnimation?.Complete(true);
            activeAnimation = HideBuildAnimation(SpriteRenderer).OnComplete(() =>
            {
                activeAnimation = null;

                // The base clear is deferred until the hide animation completes, so the object
                // stays visible while it fades.
                base.Clear();
            }).Play();
        }
    }
}
