// Stand-in for the RCRU engine: which of the four player inputs a peer supplies.
using System;

namespace RCRU.Engine
{
	[Flags]
	public enum InputAssignment
	{
		None = 0,
		Player1 = 1,
		Player2 = 2,
		Player3 = 4,
		Player4 = 8,
	}

	public static class InputAssignmentExtensions
	{
		public static int GetFirstAssignedPlayerIndex(this InputAssignment assignment)
		{
			for (int i = 0; i < 4; i++)
			{
				if (((int)assignment & (1 << i)) != 0)
					return i;
			}
			return -1;
		}
	}
}
