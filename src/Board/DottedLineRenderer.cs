/*
 * Keeps a dotted line's texture tiling in step with its length. UpdatePositions replaces the
 * points, then the horizontal texture scale is set to length / width / 3: a length of 6 at width
 * 0.5 gives scale 4. This keeps the dots at a steady size as the line stretches.
 */
using System.Linq;
using UnityEngine;
using Utils;

namespace Game.Board
{
    public class DottedLineRenderer : MonoBehaviour
    {
        public LineRenderer LineRenderer;
        public Renderer Renderer;

        private void Start()
        {
            UpdateScale();
        }

        public void UpdatePositions(params Vector3[] positions)
        {
            if (LineRenderer == null)
                return;

            LineRenderer.positionCount = positions.Length;
            LineRenderer.SetPositions(positions);
            UpdateScale();
        }

        private void UpdateScale()
        {
            if (LineRenderer == null)
                return;

            var length = MathUtils.Length(Enumerable.Range(0, LineRenderer.positionCount).Select(LineRenderer.GetPosition));
            Renderer.material.mainTextureScale = new Vector2(length / LineRenderer.widthMultiplier / 3.0f, 1);
        }
    }
}
