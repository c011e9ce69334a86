/*
 * Serializable base for a saved placeable: it records the placeable's position, and each subclass
 * rebuilds the object through Load.
 */
using System;
using UnityEngine;

namespace Game.Placeables {
    [Serializable]
    public abstract class SavedPlaceableState {
        public Vector3 Position;

        public abstract IPlaceable Load();

        protected SavedPlaceableState() { }

        public SavedPlaceableState(IPlaceable placeable) {
            Position = placeable.Position;
        }
    }
}
