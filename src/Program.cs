/*
 * Attaches Costura's embedded-assembly loader before creating the game, then runs the game and
 * disposes it.
 */
using System;

namespace RCRU
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Costura.AssemblyLoader.Attach();
			using (var game = new RCRUGame(args))
			{
				game.Run();
			}
		}
	}
}
