/*
 * Three detection strategies; ListedOnly is 0 and the default.
 */
using UnityEngine;

namespace CryingSuns.Rendering
{
	public enum LightSourcesDetectionStrategy
	{
		ListedOnly,
		ListedAndAuto,
		AutoOnly,
	}
}
