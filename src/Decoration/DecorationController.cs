/*
 * Scatters diamond decorations along the paths of moving trains and manages them afterwards. Each
 * frame, every moving train on the board with a positive x position may drop one, with a chance
 * that grows with the distance it moved. A drop either enlarges a random diamond in a crowded spot
 * or creates a new small one at a Gaussian-jittered position. Settings changes recolour all
 * diamonds, and Clear removes them.
 */
using System;
using Game.Context;
using Game.Controller;
using Game.Train;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace Game.Decoration
{
    public class DecorationController : AbstractController
    {
        /// <summary>
        /// Scales the jitter radius used in PlaceDiamond.
        /// </summary>
        private const float PlacementOffsetUnit = 20;
        /// <summary>
        /// Mean travel distance between drops, used for the exponential chance in Update.
        /// </summary>
        private readonly float MEAN_PLACEMENT_DISTANCE = 15000;

        public TrainSpawnController TrainSpawnController;
        public Transform DiamondParent;
        public Diamond DiamondPrefab;
        public const int MaxSize = 7;

        private int diamondsLayer;

        protected override void Awake()
        {
            base.Awake();
            diamondsLayer = LayerMask.GetMask("Diamonds");
        }

        private void OnEnable()
        {
            Deps.EventManager.SettingsChanged += UpdateSettings;
        }

        private void OnDisable()
        {
            Deps.EventManager.SettingsChanged -= UpdateSettings;
        }

        private void UpdateSettings()
        {
            RefreshDiamonds();
        }

        private void Update()
        {
            foreach (Game.Train.Train train in TrainSpawnController.TrainsOnBoard)
            {
                if (train.CurrentSpeed <= 0)
                {
                    continue;
                }
                if (train.BoardTrain == null)
                {
                    continue;
                }
                if (train.BoardTrain.transform.position.x <= 0)
                {
                    continue;
                }

                // Exponential chance per step: a StepLength of 150 gives exp(-0.01) ≈ 0.990, so a
                // drop in about 1% of frames; longer steps drop more often.
                double probabilityNotPlacing = Math.Exp(-(train.StepLength / MEAN_PLACEMENT_DISTANCE));
                if (Random.value >= probabilityNotPlacing)
                {
                    PlaceDiamond(train.BoardTrain.transform.position);
                }
            }
        }

        private void PlaceDiamond(Vector3 position)
        {
            int index = Random.Range(0, 3);
            // Smaller diamonds scatter wider: index 0, 1, 2 (Random.Range excludes 3) gives a
            // spread of 90, 70 and 50 units.
            float maxOffset = (3.5f - index + 1) * PlacementOffsetUnit;
            float x = NextGaussianDouble() * maxOffset;
            float y = NextGaussianDouble() * maxOffset;
            // z falls between about 1.67 and 2, so overlapping diamonds get distinct depths.
            position = new Vector3(position.x + x, position.y + y, 2 - Random.value / 3);

            var collisions = Physics2D.OverlapCircleAll(position, 120, diamondsLayer);
            // More than four colliders within 120 units counts as crowded. A random one's Diamond
            // then grows by one, capped at 7, and becomes the first child of its parent.
            // Diamond.SetSize also refuses sizes above that diamond's own MaxSize.
            if (collisions.Length > 4)
            {
                Diamond diamond = collisions[Random.Range(0, collisions.Length)].GetComponentInParent<Diamond>();
                int newSize = diamond.Size + 1 >= 7 ? 7 : diamond.Size + 1;
                diamond.SetSize(newSize);
                diamond.gameObject.transform.SetAsFirstSibling();
                return;
            }

            PlaceDiamond(position, index);
        }

        public void PlaceDiamond(Vector3 position, int index)
        {
            Diamond diamond = Instantiate(DiamondPrefab, DiamondParent, false);
            diamond.transform.position = position;
            // Indexes 0 to 2 from the private overload give sizes 1 to 3; the loader passes larger
            // values.
            diamond.SetSize(index + 1);
            diamond.SetFillColor(Deps.Colors.DiamondsDefaultColor);
            diamond.gameObject.isStatic = true;
            // Set after SetSize, so the default cap of 7 applies to the initial size; this
            // per-diamond cap of 3 to 7 then limits later growth.
            diamond.MaxSize = Random.Range(3, 8);
        }

        public void RefreshDiamonds()
        {
            Diamond[] diamonds = DiamondParent.GetComponentsInChildren<Diamond>();
            foreach (Diamond diamond in diamonds)
            {
                diamond.SetFillColor(Deps.Colors.DiamondsDefaultColor);
            }
        }

        /// <summary>
        /// Marsaglia polar method: samples points in the unit circle, rejecting the rest, and
        /// returns a standard normal value.
        /// </summary>
        private static float NextGaussianDouble()
        {
            double u, v, s;
            do
            {
                u = 2.0 * Random.value - 1.0;
                v = 2.0 * Random.value - 1.0;
                s = u * u + v * v;
            } while (s >= 1.0);

            var mul = System.Math.Sqrt(-2.0 * System.Math.Log(s) / s);
            return (float)(u * mul);
        }

        public void Clear()
        {
            DiamondParent.GetComponentsInChildren<Diamond>().ForEach(diamond => Destroy(diamond.gameObject));
        }
    }
}
