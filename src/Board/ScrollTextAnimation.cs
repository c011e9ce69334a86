/*
 * Lives under a pooled ScrollText; Clear resets its own vertical offset to zero and returns the
 * parent ScrollText to the pool.
 */
using Pool;
using UnityEngine;

namespace Game.Board {
    public class ScrollTextAnimation : PooledObject {
        private ScrollText scrollText;

        private void Awake() {
            scrollText = GetComponentInParent<ScrollText>();
        }

        public void Clear() {
            transform.localPosition = new Vector3(transform.localPosition.x, 0, transform.localPosition.z);
            scrollText.ReturnToPool();
        }
    }
}
