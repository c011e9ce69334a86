/*
 * Component linking a placed object to its placeable; Refresh does nothing here and subclasses
 * override it.
 */
using UnityEngine;

namespace Game.Placeables.Items
{
    public class BoardPlaceable : MonoBehaviour
    {
        public IPlaceable Placeable;

        public virtual void SetPlaceable(IPlaceable placeable)
        {
            Placeable = placeable;
        }

        public virtual void Refresh()
        {
        }
    }
}
