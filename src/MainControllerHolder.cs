using Game.Hud;
using Game.LevelEditor;
using UnityEngine;

namespace Game {
    /// <summary>
    /// Holds a reference to the MainController (initialised when the MainController runs Awake).
    /// </summary>
    public static class MainControllerHolder {
        private static MainController current;

        /// <summary>
        /// A wrapper that finds an existing MainController instance, if it exists.
        /// For Play in Editor (from the editor itself) nothing will be returned.
        /// </summary>
        public static MainController Current {
            get {
                // If it exists in the class scope already, return it, otherwise find one that's active.
                if (current != null) {
                    return current;
                }
                
                // Each of these types is assigned straight to a MainController field, so each must
                // derive from it. The lookup order decides which one wins when several are alive:
                // game first, then editor, then menu.
                current = Object.FindObjectOfType<GameController>();
                if (current == null) {
                    current = Object.FindObjectOfType<EditorController>();
                }
                
                if (current == null) {
                    current = Object.FindObjectOfType<MenuController>();
                }

                // This can still be null when no controller exists. The next call then searches
                // the scene again, because only a non-null result is cached.
                return current;
            }
        }

        public static void Set(MainController mainController) {
            current = mainController;
        }

        /// <summary>
        /// Sets the holder to nothing, when switching scenes.
        /// </summary>
        public static void Reset() {
            // Without this reset, the cached reference would point at a controller destroyed with
            // the old scene.
            current = null;
        }
    }
}
