/*
 * Confirms deletion of the keyboard profile being edited. It adjusts the single selected keyboard
 * profile index, removes the profile, and points the parent menu back at the profiles menu.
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
	internal class DeleteKeyboardProfileModal : ModalMenu
	{
		private readonly LocalScreen screen;
		private readonly GameMenu parent;
		private readonly EditKeyboardMappingsMenu menu;

		public override string MessageTags => Symbols.DeleteProfile;

		public DeleteKeyboardProfileModal(LocalScreen screen, GameMenu parent, EditKeyboardMappingsMenu menu) : base(150, 50)
		{
			this.screen = screen;
			this.parent = parent;
			this.menu = menu;
		}

		public override TransitionDirection OnConfirm(IReadOnlyContext context)
		{
			List<KeyboardProfile> profiles = menu.inputProfilesMenu.keyboardProfiles;
			int currentProfileIndex = profiles.IndexOf(menu.profileUnderEdit);

			// A profile not found in the list (index -1) is neither removed nor used to shift the
			// selection, but the menu still returns to the profiles list.
			if (currentProfileIndex >= 0)
			{
				int chosenIndex = menu.inputProfilesMenu.keyboardProfileIndex;
				// For example, deleting index 1 of [0,1,2] moves a selection of 2 to 1 and a
				// selection of 1 to 0.
				if (chosenIndex == currentProfileIndex)
				{
					menu.inputProfilesMenu.keyboardProfileIndex = 0;
				}
				else if (chosenIndex > currentProfileIndex)
				{
					menu.inputProfilesMenu.keyboardProfileIndex = chosenIndex - 1;
				}

				profiles.RemoveAt(currentProfileIndex);
			}

			parent.host = menu.inputProfilesMenu;
			parent.Reset();

			screen.ScreenManager.DismissModal();
			return base.OnConfirm(context);
		}

		public override TransitionDirection OnCancel(IReadOnlyContext localContext)
		{
			// Cancel only resets the parent menu, and the profile list is left as it was.
			parent.Reset();
			screen.ScreenManager.DismissModal();
			return base.OnCancel(localContext);
		}
	}
}
