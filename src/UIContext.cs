// The game's UI context: the services every screen reads.
using Microsoft.Xna.Framework.Graphics;
using RCRU.Engine;
using RCRU.Engine.LocalData;
using RCRU.Screens;

namespace RCRU
{
	public class UIContext
	{
		public Definitions definitions;
		public LocalSettings localSettings;
		public IAudioPlayer audioPlayer;
		public ILocalizationProvider loc;
		public SpriteFont standardFont;
		public SpriteFont thinFontJP;
		public HUD hud;

		public SpriteFont defaultFont => standardFont;
	}
}
