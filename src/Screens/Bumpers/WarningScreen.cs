// The game's warning bumper: a localized warning shown over a bumper background until it ends or a key skips it.
using Microsoft.Xna.Framework;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;

namespace RCRU.Screens
{
	internal class WarningScreen : BumperScreen
	{
		private readonly string messageSymbol;

		public WarningScreen(UIContext uiContext, LocalContext localContext, RCRUGame game, LocalScreen nextScreen, Animation background, string messageSymbol)
			: base(uiContext, localContext, game, nextScreen, background, null)
		{
			this.messageSymbol = messageSymbol;
		}

		protected override bool MusicIsOneShot => true;

		protected override void DrawScreen(DrawableGameMenu gameMenu)
		{
			// The base drawing runs first, so the text drawn below lands on top of it.
			base.DrawScreen(gameMenu);

			var lines = uiContext.loc.GetSingleString(messageSymbol).Split('\n');
			// Lines are 15 units apart and the block is centred on y = 0: three lines give -45 / 2
			// = -22 (integer division), so their tops are at -22, -7 and 8.
			var y = -(lines.Length * 15) / 2;
			foreach (var line in lines)
			{
				// Each line gets a rectangle exactly its measured width, centred on x = 0.
				var width = (int)uiContext.defaultFont.MeasureString(line).X;
				DrawContext.DrawAlignedString(uiContext.defaultFont, line, new Rectangle(-width / 2, y, width, 15), CustomDrawContext.Alignment.Center, Common.NESColors.White);
				y += 15;
			}
		}
	}
}
