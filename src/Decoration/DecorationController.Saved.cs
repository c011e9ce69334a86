/*
 * Serializable snapshot of the decoration layer: the constructor records a SavedDiamond for each
 * active Diamond under DiamondParent, and Load places a diamond at each saved position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

namespace Game.Decoration
{
    [System.Serializable]
    public class SavedDecorationController
    {
        private readonly List<Diamond.SavedDiamond> savedDiamonds = new List<Diamond.SavedDiamond>();

        private SavedDecorationController()
        {
        }

        public SavedDecorationController(DecorationController controller)
        {
            controller.DiamondParent.GetComponentsInChildren<Diamond>()
                .Select(diamond => new Diamond.SavedDiamond(diamond))
                .ForEach(diamond => { savedDiamonds.Add(diamond); });
        }

        public void Load(DecorationController controller)
        {
            savedDiamonds.ForEach(savedDiamond =>
            {
                // PlaceDiamond sets size to index + 1, hence Size - 1: a saved size of 5 passes 4
                // and is restored as 5. MaxSize is rerolled, not saved.
                controller.PlaceDiamond(savedDiamond.Position, savedDiamond.Size - 1);
            });
        }
    }
}
