/*
 * Bit flags that combine; Nothing is 0 and means no bit is set, e.g. Fuel | Event is 3.
 */
using System;

namespace CryingSuns.Exploration
{
	[Flags]
	public enum NavigateLockContext
	{
		Nothing = 0,
		Fuel = 1 << 0,
		Event = 1 << 1,
		Expedition = 1 << 2,
		DestinationSelection = 1 << 3
	}
}
