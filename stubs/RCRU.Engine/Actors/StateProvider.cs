// Stand-in for the RCRU engine: character states and their move tables (none are simulated).
using System.Collections.Generic;
using System.Reflection;

namespace RCRU.Engine.Actors
{
	public class State
	{
	}

	public static class StateProvider
	{
		public static void Setup(Assembly[] assemblies)
		{
		}
	}

	public static class MoveTable
	{
		public static readonly List<object> AllMoveTables = new List<object>();

		public static void SetupCharacterMoveTables(Assembly[] assemblies)
		{
		}
	}
}
