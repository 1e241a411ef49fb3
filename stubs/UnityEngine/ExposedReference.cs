// Stand-in for Unity's ExposedReference<T>, written from this project's calls.
using System;

namespace UnityEngine
{
	// A reference from an asset to a scene object, found by name in a table, or else the default value.
	[Serializable]
	public struct ExposedReference<T> where T : Object
	{
		public PropertyName exposedName;
		public Object defaultValue;

		public T Resolve(IExposedPropertyTable resolver)
		{
			if (resolver != null)
			{
				Object found = resolver.GetReferenceValue(exposedName, out bool idValid);
				if (idValid) return found as T;
			}
			return defaultValue as T;
		}
	}
}
