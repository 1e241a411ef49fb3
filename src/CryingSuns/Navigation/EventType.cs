/*
 * Navigation event kinds; None is 0 and the default. The name matches UnityEngine.EventType, so
 * the namespace must be clear when both are imported.
 */
namespace CryingSuns.Navigation
{
	public enum EventType
	{
		None,
		PotentialThreat,
		Normal,
		Boss,
		Suspicious,
		Hostile
	}
}
