// Stand-in for the Unity namespaces that this project imports without using a member of them (Assertions.Must, Analytics, PlayerLoop), written from this project's usings.
namespace UnityEngine.Assertions.Must
{
	public static class MustExtensions
	{
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok = 0,
	}
}

namespace UnityEngine.PlayerLoop
{
	public struct Initialization
	{
	}
}
