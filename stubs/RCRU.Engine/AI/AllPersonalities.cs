// Stand-in for the RCRU engine's AI: the personalities of computer-run characters (none are loaded; there is no AI).
namespace RCRU.Engine.AI
{
	public class AllPersonalities
	{
		public static AllPersonalities LoadPackage(string path, object allMoveTables)
		{
			return new AllPersonalities();
		}
	}
}
