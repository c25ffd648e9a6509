// Stand-in for the RCRU engine: the bosses the HUD treats specially.
using Microsoft.Xna.Framework;
using Pixel3D;

namespace RCRU.Engine.Actors.Bosses
{
	public class Sentinel : Character
	{
	}

	public class Adam : Character
	{
		public void DrawSatMagicUi(CustomDrawContext drawContext, Position right, int satY, Rectangle top, int uiTopY, Rectangle bar, int uiBottomY)
		{
		}
	}
}
