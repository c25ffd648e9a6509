// Stand-in for the fwd.rollback library: the four players' input states for one frame.
using System;

namespace fwd.rollback
{
	public struct MultiInputState
	{
		public InputState Player1, Player2, Player3, Player4;

		public InputState this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return Player1;
					case 1: return Player2;
					case 2: return Player3;
					case 3: return Player4;
					default: throw new ArgumentOutOfRangeException(nameof(index));
				}
			}
			set
			{
				switch (index)
				{
					case 0: Player1 = value; break;
					case 1: Player2 = value; break;
					case 2: Player3 = value; break;
					case 3: Player4 = value; break;
					default: throw new ArgumentOutOfRangeException(nameof(index));
				}
			}
		}
	}
}
