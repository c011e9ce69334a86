/*
 * Creates highlight overlays from a pooled prefab and records each one in a shared set until it is
 * cleared. Every Highlight overload takes an instance from the pool, focuses it on the target (a
 * focusable object, expanded bounds or a UI rect), adds it to ActiveHighlights and returns it.
 * Callers pass that instance back to ClearHighlight to drop it from the set and clear it.
 */
using System.Collections.Generic;
using Game.Board;
using Game.Context;
using Game.Hud;
using UnityEngine;

namespace Game
{
    public class HighlightController : Game.Controller.AbstractController, IHighlightController
    {
        // Variables

        public Highlighter HighlighterPrefab;
        /// <summary>
        /// Holds each highlighter handed out and not yet passed to ClearHighlight.
        /// </summary>
        public HashSet<Highlighter> ActiveHighlights = new HashSet<Highlighter>();

        // Public methods

        public Highlighter Highlight(IFocusable focusable)
        {
            var highlighter = HighlighterPrefab.GetPooledInstance<Highlighter>(Deps.GameBoard.Transform);
            highlighter.Focus(focusable);
            ActiveHighlights.Add(highlighter);
            return highlighter;
        }

        public Highlighter Highlight(Bounds bounds)
        {
            return Highlight(bounds, new Vector2(30.0f, 30.0f));
        }

        public Highlighter Highlight(Bounds bounds, Vector2 expands)
        {
            // Expand grows size by the full amount around the same center, so the default 30 by 30
            // turns a size of (100, 50) into (130, 80).
            var actualBounds = new Bounds(bounds.center, bounds.size);
            actualBounds.Expand(expands);

            var highlighter = HighlighterPrefab.GetPooledInstance<Highlighter>(Deps.GameBoard.Transform);
            highlighter.Focus(actualBounds);
            ActiveHighlights.Add(highlighter);
            return highlighter;
        }

        public Highlighter Highlight(RectTransform transform)
        {
            // Unlike the other overloads, this parents the highlighter to the target rect rather
            // than to the game board.
            var highlighter = HighlighterPrefab.GetPooledInstance<Highlighter>(transform);
            highlighter.Focus(transform);
            ActiveHighlights.Add(highlighter);
            return highlighter;
        }

        public void ClearHighlight(Highlighter highlighter)
        {
            ActiveHighlights.Remove(highlighter);
            highlighter.Clear();
        }
    }
}
