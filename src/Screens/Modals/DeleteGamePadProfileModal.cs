/*
 * Confirms deletion of the gamepad profile being edited. Each player's chosen profile index is
 * shifted before the profile is removed from the shared list, and the parent menu is then returned
 * to the profiles menu. Cancel resets the parent and dismisses without changing anything.
 */
using System;
using System.Collections.Generic;
using Common;
using RCRU.Engine;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Options;
using RCRU.Engine.LocalData;

namespace RCRU.Screens.Modals
{
	internal class DeleteGamePadProfileModal : ModalMenu
	{
		private readonly LocalScreen screen;
		private readonly GameMenu parent;
		private readonly EditGamePadMappingMenu menu;

		public override string MessageTags => Symbols.DeleteProfile;

		public DeleteGamePadProfileModal(LocalScreen screen, GameMenu parent, EditGamePadMappingMenu menu) : base(150, 50)
		{
			this.screen = screen;
			this.parent = parent;
			this.menu = menu;
		}

		public override TransitionDirection OnConfirm(IReadOnlyContext context)
		{
			List<GamePadProfile> profiles = menu.inputProfilesMenu.gamePadProfiles;
			// Looked up before removal, because the fix-up below compares against the old
			// position.
			int currentProfileIndex = profiles.IndexOf(menu.profileUnderEdit);

			for (int playerIndex = 0; playerIndex < menu.inputProfilesMenu.gamePadProfileIndices.Length; playerIndex++)
			{
				int chosenIndex = menu.inputProfilesMenu.gamePadProfileIndices[playerIndex];
				// For example, deleting index 1 of three profiles moves a player on 1 back to 0
				// and a player on 2 to 1, while a player on 0 is unchanged.
				if (chosenIndex == currentProfileIndex)
				{
					menu.inputProfilesMenu.gamePadProfileIndices[playerIndex] = 0;
				}
				else if (chosenIndex > currentProfileIndex)
				{
					menu.inputProfilesMenu.gamePadProfileIndices[playerIndex] = chosenIndex - 1;
				}
			}

			profiles.RemoveAt(currentProfileIndex);

			// Points the parent menu back at the profiles list host before it is reset.
			parent.host = menu.inputProfilesMenu;
			parent.Reset();

			screen.ScreenManager.DismissModal();
			return base.OnConfirm(context);
		}

		public override TransitionDirection OnCancel(IReadOnlyContext localContext)
		{
			parent.Reset();
			screen.ScreenManager.DismissModal();
			return base.OnCancel(localContext);
		}
	}
}
