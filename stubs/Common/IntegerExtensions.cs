// Stand-in for the maker's Common library: bit counting on integers.
namespace Common
{
	public static class IntegerExtensions
	{
		public static int CountBitsSet(int value)
		{
			return System.Numerics.BitOperations.PopCount((uint)value);
		}
	}
}
