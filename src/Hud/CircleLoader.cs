/*
 * Spins this rect transform clockwise at 200 degrees per second, scaled by frame time so the speed
 * does not depend on frame rate.
 */
using UnityEngine;

namespace Game.Hud {
    public class CircleLoader : MonoBehaviour
    {
        private RectTransform rectComponent;
        private float rotateSpeed = 200f;

        void Start() {
            rectComponent = GetComponent<RectTransform>();
        }

        void Update() {
            rectComponent.Rotate(0f, 0f, -rotateSpeed * UnityEngine.Time.deltaTime);
        }
    }
}
