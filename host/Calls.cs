using System;
using Game.Score;

namespace Host
{
    public static partial class SceneKit
    {
        /// <summary>
        /// The calls that the game's scenes and prefabs give their elements: a class, its handler,
        /// and the field that holds its element (null: an element of its own). Each is joined by
        /// <see cref="Join"/> when the class is composed.
        /// </summary>
        private static readonly (Type type, string handler, string field)[] Calls =
        {
            // Dialogs, the menu's lists and the pause menus.
            (typeof(VictoryScreen), nameof(VictoryScreen.MainMenuClicked), nameof(VictoryScreen.MainMenuButton)),

            // The game's HUD: detail panels, contracts panels and the build bar.

            // The level editor's panels.
        };
    }
}
