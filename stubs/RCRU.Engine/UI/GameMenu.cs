// Stand-in for the game engine's UI: a menu over a host's items - item and caret movement, paging, select and cancel, show and hide.
using System;

namespace RCRU.Engine.UI
{
	public class GameMenu
	{
		// playerIndex: the player whose input drives the menu; -1 is anyone, -9 is hidden (cancelled or closed).
		private const sbyte Hidden = -9;
		private const int TransitionTicks = 8;

		public IGameMenuHost host;
		public sbyte playerIndex = -1;
		public byte itemIndex, caretIndex, pageStart;
		public sbyte selectedItemIndex = -1;

		protected int transitionTicks;
		protected bool hiding;
		protected TransitionDirection transitionDirection;

		public bool IsTransitioning
		{
			get { return transitionTicks > 0; }
		}

		// How far the current transition has left to go, 1 down to 0.
		protected float TransitionRemaining
		{
			get { return (float)transitionTicks / TransitionTicks; }
		}

		public void Show(int playerIndex)
		{
			this.playerIndex = (sbyte)playerIndex;
			StartTransition(false);
		}

		public void Hide()
		{
			if (playerIndex != Hidden)
			{
				playerIndex = Hidden;
				StartTransition(true);
			}
		}

		private void StartTransition(bool hide)
		{
			hiding = hide;
			var drawable = host as IDrawableGameMenuHost;
			transitionDirection = drawable != null && drawable.Transition.HasValue ? drawable.Transition.Value : TransitionDirection.None;
			transitionTicks = transitionDirection == TransitionDirection.None ? 0 : TransitionTicks;
		}

		public void Reset()
		{
			itemIndex = caretIndex = pageStart = 0;
			selectedItemIndex = -1;
			transitionTicks = 0;
		}

		public void ResetSelectedItemIndex()
		{
			selectedItemIndex = -1;
		}

		public void Update(IReadOnlyContext context, Definitions definitions)
		{
			if (transitionTicks > 0)
			{
				transitionTicks--;
			}
			var h = host;
			if (h == null)
			{
				return;
			}
			int count = h.GetCount(definitions);
			if (count > 0 && itemIndex >= count)
			{
				itemIndex = caretIndex = (byte)(count - 1);
			}
			EnsureVisible();
			h.Update(context, definitions);
		}

		// Each player's input in turn when anyone may drive the menu, else the controlling player's.
		// selectedItemIndex tells which item was chosen, until the input changes (so all the frames a network game steps in one
		// update, the chosen one and those after it with the same input, tell it to the screens).
		public void HandleInput(IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc)
		{
			PlayerInput[] inputs = context.AllPlayerInputs;
			if (Array.Exists(inputs, input => input.current.buttons != input.last.buttons))
			{
				selectedItemIndex = -1;
			}
			if (host == null || playerIndex == Hidden || IsTransitioning)
			{
				return;
			}
			var h = host;
			if (playerIndex >= 0)
			{
				InputForOne(context, definitions, audioPlayer, loc, inputs[playerIndex], playerIndex);
			}
			else
			{
				for (int i = 0; i < inputs.Length && host == h && playerIndex != Hidden; i++)
				{
					if (InputForOne(context, definitions, audioPlayer, loc, inputs[i], i))
					{
						break;
					}
				}
			}
			if (host == h && (playerIndex == -1 || playerIndex == 0))
			{
				HandleMouse(context, definitions, audioPlayer, loc);
			}
		}

		protected virtual void HandleMouse(IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc)
		{
		}

		// One player's input: movement (up/down, left/right where the host asks), paging, the host's own input, then select or cancel.
		public bool InputForOne(IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, PlayerInput input, int playerIndex)
		{
			var h = host;
			if (h == null)
			{
				return false;
			}
			bool acted = false;
			bool left = input.WentDownDirection(PlayerButton.Left), right = input.WentDownDirection(PlayerButton.Right);
			if (input.WentDownDirection(PlayerButton.Up) || (h.UseLeftRightNavigation && left))
			{
				acted = PreviousItem(context, definitions, audioPlayer, true);
			}
			else if (input.WentDownDirection(PlayerButton.Down) || (h.UseLeftRightNavigation && right))
			{
				acted = NextItem(context, definitions, audioPlayer, true);
			}
			if (h.UseDefaultPagingInput)
			{
				if (input.WentDown(PlayerButton.Select))
				{
					acted |= ChangePage(definitions, -1, audioPlayer);
				}
				else if (input.WentDown(PlayerButton.Special))
				{
					acted |= ChangePage(definitions, 1, audioPlayer);
				}
			}
			h.CustomInput(context, audioPlayer, loc, input, playerIndex);
			if (host != h || this.playerIndex == Hidden)
			{
				return true;
			}
			if (input.WentDown(PlayerButton.Jump) || input.WentDown(PlayerButton.Punch) || (h.UseLeftRightSelection && (left || right)))
			{
				Select(context, definitions, audioPlayer, loc, playerIndex);
				return true;
			}
			if (input.WentDown(PlayerButton.Grab) || input.WentDown(PlayerButton.Kick))
			{
				if (h.CancelItemAt(itemIndex, context, definitions, audioPlayer, loc, playerIndex))
				{
					audioPlayer?.PlayCueGlobal(CueName.NavNegativeSound);
					Hide();
				}
				return true;
			}
			return acted;
		}

		protected void Select(IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			int index = itemIndex;
			if (host.SelectItemAt(index, context, definitions, audioPlayer, loc, playerIndex))
			{
				selectedItemIndex = (sbyte)index;
				audioPlayer?.PlayCueGlobal(CueName.NavSelectSound);
			}
		}

		public bool NextItem(IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, bool playSound)
		{
			var h = host;
			int count = h.GetCount(definitions);
			if (count <= 0 || !h.OnNextItem(context, itemIndex, audioPlayer))
			{
				return false;
			}
			int next = itemIndex + 1;
			if (next >= count)
			{
				if (!h.IsCircular)
				{
					return false;
				}
				next = 0;
			}
			return MoveTo(next, audioPlayer, playSound);
		}

		public bool PreviousItem(IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, bool playSound)
		{
			var h = host;
			int count = h.GetCount(definitions);
			if (count <= 0 || !h.OnPreviousItem(context, itemIndex, audioPlayer))
			{
				return false;
			}
			int previous = itemIndex - 1;
			if (previous < 0)
			{
				if (!h.IsCircular)
				{
					return false;
				}
				previous = count - 1;
			}
			return MoveTo(previous, audioPlayer, playSound);
		}

		protected bool MoveTo(int index, IAudioPlayer audioPlayer, bool playSound)
		{
			if (index == itemIndex && index == caretIndex)
			{
				return false;
			}
			itemIndex = caretIndex = (byte)index;
			EnsureVisible();
			if (playSound)
			{
				audioPlayer?.PlayCueGlobal(CueName.NavPositiveSound);
			}
			return true;
		}

		private bool ChangePage(Definitions definitions, int direction, IAudioPlayer audioPlayer)
		{
			int perPage = host.ItemsPerPage, count = host.GetCount(definitions);
			if (perPage <= 0 || count <= perPage)
			{
				return false;
			}
			pageStart = (byte)Math.Max(0, Math.Min(count - perPage, pageStart + direction * perPage));
			return MoveTo(Math.Max(0, Math.Min(count - 1, itemIndex + direction * perPage)), audioPlayer, true);
		}

		private void EnsureVisible()
		{
			int perPage = host.ItemsPerPage;
			if (perPage <= 0)
			{
				pageStart = 0;
			}
			else if (itemIndex < pageStart)
			{
				pageStart = itemIndex;
			}
			else if (itemIndex >= pageStart + perPage)
			{
				pageStart = (byte)(itemIndex - perPage + 1);
			}
		}
	}
}
