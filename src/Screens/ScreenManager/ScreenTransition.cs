using Microsoft.Xna.Framework;
using RCRU.Engine.UI;

namespace RCRU.Screens
{
	public enum ScreenTransition
	{
		TransitionOn,
		Active,
		TransitionOff,
		Hidden
	}
}
