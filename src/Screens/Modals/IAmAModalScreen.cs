/*
 * Defines a one-method contract, Dismiss, that code can call on any implementing screen without
 * knowing its concrete type.
 */
using System.Diagnostics.CodeAnalysis;
using Common;
using Microsoft.Xna.Framework;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Configuration;
using RCRU.Engine;
using RCRU.Engine.Animations;
using RCRU.Helpers;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Options;

namespace RCRU.Screens.Modals
{
	public interface IAmAModalScreen
	{
		void Dismiss();
	}
}
