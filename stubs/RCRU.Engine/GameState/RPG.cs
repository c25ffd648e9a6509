// Stand-in for the RCRU engine: the experience and stat tables of character levels.
namespace RCRU.Engine
{
	public static class RPG
	{
		public const int MaxLevel = 40;

		public static class LevelCaps
		{
			public static readonly short[] LevelToMaxPower = Table(63, 511);
			public static readonly short[] LevelToMaxEnergy = Table(63, 255);
			public static readonly short[] LevelToMaxSpecialPower = Table(27, 108);

			private static short[] Table(int first, int last)
			{
				var table = new short[MaxLevel + 1];
				for (int level = 0; level <= MaxLevel; level++)
				{
					table[level] = (short)(first + (last - first) * level / MaxLevel);
				}
				return table;
			}
		}

		public static int GetXpForLevel(int level)
		{
			return level <= 1 ? 0 : 50 * (level - 1) * level;
		}

		public static byte GetLevelForXp(int xp)
		{
			byte level = 1;
			while (level < MaxLevel && xp >= GetXpForLevel(level + 1))
			{
				level++;
			}
			return level;
		}
	}
}
