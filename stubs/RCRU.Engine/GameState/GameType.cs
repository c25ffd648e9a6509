// Stand-in for the RCRU engine: the two kinds of game.
namespace RCRU.Engine
{
	public enum GameType : byte
	{
		Story,
		Arena,
	}
}
