using System;
using UnityEngine;

namespace Game.Board.Build
{
    /// <summary>
    /// Background colours of a grid cell: resting, selected, and offered as a build target.
    /// </summary>
    [Serializable]
    public class GridColors
    {
        public Color DefaultColor;
        public Color SelectedColor;
        public Color PossibleBuildColor;
    }
}
