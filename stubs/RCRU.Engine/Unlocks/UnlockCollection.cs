// Stand-in for the RCRU engine: the heroes a save game has unlocked, and the masks that say which may be chosen.
using System.Collections.Generic;

namespace RCRU.Engine.Unlocks
{
	public class UnlockCollection
	{
		public List<Unlock> heroes = new List<Unlock>();
		public bool HasExclusiveKunioAndRiki;

		public UnlockCollection()
		{
			Unlock(CharacterType.Alex);
			Unlock(CharacterType.Ryan);
			Unlock(CharacterType.Provie);
			Unlock(CharacterType.Bruno);
			Unlock(CharacterType.Glen);
		}

		public static ulong GetMaskFor(bool isStaffMode, bool isPreAct3, bool isPreLoopPostOut, bool hasExclusiveKunioRiki)
		{
			ulong mask = ((1ul << (int)CharacterType.End) - 1) & ~1ul;
			if (!hasExclusiveKunioRiki)
			{
				mask &= ~(CharacterType.Kunio.GetUnlockBit() | CharacterType.Riki.GetUnlockBit());
			}
			return mask;
		}

		public static bool MaskContains(ulong mask, CharacterType type)
		{
			return (mask & type.GetUnlockBit()) != 0;
		}

		public void Unlock(CharacterType type)
		{
			if (type.IsHero() && GetHeroIfUnlockedLazyCreate(type) == null)
			{
				heroes.Add(new Unlock(type));
			}
		}

		public bool IsAvailable(CharacterType type, ulong mask)
		{
			return MaskContains(mask, type) && GetHeroIfUnlockedLazyCreate(type) != null;
		}

		public CharacterType GetNextAvailable(CharacterType from, ulong mask, int direction)
		{
			int count = (int)CharacterType.End;
			int step = direction < 0 ? -1 : 1;
			int start = from.IsHero() ? (int)from : 0;
			for (int i = 1; i <= count; i++)
			{
				var type = (CharacterType)(((start + step * i) % count + count) % count);
				if (IsAvailable(type, mask))
				{
					return type;
				}
			}
			return from;
		}

		public ulong GetRandomAvailable(XorShift random, ulong mask)
		{
			var available = heroes.FindAll(u => MaskContains(mask, u.characterType));
			if (available.Count == 0)
			{
				return (ulong)CharacterType.Alex;
			}
			return (ulong)available[(int)((uint)random.Next() % (uint)available.Count)].characterType;
		}

		public Unlock GetHeroIfUnlockedLazyCreate(CharacterType type)
		{
			return heroes.Find(u => u.characterType == type);
		}

		public Unlock GetHeroIfUnlockedAndHasData(CharacterType type)
		{
			return GetHeroIfUnlockedLazyCreate(type);
		}
	}
}
