// Stand-in for the RCRU engine: the four player slots of a game state (absent players are null), for indexing and foreach.
using System.Collections;
using System.Collections.Generic;
using RCRU.Engine.Actors;

namespace RCRU.Engine
{
	public struct EnumerablePlayers : IEnumerable<Character>
	{
		private readonly Character[] players;
		private readonly bool onlyActivePlayers;

		public EnumerablePlayers(Character[] players, bool onlyActivePlayers)
		{
			this.players = players;
			this.onlyActivePlayers = onlyActivePlayers;
		}

		public Character this[int index]
		{
			get
			{
				var player = players != null && index >= 0 && index < players.Length ? players[index] : null;
				return player != null && (player.active || !onlyActivePlayers) ? player : null;
			}
		}

		public int Count
		{
			get
			{
				int count = 0;
				for (int i = 0; players != null && i < players.Length; i++)
				{
					if (this[i] != null)
					{
						count++;
					}
				}
				return count;
			}
		}

		public int GetFirstPlayerIndex()
		{
			for (int i = 0; players != null && i < players.Length; i++)
			{
				if (this[i] != null)
				{
					return i;
				}
			}
			return -1;
		}

		public IEnumerator<Character> GetEnumerator()
		{
			for (int i = 0; players != null && i < players.Length; i++)
			{
				var player = this[i];
				if (player != null)
				{
					yield return player;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
