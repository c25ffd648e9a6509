/*
 * Turns off parallel test runs and defines the "Game" collection.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RCRU.Tests
{
	[CollectionDefinition("Game")]
	public class GameCollection
	{
	}
}
