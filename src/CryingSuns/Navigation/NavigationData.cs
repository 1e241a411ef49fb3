using UnityEngine;

namespace CryingSuns.Navigation
{
	public enum POICategory
	{
		Sun,
		Planet,
		Station,
		Beacon,
		Asteroids,
		Border,
		horde
	}

	public enum SystemType
	{
		Normal,
		Enter,
		Exit,
		GUARDIAN
	}

	public enum POIMiddleGroundType
	{
		undiscovered,
		unknown,
		none,
		satellite,
		beacon,
		containers,
		escapePod,
		station
	}

	public enum PotentialThreatStatus
	{
		Present,
		Overcome,
		Absent
	}

	/// <summary>
	/// Describe the visibility state of a grid system
	/// </summary>
	public enum SystemVisibilityType
	{
		Hidden,
		Distant,
		Known
	}

	/// <summary>
	/// The alert state of a system
	/// </summary>
	public enum NavigationAlertLevel
	{
		/// <summary>
		/// Explicit values place Allied below Neutral, so the numeric order runs from Allied at -1
		/// up to Hostile at 2.
		/// </summary>
		Allied     = -1,
		Neutral    = 0,
		Suspicious = 1,
		Hostile    = 2
	}

	public enum GenerationStatus
	{
		PartiallyGenerated,
		FullyGenerated
	}
}
