// Stand-in for the Unity engine (UnityEngine.ISerializationCallbackReceiver): Instantiate calls it around the field copy.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
