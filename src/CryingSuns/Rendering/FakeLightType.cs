/*
 * Two fake light kinds: Point at 0 and Directional at 1.
 */
using UnityEngine;

namespace CryingSuns.Rendering
{
	public enum FakeLightType
	{
		Point,
		Directional
	}
}
