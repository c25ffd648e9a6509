// Stand-in for the game engine's serialization set-up: the assemblies whose types the serializer covers.
using System.Reflection;

namespace RCRU.Engine
{
	public static class EngineSerialization
	{
		public static readonly Assembly[] serializeAssemblies = { typeof(EngineSerialization).Assembly };
	}
}
