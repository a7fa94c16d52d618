// Stand-in for Unity's ISerializationCallbackReceiver: JsonUtility calls these around writing and reading an object.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        /// <summary>
        /// Called before the object's fields are written.
        /// </summary>
        void OnBeforeSerialize();

        /// <summary>
        /// Called after the object's fields have been read.
        /// </summary>
        void OnAfterDeserialize();
    }
}
