// Stand-in for the RCRU engine: the 11 bytes a hosted game advertises - game type, language, and each player's character and skin.
using Common;
using RCRU.Engine.Actors;

namespace RCRU.Engine
{
	public class DiscoveryData
	{
		public const int Size = 11;

		private readonly byte[] data = new byte[Size];

		public DiscoveryData(byte[] applicationData)
		{
			if (applicationData != null)
			{
				System.Array.Copy(applicationData, data, System.Math.Min(Size, applicationData.Length));
			}
		}

		public GameType GameType
		{
			get { return (GameType)data[0]; }
		}

		public Language Language
		{
			get { return (Language)data[1]; }
		}

		public int PlayerCount
		{
			get { return data[2]; }
		}

		public CharacterType GetPlayerCharacterType(int index)
		{
			return (CharacterType)data[3 + index];
		}

		public int GetPlayerSelectedSkinIndex(int index)
		{
			return data[7 + index];
		}

		public static void Write(byte[] data, RCRUGameState gameState)
		{
			System.Array.Clear(data, 0, data.Length);
			data[0] = (byte)gameState.gameType;
			data[1] = (byte)gameState.language;
			int count = 0;
			foreach (Character player in gameState.GetAllPlayers(false))
			{
				data[3 + count] = (byte)player.Type;
				data[7 + count] = player.skinIndex;
				count++;
			}
			data[2] = (byte)count;
		}
	}
}
