/*
 * Tints each dropdown item image from the station colour pool in turn, using one static counter
 * shared by every item.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class ColorDropdownItem : MonoBehaviour
    {
        public Image ItemImage;
        private static int stationColorsPoolIndex = 0;

        private void Start()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            ItemImage.color = Ctx.Deps.Colors.StationColorPool[stationColorsPoolIndex];
            // The counter wraps at the pool length, e.g. with 4 colours index 3 goes to 0;
            // inactive items return earlier and skip a slot.
            stationColorsPoolIndex = (++stationColorsPoolIndex) % Ctx.Deps.Colors.StationColorPool.Length;
        }
    }
}
