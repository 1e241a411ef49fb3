// Stand-in for Unity's ISerializationCallbackReceiver (called around the copies made by Instantiate and Resources), written from this project's calls.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
