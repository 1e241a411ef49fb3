// Stand-in for Unity's IExposedPropertyTable, written from this project's calls.
namespace UnityEngine
{
	// Where exposed references find the scene objects they name.
	public interface IExposedPropertyTable
	{
		Object GetReferenceValue(PropertyName id, out bool idValid);
	}
}
