/*
 * Base for placeable items. It holds the placed GameObject, its position, its build mode state and
 * the BoardPlaceable component on that object. PlaceObject parents and positions an object that is
 * already loaded and hands itself to that component. After that, build mode changes reach the
 * component through Refresh. Subclasses supply loading, release and saved state, and may hook
 * OnBoardObjectLoaded.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Game.Placeables.Items
{
    public abstract class AbstractPlaceable : IPlaceable
    {
        public GameObject GameObject;

        protected BoardPlaceable BoardPlaceable;
        public Vector3 Position { get; private set; }
        public virtual bool ShouldBeSaved => false;
        public bool InBuildMode { get; private set; }

        public abstract Task<GameObject> GetGameObjectAsync();
        public abstract void ReleaseGameObject();

        public virtual void BuildModeOn()
        {
            InBuildMode = true;
            // Null-conditional because build mode can change before anything is placed, or when
            // the object has no BoardPlaceable.
            BoardPlaceable?.Refresh();
        }

        public virtual void BuildModeOff()
        {
            InBuildMode = false;
            BoardPlaceable?.Refresh();
        }

        public virtual void PlaceObject(GameObject ghostObject, Vector3 position, Transform transform,
            bool inBuildMode = true)
        {
            // A null object is ignored and leaves all state unchanged.
            if (ghostObject == null) return;

            GameObject = ghostObject;
            GameObject.transform.parent = transform;
            GameObject.transform.position = position;

            InBuildMode = inBuildMode;

            Position = position;
            BoardPlaceable boardPlaceable = GameObject.GetComponent<BoardPlaceable>();
            if (boardPlaceable != null)
            {
                // Order matters: the component receives the placeable before OnBoardObjectLoaded
                // and Refresh run, because Refresh reads the placeable's build mode.
                boardPlaceable.SetPlaceable(this);
                OnBoardObjectLoaded(boardPlaceable);
                boardPlaceable.Refresh();
            }
        }

        public abstract SavedPlaceableState GetSavedState();

        protected virtual void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            BoardPlaceable = boardPlaceable;
        }

        protected T GetBoardObject<T>() where T : BoardPlaceable
        {
            // A direct cast, so asking for the wrong subclass throws unless no component has been
            // stored.
            return (T)BoardPlaceable;
        }
    }
}
