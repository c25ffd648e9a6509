// Stand-in for the game engine's display post-process settings (the "retrosity" choices); the built-in one needs no shader or palette files.
using System.Collections.Generic;

namespace RCRU.Engine
{
	public class DisplayPostProcessConfiguration
	{
		public string name;
		internal ScreenEffect screenEffect;
		public bool paletteEffect;
		public string palettePath;
		public bool analogueEffect;
		public float analogueSharp, analoguePersistence, analogueBleed, analogueArtifacts;

		public static readonly List<DisplayPostProcessConfiguration> builtIn = new List<DisplayPostProcessConfiguration>
		{
			new DisplayPostProcessConfiguration { name = "Sharp pixels", screenEffect = ScreenEffect.None },
		};
	}
}
