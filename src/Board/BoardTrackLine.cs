using DG.Tweening;

using Game.Context;

using UnityEngine;

namespace Game.Board
{
    /// <summary>
    /// Represents a concrete visualization of a single BoardTrack as LineRenderer.
    /// </summary>
    public class BoardTrackLine : MonoBehaviour
    {
        public LineRenderer LineRenderer;
        /// <summary>
        /// The board track segment's visualization is characterized
        /// also by assigned material.
        /// </summary>
        public Material[] TrackMaterial;
        public Material[] TrackShineMaterial;

        public Color ColorAdjustment;
        public Color ColorAdjustmentLod2;

        private int lodLevel;

        private Sequence blinkAnimation;

        void Awake()
        {
            // Captured once so every blink returns to the width the prefab started with, not to a
            // width left mid-animation.
            float initialSatrtWidth = LineRenderer.startWidth;

            // The blink widens the start of the line by 18 units and shrinks it back, taking 0.1 s
            // in total; only startWidth changes, so the end width stays fixed.
            blinkAnimation = DOTween.Sequence()
                .Append(
                     DOTween.To(() => LineRenderer.startWidth,
                     value => LineRenderer.startWidth = value,
                     initialSatrtWidth + 18,
                     0.05f)
                    .SetEase(Ease.InExpo)     // growing accelerates
               )
               .Append(
                    DOTween.To(() => LineRenderer.startWidth,
                    value => LineRenderer.startWidth = value,
                    initialSatrtWidth,
                    0.05f)
                   .SetEase(Ease.OutExpo)       // waning slows down
               )
               .SetAutoKill(false)      // prevent being killed before rewinding (back and forward)
               .OnKill(() => blinkAnimation = null);
        }


        void OnDestroy()
        {
            // The sequence clears this field from its own kill callback, so it may already be null
            // here.
            if (blinkAnimation == null) return;

            blinkAnimation?.Kill();
        }

        private void OnEnable()
        {
            Ctx.Deps.EventManager.LodChanged += LodChanged;

            // Applies the current detail level right away, because the event only reports later
            // changes.
            LodChanged(MainControllerHolder.Current.GetBoardCamera().LodLevel);
        }

        protected void OnDisable()
        {
            Ctx.Deps.EventManager.LodChanged -= LodChanged;
        }

        private void LodChanged(int newLevel)
        {
            lodLevel = newLevel;
            RefreshColorAndMaterials();
        }

        public Bounds GetBounds()
        {
            return LineRenderer.bounds;
        }

        /// <summary>
        /// Sets the positions of all points of the visualized polyline; assigns them to the LineRenderer.
        /// </summary>
        public void SetPositions(Vector3[] pointsArray)
        {
            // The number of points of the LineRenderer has to match the amount of passed points.
            LineRenderer.positionCount = pointsArray.Length;

            // Now, assign the vectors' array as the polyline shaping points.
            LineRenderer.SetPositions(pointsArray);
        }

        /// <summary>
        /// Sets the color property of the visualized track's polyline.
        /// </summary>
        /// <param name="currentColor"></param>
        public void SetColor(Color currentColor)
        {
            this.currentColor = currentColor;

            RefreshColorAndMaterials();
        }

        Color currentColor;

        /// <summary>
        /// Applies the current color, adjusted by the level of detail, and the matching material.
        /// </summary>
        public void RefreshColorAndMaterials()
        {
            // Below level 2 the color is tinted by multiplying; at level 2 and above the
            // adjustment is added, which brightens it instead.
            Color actualColor = (lodLevel < 2 ? currentColor * ColorAdjustment : currentColor + ColorAdjustmentLod2);

            LineRenderer.startColor = actualColor;
            LineRenderer.endColor = actualColor;

            UpdateMaterials();
        }

        private void UpdateMaterials()
        {
            // Compares the adjusted color, not the raw one, so a default color with a non-white
            // adjustment falls through to the shine material.
            if (LineRenderer.startColor == Ctx.Deps.Colors.DefaultColor)
            {
                // lodLevel indexes both material arrays directly, so each must hold an entry for
                // every level the camera can report.
                this.LineRenderer.material = TrackMaterial[lodLevel];
            }
            else
            {
                this.LineRenderer.material = TrackShineMaterial[lodLevel];
            }
        }

        public void Blink()
        {
            // Restart works because auto-kill is off; after the object is destroyed the sequence
            // is killed and this would fail.
            blinkAnimation.Restart();
        }


    }
}
