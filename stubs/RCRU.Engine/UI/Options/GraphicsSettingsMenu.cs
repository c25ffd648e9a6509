// Stand-in for the game engine's graphics settings menu: resolution, full screen, retrosity, damage numbers, vsync; Apply writes and applies them, and the keep-changes modal accepts or reverts.
using System.Collections.Generic;
using Common;
using RCRU.Engine.LocalData;

namespace RCRU.Engine.UI.Options
{
	// The game's post-process configurations ("retrosity"): how many there are, and choosing one (-1: none).
	public interface IPostProcessProvider
	{
		int Count { get; }
		void ApplyPostProcess(sbyte retrosity);
	}

	public class GraphicsSettingsMenu : SettingsMenu
	{
		private static readonly string[] Items = { "Resolution", "Full screen", "Retrosity", "Damage numbers", "VSync", "Apply", "Back" };
		private const int ApplyItem = 5;

		private struct Choice
		{
			public bool isFullScreen, displayDamage, vsync;
			public sbyte retrosity;
			public ushort screenWidth, screenHeight;
		}

		private readonly IPostProcessProvider postProcess;
		private readonly List<ushort[]> resolutions = new List<ushort[]>();
		private Choice choice, previous;

		public GraphicsSettingsMenu(GameMenu gameMenu, OptionsMenu parent, IPostProcessProvider postProcess, bool isFullScreen, sbyte retrosity, bool displayDamage, bool vsync, ushort screenWidth, ushort screenHeight)
			: base(gameMenu, parent)
		{
			this.postProcess = postProcess;
			choice = new Choice { isFullScreen = isFullScreen, retrosity = retrosity, displayDamage = displayDamage, vsync = vsync, screenWidth = screenWidth, screenHeight = screenHeight };
			previous = choice;
			// Whole zooms of the game's 360x224 that fit on the display.
			var display = Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
			for (ushort zoom = 1; zoom == 1 || (360 * zoom <= display.Width && 224 * zoom <= display.Height); zoom++)
			{
				resolutions.Add(new[] { (ushort)(360 * zoom), (ushort)(224 * zoom) });
			}
			if (ResolutionIndex < 0)
			{
				resolutions.Insert(0, new[] { screenWidth, screenHeight });
			}
		}

		// True from Apply (with something changed) until the change is accepted or reverted.
		public bool GraphicsDidChange { get; private set; }

		private int ResolutionIndex => resolutions.FindIndex(r => r[0] == choice.screenWidth && r[1] == choice.screenHeight);

		protected override string TitleSymbol => "Graphics";

		public override int GetCount(Definitions definitions) => Items.Length;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => Text(definitions, Items[itemIndex], language);

		protected override string GetValue(int itemIndex, Definitions definitions, Language language)
		{
			switch (itemIndex)
			{
				case 0:
					return choice.screenWidth + "x" + choice.screenHeight;
				case 1:
					return OnOff(definitions, choice.isFullScreen, language);
				case 2:
					return choice.retrosity < 0 ? OnOff(definitions, false, language) : (choice.retrosity + 1).ToString();
				case 3:
					return OnOff(definitions, choice.displayDamage, language);
				case 4:
					return OnOff(definitions, choice.vsync, language);
			}
			return null;
		}

		protected override void ChangeValue(IReadOnlyContext context, int itemIndex, int direction, IAudioPlayer audioPlayer)
		{
			switch (itemIndex)
			{
				case 0:
					var resolution = resolutions[((ResolutionIndex < 0 ? 0 : ResolutionIndex) + direction + resolutions.Count) % resolutions.Count];
					choice.screenWidth = resolution[0];
					choice.screenHeight = resolution[1];
					break;
				case 1:
					choice.isFullScreen = !choice.isFullScreen;
					break;
				case 2:
					int count = (postProcess != null ? postProcess.Count : 0) + 1;
					choice.retrosity = (sbyte)((choice.retrosity + 1 + direction + count) % count - 1);
					break;
				case 3:
					choice.displayDamage = !choice.displayDamage;
					break;
				case 4:
					choice.vsync = !choice.vsync;
					break;
			}
		}

		public override bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			if (itemIndex != ApplyItem)
			{
				return base.SelectItemAt(itemIndex, context, definitions, audioPlayer, loc, playerIndex);
			}
			if (Apply(context, choice))
			{
				GraphicsDidChange = true;
			}
			return false;
		}

		public void AcceptGraphicsChanges()
		{
			previous = choice;
			GraphicsDidChange = false;
		}

		public void RevertToPreviousGraphics(IReadOnlyContext context)
		{
			choice = previous;
			Apply(context, previous);
			GraphicsDidChange = false;
		}

		// The window was resized from outside: that size is now both the choice and what a revert goes back to.
		public void SetScreenDimensionsExternally(ushort screenWidth, ushort screenHeight)
		{
			choice.screenWidth = previous.screenWidth = screenWidth;
			choice.screenHeight = previous.screenHeight = screenHeight;
		}

		// Writes the choice to the settings and applies it; tells whether anything changed.
		private bool Apply(IReadOnlyContext context, Choice apply)
		{
			if (!context.TryGetLocalSettings(out LocalSettings settings))
			{
				return false;
			}
			bool changed = settings.isFullScreen != apply.isFullScreen || settings.retrosity != apply.retrosity || settings.displayDamage != apply.displayDamage
				|| settings.vsync != apply.vsync || settings.screenWidth != apply.screenWidth || settings.screenHeight != apply.screenHeight;
			bool retrosityChanged = settings.retrosity != apply.retrosity;
			settings.isFullScreen = apply.isFullScreen;
			settings.retrosity = apply.retrosity;
			settings.displayDamage = apply.displayDamage;
			settings.vsync = apply.vsync;
			settings.screenWidth = apply.screenWidth;
			settings.screenHeight = apply.screenHeight;
			settings.WriteToFile();
			settings.ApplyGraphicsChanges();
			if (retrosityChanged && postProcess != null)
			{
				postProcess.ApplyPostProcess(apply.retrosity);
			}
			return changed;
		}
	}
}
