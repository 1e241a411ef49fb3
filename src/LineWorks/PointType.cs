/*
 * Point kinds: Free, Smooth and Symetric.
 */
using UnityEngine;

namespace LineWorks
{
	public enum PointType
	{
		Free,
		Smooth,
		Symetric
	}
}
