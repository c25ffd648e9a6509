// Stand-in for the game engine's arena select menu: the arenas the definitions hold; choosing one closes the menu with it as the selected level.
using System.Collections.Generic;
using System.Linq;
using Common;
using Pixel3D;

namespace RCRU.Engine.UI
{
	public class ArenaSelectMenu : ListMenuHost
	{
		private readonly List<Levels.Level> arenas;
		public Levels.Level selectedLevel;

		public ArenaSelectMenu(Definitions definitions, GameMenu gameMenu, ArenaState arenaState, Levels.Level selectedLevel, bool networking)
			: base(gameMenu, null, new Position(-100, 170, 0), 200, 120)
		{
			arenas = Arenas(definitions);
			this.selectedLevel = selectedLevel ?? arenas[0];
			gameMenu.itemIndex = gameMenu.caretIndex = (byte)System.Math.Max(0, arenas.IndexOf(this.selectedLevel));
		}

		internal static List<Levels.Level> Arenas(Definitions definitions)
		{
			var arenas = definitions.levels.Values.Where(l => l.IsDefinedAsAnArena).OrderBy(l => l.path).ToList();
			if (arenas.Count == 0)
			{
				arenas.Add(definitions.VeryBoringLevel);
			}
			return arenas;
		}

		internal static string Name(Levels.Level level, Definitions definitions, Language language)
		{
			string path = level.path ?? string.Empty;
			return definitions.GetSingleString(path.Substring(path.LastIndexOf('\\') + 1), language);
		}

		protected override string TitleSymbol => "Choose arena";

		public override int GetCount(Definitions definitions) => arenas.Count;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => Name(arenas[itemIndex], definitions, language);

		public override bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			selectedLevel = arenas[itemIndex];
			gameMenu.Hide();
			return true;
		}
	}
}
