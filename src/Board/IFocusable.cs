using UnityEngine;

namespace Game.Board
{
    public interface IFocusable
    {
        /// <summary>
        /// Must be in world space coordinates. Implementation will usually return renderer.bounds.
        /// </summary>
        Bounds GetBounds();
    }
}
