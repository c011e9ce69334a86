/*
 * Creates a Highlighter around a RectTransform, world Bounds (optionally expanded), or an
 * IFocusable. Each highlight is cleared by passing back the returned Highlighter.
 */
using Game.Hud;
using Game.Board;
using UnityEngine;

namespace Game
{
    public interface IHighlightController
    {
        Highlighter Highlight(RectTransform transform);
        Highlighter Highlight(Bounds bounds);
        Highlighter Highlight(Bounds bounds, Vector2 expands);
        void ClearHighlight(Highlighter highlighter);

        Highlighter Highlight(IFocusable focusable);
    }
}
