/*
 * Shows a one-line prompt asking the player to press a gamepad button for one mapping row, and
 * checks the pad on each input frame. CustomInput forwards to TryCaptureInput. If exactly one
 * button was pressed, TryCaptureInput stores it through the editing menu and advances the parent
 * menu's selection. If some other input arrives without a single button, it backs out instead.
 * Either way the chosen transition direction is saved in a field that Transition reports, and the
 * modal is then dismissed. Update must run before drawing so that Width reflects the measured
 * message.
 */
using System;
using Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Pixel3D;
using RCRU.Engine;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Options;
using RCRU.Engine.LocalData;
using static Common.GlobalInput;

namespace RCRU.Screens.Modals
{
	public class CaptureGamePadInputModal : IDrawableGameMenuHost
	{
		/// <summary>
		/// Written by TryCaptureInput just before dismissal and reported through Transition. It
		/// keeps its default value until a capture or a back-out happens.
		/// </summary>
		TransitionDirection direction;

		/// <summary>
		/// Every Buttons value, cached once and scanned on each capture frame.
		/// </summary>
		private static readonly Array AllXnaButtons = Enum.GetValues(typeof(Buttons));

		private readonly LocalScreen screen;
		private readonly GameMenu parent;
		private readonly EditGamePadMappingMenu previousMenu;
		private readonly int itemIndex;
		private readonly TagSet buttonTags;

		public int Width { get; private set; }
		public int Height => 35;

		public Position Position
		{
			get
			{
				// Centres the box horizontally. With Width 216 this gives x = -108, and y = 112 +
				// 35/2 = 129.
				int x = this.Width / 2;
				int y = 112 + this.Height / 2;
				return new Position(-x, y, 0);
			}
		}

		public int ItemsPerPage => 0;

		public int GetCount(Definitions definitions) => 0;

		public bool IsCircular => true;

		public bool UseLeftRightNavigation => true;

		public bool UseLeftRightSelection => false;

		public bool UseDefaultPagingInput => true;

		public bool DeferLayout => false;

		public TransitionDirection? Transition => direction;

		public bool HasBackground => true;

		public bool ShouldDrawCaret(int itemIndex) => false;

		public TagSet ConfirmTags => new TagSet(Symbols.Yes);

		public TagSet CancelTags => new TagSet(Symbols.No);

		public TagSet TitleTags => new TagSet(Symbols.AreYouSure);

		public TagSet MessageTags => new TagSet(Symbols.GamepadMappings, Symbols.Prompt);

		public CaptureGamePadInputModal(
			LocalScreen screen,
			GameMenu parent,
			EditGamePadMappingMenu previousMenu,
			int itemIndex,
			TagSet buttonTags)
		{
			this.screen = screen;
			this.parent = parent;
			this.previousMenu = previousMenu;
			this.itemIndex = itemIndex;
			this.buttonTags = buttonTags;
		}

		public string GetMessageText(Definitions definitions, Language language)
		{
			return string.Format(
				definitions.GetSingleString(this.MessageTags, language),
				definitions.GetSingleString(this.buttonTags, language));
		}

		public bool TryGetTitle(CustomDrawContext drawContext, out string title, out Color color)
		{
			return previousMenu.TryGetTitle(drawContext, out title, out color);
		}

		public void Update(IReadOnlyContext context, Definitions definitions)
		{
			// Without local settings the width keeps its last value, which is 0 before the first
			// successful update.
			if (!context.TryGetLocalSettings(out LocalSettings localSettings))
				return;
			string modalMessage = GetMessageText(definitions, localSettings.language);
			const int padding = 8;
			// The width is the measured message plus 8 pixels on each side, so a message 200 wide
			// gives 216.
			int modalWidth =
				padding +
				(int)localSettings.defaultFont.MeasureString(modalMessage).X +
				padding;
			Width = modalWidth;
		}

		private void TryCaptureInput(IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, PlayerInput input, int playerIndex)
		{
			// True when any player's input saw any press this frame. It lets the modal back out
			// when no single gamepad button was captured.
			bool anythingElseWentDown = false;
			for (int i = 0; i < context.AllPlayerInputs.Length; i++)
			{
				if (context.AllPlayerInputs[i].AnythingWentDown())
				{
					anythingElseWentDown = true;
					break;
				}
			}

			// ORs together every button that went down this frame on this pad, so buttons pressed
			// together produce several set bits.
			Buttons combined = 0;
			foreach (Buttons button in AllXnaButtons)
			{
				if (Input.GamePadButtonWentDown(playerIndex, button))
				{
					combined |= button;
				}
			}

			int combinedBitCount = IntegerExtensions.CountBitsSet((int)combined);
			// Exactly one set bit means a single button, such as A pressed alone. Two buttons
			// together (2 bits) or none (0) fall through to default.
			switch (combinedBitCount)
			{
				case 1:
					previousMenu.SetGamePadProfileButton(context, itemIndex, combined);
					parent.ResetSelectedItemIndex();
					// Moves the parent to the next row once the mapping is stored.
					parent.NextItem(context, definitions, audioPlayer, false);
					// The positive cue plays only when this same input carries no directional
					// press.
					if (
						!input.WentDown(PlayerButton.Left) &&
						!input.WentDown(PlayerButton.Right) &&
						!input.WentDown(PlayerButton.Up) &&
						!input.WentDown(PlayerButton.Down))
					{
						audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
					}
					direction = TransitionDirection.RightToLeft;
					break;
				default:
					// Several buttons or none, combined with some other press, backs out with the
					// negative cue. With no press at all the method returns, and the modal stays
					// open for the next frame.
					if (anythingElseWentDown)
					{
						parent.ResetSelectedItemIndex();
						audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
						direction = TransitionDirection.LeftToRight;
						break;
					}
					return;
			}
			// Reached only from the single-button branch and the back-out branch.
			screen.ScreenManager.DismissModal();
		}

		public Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink)
		{
			Position drawPos = itemPosition;

			if (itemIndex == 0 && this.MessageTags != null)
			{
				Position messageDrawPos = itemPosition;
				// The message takes the upper half of the box: 15 left of the item, Y flipped plus
				// 12, the full Width and Height/2 = 17 high.
				Rectangle messageRect = new Rectangle(messageDrawPos.X - 15, -messageDrawPos.Y + 12, this.Width, this.Height / 2);

				string text = GetMessageText(drawContext.definitions, drawContext.localSettings.language);

				drawContext.DrawAlignedString(
					drawContext.defaultFont,
					text,
					messageRect,
					CustomDrawContext.Alignment.MiddleCenter,
					Color.White);
			}

			return drawPos;
		}

		/// <summary>
		/// Confirm and cancel items do nothing here, because all capture goes through CustomInput.
		/// </summary>
		public bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			return false;
		}

		public bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			return false;
		}

		public void CustomInput(
			IReadOnlyContext context,
			IAudioPlayer audioPlayer,
			ILocalizationProvider loc,
			PlayerInput input,
			int playerIndex)
		{
			TryCaptureInput(context, context.Definitions, audioPlayer, input, playerIndex);
		}

		public bool OnPreviousItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer)
		{
			return true;
		}

		public bool OnNextItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer)
		{
			return true;
		}

		public Microsoft.Xna.Framework.Rectangle? GetItemHitZone(Position start, int itemIndex) => null;
	}
}
