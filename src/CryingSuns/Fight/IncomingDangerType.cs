/*
 * Two incoming danger kinds: Meteor at 0 and ElectroMagneticExplosion at 1.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
	public enum IncomingDangerType
	{
		Meteor,
		ElectroMagneticExplosion,
	}
}
