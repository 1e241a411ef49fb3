/*
 * Projectile propagation modes; None is 0 and the default, and HcoChain is 1.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
	public enum ProjectilePropagationType
	{
		None,
		HcoChain,
	}
}
