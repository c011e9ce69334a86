/*
 * Interface marked Obsolete that exposes colors, the hover panel, the board camera, UI scaling and
 * the current time. It holds one nullable highlight at a time, which ClearHighlight clears without
 * taking an argument.
 */
using System;
using Game.Board;
using Game.Hud;
using UnityEngine;

namespace Game
{
    [Obsolete("old stuff")]
    public interface MainController
    {
        Colors GetColors();
        HoverPanel GetHoverPanel();
        BoardCamera GetBoardCamera();

        void UpdateUiScale();
        
        void Highlight(Bounds bounds);
        void Highlight(Bounds bounds, Vector2 expands);
        Bounds? Highlighted { get; }
        void ClearHighlight();

        ModalDialogUiController GetModalDialog();
        
        TimeSpan GetCurrentTime();
    }
}
