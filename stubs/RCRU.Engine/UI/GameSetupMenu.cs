// Stand-in for the game engine's UI: the game setup menu (story, arena, characters, CPU players).
using Pixel3D.Animations;
using RCRU.Engine.Actors;

namespace RCRU.Engine.UI
{
	public class GameSetupMenu
	{
		public GameSetupMenu(IReadOnlyContext context, GameMenu parentMenu)
		{
		}

		public virtual DialogueManager GetDialogueManager(IReadOnlyContext context) => null;
		public virtual void SelectCharacters(IReadOnlyContext context, int initiatedByPlayerIndex) { }
		public virtual void SelectCpuCharacter(IReadOnlyContext context, int initiatedByPlayerIndex, int actualPlayerIndex, Character cpuPlayer) { }
		public virtual void SetCpuPlayer(IReadOnlyContext context, byte i, CharacterType characterType, AnimationSet animationSet) { }
		public virtual void SelectArena(IReadOnlyContext context, int initiatedByPlayerIndex) { }
		public virtual void FilterNonStoryCharacters(IReadOnlyContext context) { }
	}
}
