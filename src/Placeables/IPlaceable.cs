/*
 * Declares a world object that can be placed: it has a position, switches build mode on and off,
 * loads its GameObject asynchronously and releases it, places itself at a position under a
 * Transform, and exports a SavedPlaceableState. ShouldBeSaved tells whether it takes part in
 * saving.
 */
using System.Threading.Tasks;
using MessagePack;
using UnityEngine;

namespace Game.Placeables
{
   public interface IPlaceable
   {
      public Vector3 Position { get; }
      public bool ShouldBeSaved { get; }
      public void BuildModeOn();
      public void BuildModeOff();
      public Task<GameObject> GetGameObjectAsync();
      public void ReleaseGameObject();
      public void PlaceObject(GameObject ghostObject, Vector3 position, Transform transform, bool inBuildMode = true);

      public SavedPlaceableState GetSavedState();
   }
}
