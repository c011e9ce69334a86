/*
 * Declares how a board element reacts to highlighting. It combines Unity pointer enter and exit
 * handlers with world-space bounds from IFocusable, and adds methods that switch between hidden,
 * buy, route, selected and cleared looks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Board
{
    public interface Highlightable : IPointerEnterHandler, IPointerExitHandler, IFocusable
    {
        public void Hide();
        public void PossibleToBuy();
        public void PossibleToRouteTo();
        public void HighlightForSelection();
        public void HighlightForRouteTo();
        public void HighlightForBuy();
        public void Deselect();
        public void Select();
        void Refresh();
        bool IsHighlighted();
        Vector3 GetPosition();
        void Clear();
        void SetName(string nodeName);
    }
}
