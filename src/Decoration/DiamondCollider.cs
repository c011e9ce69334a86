/*
 * Hover response for a diamond: Over shrinks and darkens the target scale and colour by mouse
 * distance and nudges the diamond forward in z. Exit restores the defaults and moves it back.
 */
using Game.Board;
using UnityEngine;

namespace Game.Decoration
{
    public class DiamondCollider : MonoBehaviour
    {
        public Diamond Diamond;
        private readonly Vector3 defaultScale = new Vector3(1, 1, 1);
        public Colors Colors;

        private void Awake()
        {
            this.Diamond.targetScale = defaultScale;
            this.Colors = MainControllerHolder.Current.GetColors();
        }

        public void Over(Vector3 mousePoint)
        {
            float dist = Vector3.Distance(mousePoint, Diamond.transform.position);

            // Distance 250 or more gives 1, under 100 gives 0.3, and in between scales linearly:
            // 175 gives 0.3 + 0.0046 × 75 = 0.645, and at 250 the formula reaches 0.99.
            float scale;
            if (dist >= 250)
            {
                scale = 1;
            }
            else if (dist < 100)
            {
                scale = 0.3f;
            }
            else
            {
                scale = 0.3f + 0.0046f * (dist - 100);
            }

            Diamond.targetScale = defaultScale * scale;
            // Multiplying a Color by the scale scales every channel, alpha included.
            Diamond.targetColor = Colors.DiamondsDefaultColor * scale;
            var transform = Diamond.transform;
            var local_position = transform.localPosition;
            // Each Over call moves the diamond 0.1 closer on z and each Exit moves it back by 0.1,
            // so the position returns only when calls are paired.
            local_position = new Vector3(local_position.x, local_position.y, local_position.z - 0.1f);
            transform.localPosition = local_position;
        }

        public void Exit()
        {
            this.Diamond.targetScale = defaultScale;
            this.Diamond.targetColor = Colors.DiamondsDefaultColor;
            var transform = Diamond.transform;
            var local_position = transform.localPosition;
            local_position = new Vector3(local_position.x, local_position.y, local_position.z + 0.1f);
            transform.localPosition = local_position;
        }
    }
}
