/*
 * Declares placement control: ToPlace takes a definition and CancelPlacing cancels it, Place puts
 * an IPlaceable at a position and returns its GameObject asynchronously, GetCategory lists
 * definitions with an editor flag, and build mode switches on and off.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Game.Placeables
{
    public interface IPlaceableController
    {
        Task<GameObject> Place(IPlaceable placeable, Vector3 position);
        IEnumerable<IPlaceableDefinition> GetCategory(Category category, bool inEditor);
        void ToPlace(IPlaceableDefinition definition);
        void CancelPlacing();
        void BuildModeOff();
        void BuildModeOn();
        bool IsAlignToGridPressed();
    }
}
