// Stand-in for the RCRU engine: a character (and skin) a player has chosen; default means "none". Each character has its own blank animation set.
using System.Collections.Generic;
using Pixel3D.Animations;

namespace RCRU.Engine.Unlocks
{
	public struct SelectedCharacter
	{
		private static readonly Dictionary<CharacterType, AnimationSet> Sets = new Dictionary<CharacterType, AnimationSet>();

		public CharacterType characterType;
		public byte skinIndex;

		public SelectedCharacter(CharacterType characterType, byte skinIndex = 0)
		{
			this.characterType = characterType;
			this.skinIndex = skinIndex;
		}

		public SelectedCharacter(ulong packed) : this((CharacterType)(packed & 0xFF), (byte)((packed >> 8) & 0xFF))
		{
		}

		public bool Valid
		{
			get { return characterType.IsHero(); }
		}

		public AnimationSet GetAnimationSet(Definitions definitions)
		{
			lock (Sets)
			{
				if (!Sets.TryGetValue(characterType, out var set))
				{
					Sets.Add(characterType, set = new AnimationSet());
				}
				return set;
			}
		}

		internal static CharacterType GetCharacterType(AnimationSet animationSet, CharacterType fallback)
		{
			lock (Sets)
			{
				foreach (var entry in Sets)
				{
					if (ReferenceEquals(entry.Value, animationSet))
					{
						return entry.Key;
					}
				}
			}
			return fallback;
		}
	}
}
