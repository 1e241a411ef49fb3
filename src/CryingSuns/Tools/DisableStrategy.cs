/*
 * Chooses whether something is disabled at runtime, disabled at build or removed at build.
 */
namespace CryingSuns.Tools
{
	public enum DisableStrategy
	{
		DisableAtRuntime,
		DisableAtBuild,
		RemoveAtBuild
	}
}
