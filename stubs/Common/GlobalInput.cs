// Stand-in for the maker's Common library: global keyboard, mouse and developer-key input.
namespace Common
{
	public static class GlobalInput
	{
		public static class Input
		{
		}

		public static class DevKey
		{
		}

		public static class DevMode
		{
		}

		public static class Gamepad
		{
		}
	}
}
