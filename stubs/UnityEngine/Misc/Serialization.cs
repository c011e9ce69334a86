// Stand-in for the Unity engine: ISerializationCallbackReceiver.
namespace UnityEngine
{
    public partial interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
