// Stand-in for the game engine's input profile menus: choose the keyboard and each player's gamepad profile, make and edit profiles, reset to defaults; Save keeps the changes, leaving with changes asks first.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using Microsoft.Xna.Framework.Input;
using Pixel3D;
using RCRU.Engine.LocalData;

namespace RCRU.Engine.UI.Options
{
	public class InputProfilesMenu : SettingsMenu, IResetToDefaults, IAbandonChanges
	{
		private static readonly string[] Items =
		{
			"Keyboard", "Player 1 gamepad", "Player 2 gamepad", "Player 3 gamepad", "Player 4 gamepad", "Rumble",
			"Edit keyboard profile", "Edit gamepad profile", "New keyboard profile", "New gamepad profile", "Reset to defaults", "Save", "Back",
		};
		private const int RumbleItem = 5, SaveItem = 11;

		// Working copies: the settings change only on Save.
		public List<KeyboardProfile> keyboardProfiles;
		public List<GamePadProfile> gamePadProfiles;
		public int keyboardProfileIndex;
		public int[] gamePadProfileIndices;

		private bool rumble;
		private string saved;
		private bool exitRequested;

		public InputProfilesMenu(GameMenu gameMenu, OptionsMenu parent, Definitions definitions, int[] gamePadProfileIndices, int keyboardProfileIndex,
			List<GamePadProfile> gamePadProfiles, List<KeyboardProfile> keyboardProfiles, bool rumble)
			: base(gameMenu, parent)
		{
			this.gamePadProfileIndices = (int[])gamePadProfileIndices.Clone();
			this.keyboardProfileIndex = keyboardProfileIndex;
			this.gamePadProfiles = gamePadProfiles.Select(p => p.Clone()).ToList();
			this.keyboardProfiles = keyboardProfiles.Select(p => p.Clone()).ToList();
			this.rumble = rumble;
			saved = Signature();
		}

		public bool IsWaitingToReset { get; set; }

		public bool IsDirty => exitRequested;

		protected override string TitleSymbol => "Controls";

		public override int GetCount(Definitions definitions) => Items.Length;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => Text(definitions, Items[itemIndex], language);

		protected override string GetValue(int itemIndex, Definitions definitions, Language language)
		{
			if (itemIndex == 0)
			{
				return Name(keyboardProfiles, keyboardProfileIndex, p => p.name);
			}
			if (itemIndex <= 4)
			{
				return Name(gamePadProfiles, gamePadProfileIndices[itemIndex - 1], p => p.name);
			}
			return itemIndex == RumbleItem ? OnOff(definitions, rumble, language) : null;
		}

		private static string Name<T>(List<T> profiles, int index, System.Func<T, string> name)
		{
			return index >= 0 && index < profiles.Count ? name(profiles[index]) : "-";
		}

		protected override void ChangeValue(IReadOnlyContext context, int itemIndex, int direction, IAudioPlayer audioPlayer)
		{
			if (itemIndex == 0 && keyboardProfiles.Count > 0)
			{
				keyboardProfileIndex = (keyboardProfileIndex + direction + keyboardProfiles.Count) % keyboardProfiles.Count;
			}
			else if (itemIndex >= 1 && itemIndex <= 4 && gamePadProfiles.Count > 0)
			{
				gamePadProfileIndices[itemIndex - 1] = (gamePadProfileIndices[itemIndex - 1] + direction + gamePadProfiles.Count) % gamePadProfiles.Count;
			}
			else if (itemIndex == RumbleItem)
			{
				rumble = !rumble;
			}
		}

		public override bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			switch (itemIndex)
			{
				case 6:
				case 8:
					if (keyboardProfiles.Count == 0)
					{
						keyboardProfiles.Add(KeyboardProfile.CreateDefault("Keyboard"));
					}
					keyboardProfileIndex = Clamp(keyboardProfileIndex, keyboardProfiles.Count);
					if (itemIndex == 8)
					{
						var copy = keyboardProfiles[keyboardProfileIndex].Clone();
						copy.name = "Keyboard " + (keyboardProfiles.Count + 1);
						keyboardProfiles.Add(copy);
						keyboardProfileIndex = keyboardProfiles.Count - 1;
					}
					OpenHost(new EditKeyboardMappingsMenu(gameMenu, this, keyboardProfiles[keyboardProfileIndex]));
					return false;
				case 7:
				case 9:
					if (gamePadProfiles.Count == 0)
					{
						gamePadProfiles.Add(GamePadProfile.CreateDefault("Gamepad"));
					}
					int player = playerIndex >= 0 && playerIndex < 4 ? playerIndex : 0;
					gamePadProfileIndices[player] = Clamp(gamePadProfileIndices[player], gamePadProfiles.Count);
					if (itemIndex == 9)
					{
						var copy = gamePadProfiles[gamePadProfileIndices[player]].Clone();
						copy.name = "Gamepad " + (gamePadProfiles.Count + 1);
						gamePadProfiles.Add(copy);
						gamePadProfileIndices[player] = gamePadProfiles.Count - 1;
					}
					OpenHost(new EditGamePadMappingMenu(gameMenu, this, gamePadProfiles[gamePadProfileIndices[player]]));
					return false;
				case 10:
					IsWaitingToReset = true;
					return false;
				case SaveItem:
					Save(context);
					base.ExitToParentMenu(context, audioPlayer);
					return false;
			}
			if (itemIndex <= RumbleItem)
			{
				ChangeValue(context, itemIndex, 1, audioPlayer);
			}
			else
			{
				ExitToParentMenu(context, audioPlayer);
			}
			return false;
		}

		private static int Clamp(int index, int count) => index >= 0 && index < count ? index : 0;

		// Back or cancel: straight out when nothing changed, else the abandon-changes question.
		public override void ExitToParentMenu(IReadOnlyContext context, IAudioPlayer audioPlayer)
		{
			if (Signature() != saved)
			{
				exitRequested = true;
			}
			else
			{
				base.ExitToParentMenu(context, audioPlayer);
			}
		}

		public void AbandonChanges()
		{
			exitRequested = false;
			base.ExitToParentMenu(null, null);
		}

		public void PreserveChanges()
		{
			exitRequested = false;
		}

		public void ResetToDefaults(IReadOnlyContext context)
		{
			var defaults = new InputBindings();
			defaults.SetDefaultKeyboardProfiles();
			defaults.SetDefaultGamepadProfiles();
			keyboardProfiles = defaults.KeyboardProfiles;
			keyboardProfileIndex = defaults.KeyboardProfileIndex;
			gamePadProfiles = defaults.GamePadProfiles;
			gamePadProfileIndices = defaults.GamePadProfileIndices;
			rumble = true;
		}

		private void Save(IReadOnlyContext context)
		{
			if (!context.TryGetLocalSettings(out LocalSettings settings))
			{
				return;
			}
			var bindings = settings.inputBindings;
			bindings.KeyboardProfiles.Clear();
			bindings.KeyboardProfiles.AddRange(keyboardProfiles);
			bindings.GamePadProfiles.Clear();
			bindings.GamePadProfiles.AddRange(gamePadProfiles);
			bindings.KeyboardProfileIndex = Clamp(keyboardProfileIndex, keyboardProfiles.Count);
			for (int i = 0; i < gamePadProfileIndices.Length; i++)
			{
				bindings.GamePadProfileIndices[i] = Clamp(gamePadProfileIndices[i], gamePadProfiles.Count);
			}
			bindings.WriteToFileAndSync();
			settings.rumble = rumble;
			settings.WriteToFile();
			keyboardProfiles = keyboardProfiles.Select(p => p.Clone()).ToList();
			gamePadProfiles = gamePadProfiles.Select(p => p.Clone()).ToList();
			saved = Signature();
		}

		private string Signature()
		{
			var text = new StringBuilder().Append(keyboardProfileIndex).Append(';').Append(string.Join(",", gamePadProfileIndices)).Append(';').Append(rumble);
			foreach (var p in keyboardProfiles)
			{
				text.Append(';').Append(p.name).Append(':').Append(string.Join("|", p.keys.Select(k => string.Join("+", k))));
			}
			foreach (var p in gamePadProfiles)
			{
				text.Append(';').Append(p.name).Append(':').Append(string.Join("|", p.buttons));
			}
			return text.ToString();
		}
	}

	// A profile's page: item 0 deletes it (the options screen asks first); the first profile of each kind is the built-in one, read-only.
	public abstract class ProfileMenu<T> : ListMenuHost where T : class
	{
		public readonly InputProfilesMenu inputProfilesMenu;
		public readonly T profileUnderEdit;

		protected ProfileMenu(GameMenu gameMenu, IGameMenuHost parent, InputProfilesMenu inputProfilesMenu, T profileUnderEdit)
			: base(gameMenu, parent, new Position(-174, 183, 0), 348, 180)
		{
			this.inputProfilesMenu = inputProfilesMenu;
			this.profileUnderEdit = profileUnderEdit;
		}

		protected abstract List<T> Profiles { get; }

		protected abstract string ProfileName { get; }

		public bool IsReadOnly => Profiles.IndexOf(profileUnderEdit) <= 0;

		protected override string TitleSymbol => ProfileName;

		public override bool TryGetTitle(CustomDrawContext drawContext, out string title, out Microsoft.Xna.Framework.Color color)
		{
			base.TryGetTitle(drawContext, out title, out color);
			title = ProfileName + (IsReadOnly ? " (" + Text(drawContext.definitions, "Read only", drawContext.localSettings.language) + ")" : "");
			return true;
		}

		protected override bool IsEnabled(int itemIndex) => !IsReadOnly;

		protected override bool IsAdjustable(int itemIndex) => false;

		protected static TagSet ButtonTags(int button) => new TagSet(((PlayerButton)button).ToString());

		protected string DeleteLabel(Definitions definitions, Language language) => Text(definitions, "Delete profile", language);

		// Items the options screen acts on (delete, capture) are chosen only on a profile that may change.
		protected bool Choose(IAudioPlayer audioPlayer)
		{
			if (IsReadOnly)
			{
				audioPlayer?.PlayCueGlobal(CueName.NavNegativeSound);
			}
			return !IsReadOnly;
		}
	}

	public class EditKeyboardMappingsMenu : ProfileMenu<KeyboardProfile>
	{
		private const int KeySets = 2;

		public EditKeyboardMappingsMenu(GameMenu gameMenu, InputProfilesMenu inputProfilesMenu, KeyboardProfile profileUnderEdit)
			: base(gameMenu, inputProfilesMenu, inputProfilesMenu, profileUnderEdit)
		{
		}

		protected override List<KeyboardProfile> Profiles => inputProfilesMenu.keyboardProfiles;

		protected override string ProfileName => profileUnderEdit.name;

		public override int GetCount(Definitions definitions) => 1 + KeySets;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language)
		{
			return itemIndex == 0 ? DeleteLabel(definitions, language) : Text(definitions, itemIndex == 1 ? "Main keys" : "Other keys", language);
		}

		protected override bool IsEnabled(int itemIndex) => itemIndex > 0 || !IsReadOnly;

		public override bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			if (itemIndex == 0)
			{
				return Choose(audioPlayer);
			}
			OpenHost(new EditKeyboardMappingMenu(gameMenu, this, itemIndex - 1));
			return false;
		}
	}

	// One key for each button; keySet 0 is each button's first key, 1 its second.
	public class EditKeyboardMappingMenu : ProfileMenu<KeyboardProfile>
	{
		private readonly int keySet;

		public EditKeyboardMappingMenu(GameMenu gameMenu, EditKeyboardMappingsMenu parent, int keySet)
			: base(gameMenu, parent, parent.inputProfilesMenu, parent.profileUnderEdit)
		{
			this.keySet = keySet;
		}

		protected override List<KeyboardProfile> Profiles => inputProfilesMenu.keyboardProfiles;

		protected override string ProfileName => profileUnderEdit.name;

		public override int GetCount(Definitions definitions) => PlayerInput.ButtonCount;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => definitions.GetSingleString(ButtonTags(itemIndex), language);

		protected override string GetValue(int itemIndex, Definitions definitions, Language language)
		{
			Keys[] keys = profileUnderEdit.keys[itemIndex];
			return keySet < keys.Length ? keys[keySet].ToString() : "-";
		}

		public TagSet GetButtonTags(int itemIndex) => ButtonTags(itemIndex);

		public override bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			return Choose(audioPlayer);
		}

		public void SetKeyboardProfileKey(IReadOnlyContext context, int itemIndex, Keys key)
		{
			var keys = profileUnderEdit.keys[itemIndex].ToList();
			if (keySet < keys.Count)
			{
				keys[keySet] = key;
			}
			else
			{
				keys.Add(key);
			}
			profileUnderEdit.keys[itemIndex] = keys.ToArray();
		}
	}

	// Item 0 deletes the profile, items 1 on set each button (a mask of pad buttons).
	public class EditGamePadMappingMenu : ProfileMenu<GamePadProfile>
	{
		public EditGamePadMappingMenu(GameMenu gameMenu, InputProfilesMenu inputProfilesMenu, GamePadProfile profileUnderEdit)
			: base(gameMenu, inputProfilesMenu, inputProfilesMenu, profileUnderEdit)
		{
		}

		protected override List<GamePadProfile> Profiles => inputProfilesMenu.gamePadProfiles;

		protected override string ProfileName => profileUnderEdit.name;

		public override int GetCount(Definitions definitions) => 1 + PlayerInput.ButtonCount;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language)
		{
			return itemIndex == 0 ? DeleteLabel(definitions, language) : definitions.GetSingleString(ButtonTags(itemIndex - 1), language);
		}

		protected override string GetValue(int itemIndex, Definitions definitions, Language language)
		{
			return itemIndex == 0 ? null : profileUnderEdit.buttons[itemIndex - 1].ToString();
		}

		public TagSet GetButtonTags(int itemIndex) => ButtonTags(itemIndex - 1);

		public override bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			return Choose(audioPlayer);
		}

		public void SetGamePadProfileButton(IReadOnlyContext context, int itemIndex, Microsoft.Xna.Framework.Input.Buttons button)
		{
			profileUnderEdit.buttons[itemIndex - 1] = button;
		}
	}
}
