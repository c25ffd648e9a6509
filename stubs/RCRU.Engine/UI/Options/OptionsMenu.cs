// Stand-in for the game engine's options menu: graphics, audio, gameplay, controls, back. The options screen opens the chosen menu; in a pause menu gameplay and back are handled here.
using Common;
using Pixel3D;

namespace RCRU.Engine.UI.Options
{
	public class OptionsMenu : ListMenuHost
	{
		private static readonly string[] Items = { "Graphics", "Audio", "Gameplay", "Controls", "Back" };
		private const int GameplayItem = 2, BackItem = 4;

		public readonly bool fromTitleScreen;

		public OptionsMenu(GameMenu gameMenu, Position position, bool fromTitleScreen)
			: base(gameMenu, gameMenu.host, position, 348, 100)
		{
			this.fromTitleScreen = fromTitleScreen;
		}

		protected override string TitleSymbol => Symbols.Options;

		public override int GetCount(Definitions definitions) => Items.Length;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => Text(definitions, Items[itemIndex], language);

		public override bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			if (!fromTitleScreen && itemIndex == GameplayItem)
			{
				OpenHost(new SimulationGameplaySettingsMenu(gameMenu, this));
				return false;
			}
			if (!fromTitleScreen && itemIndex == BackItem)
			{
				ExitToParentMenu(context, audioPlayer);
			}
			return true;
		}
	}
}
