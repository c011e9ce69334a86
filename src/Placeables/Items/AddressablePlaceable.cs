/*
 * Placeable whose GameObject is instantiated from an Addressables address. The handle is kept so
 * the instance can be released later. Its saved state stores only the address, and loading yields
 * a new, unplaced AddressablePlaceable at that address.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Game.Placeables.Items
{
    public class AddressablePlaceable : AbstractPlaceable
    {
        private readonly string address;
        private AsyncOperationHandle<GameObject> handle;

        public AddressablePlaceable(string address)
        {
            this.address = address;
        }

        public override async Task<GameObject> GetGameObjectAsync()
        {
            // Instantiated with no parent. Each call overwrites the stored handle, so only the
            // latest instance can be released through ReleaseGameObject.
            handle = Addressables.InstantiateAsync(address, null, false);
            return await handle.Task;
        }

        public override void ReleaseGameObject()
        {
            // IsValid is false for the default handle before any load, so release then does
            // nothing.
            if (handle.IsValid()) Addressables.ReleaseInstance(handle);
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedAddressablePlaceable(this);
        }

        [System.Serializable]
        public class SavedAddressablePlaceable : SavedPlaceableState
        {
            private readonly string address;

            protected SavedAddressablePlaceable()
            {
            }

            public SavedAddressablePlaceable(AddressablePlaceable placeable) : base(placeable)
            {
                address = placeable.address;
            }

            public override IPlaceable Load()
            {
                return new AddressablePlaceable(address);
            }
        }
    }
}
