// Stand-in for the RCRU engine: the arena's settings and score - which slots are players or computer fighters, their teams, the clock.
using RCRU.Engine.Actors;

namespace RCRU.Engine
{
	public class ArenaState
	{
		public const byte SlotEmpty = 0, SlotPlayer = 1, SlotCpu = 2;

		public byte[] slotStates = new byte[4];
		public byte[] teamIndices = { 0, 1, 2, 3 };
		public byte winningTeamIndex = 0xFF;
		public int? timeLimit = 99 * 60;
		public int? timeRemaining;
		public Character[] cpuPlayers = new Character[4];

		public Character GetCpuPlayer(RCRUGameState gameState, int slot)
		{
			return slotStates[slot] == SlotCpu ? cpuPlayers[slot] : null;
		}
	}
}
