// Stand-in for the RCRU engine: what a save has unlocked for one hero (its moves and level).
namespace RCRU.Engine.Unlocks
{
	public class Unlock
	{
		public CharacterType characterType;
		public string customName;
		public uint moveUnlockFlags;
		public int xp;

		private Unlock()
		{
		}

		public Unlock(CharacterType characterType)
		{
			this.characterType = characterType;
		}

		public byte Level => RPG.GetLevelForXp(xp);
	}
}
