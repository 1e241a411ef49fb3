using Xunit;

namespace CryingSuns.Tests
{
	// The engine stand-in is one static world: the tests that use it run one after another.
	[CollectionDefinition("Engine", DisableParallelization = true)]
	public class EngineCollection
	{
	}
}
