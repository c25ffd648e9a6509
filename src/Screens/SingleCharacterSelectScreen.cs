/*
 * Shows one player's character-select menu over an animated background. Initialize picks the
 * background and starts the title music, and it runs at construction and again on every Reset.
 * Each frame the background advances and is drawn first. The hosted menu updates and draws only
 * while SetHostOrForceExit succeeds.
 */
using Microsoft.Xna.Framework;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.UI;

namespace RCRU.Screens
{
	internal class SingleCharacterSelectScreen : HostLinkedLocalScreen<CharacterSelectMenu>
	{
		private AnimationPlayer background;
		private readonly GameType gameType;

		public SingleCharacterSelectScreen(int playerIndex, RCRUGame game, UIContext uiContext, CharacterSelectMenu menu, LocalScreen parent) :
			base(uiContext, game, parent, playerIndex, menu)
		{
			// Read before Initialize runs, because Initialize uses it to choose the background.
			this.gameType = menu.gameType;

			this.Initialize();
		}

		protected override void Initialize()
		{
			// Arena games use the background tagged Background plus Red, and every other game type
			// uses plain Background.
			this.background = (gameType == GameType.Arena) ?
				new AnimationPlayer(game.definitions.characterSelectScreen[new TagSet(Symbols.Background, Symbols.Red)]):
				new AnimationPlayer(game.definitions.characterSelectScreen[Symbols.Background]);
			
			uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic, true, false);
		}

		public override void Reset(GameMenu gameMenu)
		{
			base.Reset(gameMenu);
			this.Initialize();

			localHost.Show(playerIndex);
		}
		
		protected override void UpdateScreen(GameMenu gameMenu)
		{
			// Ticks before the host check, so the animation keeps moving even when that check
			// fails.
			this.background.Tick();

			if (!SetHostOrForceExit(gameMenu))
				return;
			base.UpdateScreen(null);
		}

		protected override void DrawScreen(DrawableGameMenu gameMenu)
		{
			// The background is drawn first so the menu is drawn on top of it.
			Draw(background.CurrentFrame, Position.Zero, false);

			if (!SetHostOrForceExit(gameMenu))
				return;

			localHost.Draw(DrawContext, true, true, true);
			base.DrawScreen(null);
		}
	}
}
