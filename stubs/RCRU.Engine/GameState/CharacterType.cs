// Stand-in for the RCRU engine: the playable characters and their unlock bits.
namespace RCRU.Engine
{
	public enum CharacterType : byte
	{
		None,
		Alex,
		Ryan,
		Provie,
		Bruno,
		Glen,
		Kunio,
		Riki,
		End,
	}

	public static class CharacterTypeExtensions
	{
		public static bool IsHero(this CharacterType type)
		{
			return type > CharacterType.None && type < CharacterType.End;
		}

		public static ulong GetUnlockBit(this CharacterType type)
		{
			return type.IsHero() ? 1ul << (int)type : 0;
		}
	}
}
