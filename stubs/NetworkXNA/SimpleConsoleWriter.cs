// Stand-in for the maker's NetworkXNA library: puts network log lines on the game's on-screen console.
using Pixel3D;

namespace NetworkXNA
{
	public class SimpleConsoleWriter
	{
		readonly SimpleConsole console;

		public SimpleConsoleWriter(SimpleConsole console)
		{
			this.console = console;
		}

		public void WriteLine(string line)
		{
			console?.WriteLine(line);
		}
	}
}
