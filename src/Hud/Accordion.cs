/*
 * Collects the AccordionItem children of Holder each time it is enabled and registers itself as
 * their parent. CloseAll hides every item that is not marked ForeverOpen.
 */
using TMPro;
using UnityEngine;

namespace Game.Hud {
    public class Accordion : MonoBehaviour {
        public Transform Holder;
        private AccordionItem[] items;

        private void OnEnable() {
            items = Holder.GetComponentsInChildren<AccordionItem>();

            foreach (var item in items) {
                item.Parent = this;
            }
        }

        public void Toggle() {
        }

        /// <summary>
        /// Items opened through Show call this first, so at most one non-permanent section stays
        /// open.
        /// </summary>
        public void CloseAll() {
            foreach (var item in items) {
                if (!item.ForeverOpen)
                    item.Hide();
            }
        }
    }
}
