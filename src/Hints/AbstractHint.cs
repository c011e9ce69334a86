/*
 * Base implementation of IHint. It has empty lifecycle hooks, defaults that show the hint in the
 * menu and only once, and content loaded through Addressables.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Game.Hints
{
    public abstract class AbstractHint : IHint
    {
        public abstract string Id { get; }
        public abstract string Title { get; }
        public abstract string Icon { get; }
        public virtual bool VisibleInMenu => true;
        public virtual bool DisplayedOnlyOnce => true;

        protected HintsController HintsController;
        public AssetReference Content;
        public abstract string MessageAddress { get; }

        protected AbstractHint(HintsController hintsController)
        {
            this.HintsController = hintsController;
        }

        public virtual void OnRegistered()
        {
        }

        public virtual void OnUnregistered()
        {
        }

        public virtual void OnControllerInitialized()
        {
        }

        public virtual AsyncOperationHandle<GameObject> ContentObject(Transform pos)
        {
            // Instantiates the asset at MessageAddress as a child of pos in local space, with the
            // handle tracked by Addressables; callers get the handle and read the object once it
            // completes.
            return Addressables.InstantiateAsync(MessageAddress, pos, false, true);
        }
    }
}
