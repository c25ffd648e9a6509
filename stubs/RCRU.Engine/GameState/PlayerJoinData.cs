// Stand-in for the RCRU engine: what a player joining a network game brings - the character chosen and the save's unlocks - as bytes.
using System.IO;
using RCRU.Engine.Unlocks;

namespace RCRU.Engine
{
	public class PlayerJoinData
	{
		public UnlockCollection unlockCollection;
		public SelectedCharacter selectedCharacter;

		public byte[] SerializePJD()
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write((byte)selectedCharacter.characterType);
				writer.Write(selectedCharacter.skinIndex);
				var unlocks = unlockCollection ?? new UnlockCollection();
				writer.Write(unlocks.HasExclusiveKunioAndRiki);
				writer.Write(unlocks.heroes.Count);
				foreach (var hero in unlocks.heroes)
				{
					writer.Write((byte)hero.characterType);
					writer.Write(hero.moveUnlockFlags);
					writer.Write(hero.xp);
					writer.Write(hero.customName ?? "");
				}
				writer.Flush();
				return stream.ToArray();
			}
		}

		public static PlayerJoinData DeserializePJD(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			try
			{
				return Read(new BinaryReader(new MemoryStream(data)));
			}
			catch (IOException)
			{
				return null;
			}
		}

		private static PlayerJoinData Read(BinaryReader reader)
		{
			var result = new PlayerJoinData { selectedCharacter = new SelectedCharacter((CharacterType)reader.ReadByte(), reader.ReadByte()) };
			result.unlockCollection = new UnlockCollection { HasExclusiveKunioAndRiki = reader.ReadBoolean() };
			result.unlockCollection.heroes.Clear();
			for (int i = reader.ReadInt32(); i > 0; i--)
			{
				var hero = new Unlock((CharacterType)reader.ReadByte()) { moveUnlockFlags = reader.ReadUInt32(), xp = reader.ReadInt32() };
				string name = reader.ReadString();
				hero.customName = name.Length > 0 ? name : null;
				result.unlockCollection.heroes.Add(hero);
			}
			return result;
		}
	}
}
