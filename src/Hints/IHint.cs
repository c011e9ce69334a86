/*
 * A hint exposes display metadata and callbacks for registration, unregistration and controller
 * initialization. Its content is loaded through Unity's resource management as an
 * AsyncOperationHandle of a GameObject, given a Transform.
 */
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Game.Hints
{
    public interface IHint
    {
        string Id { get; }
        string Title { get; }
        bool VisibleInMenu { get; }
        bool DisplayedOnlyOnce { get; }
        string Icon { get; }
        
        void OnRegistered();
        void OnUnregistered();
        void OnControllerInitialized();
        
        AsyncOperationHandle<GameObject> ContentObject(Transform pos);
    }
}
