// Stand-in for the RCRU engine: what menus may read of the game while they handle input.
using Common;
using RCRU.Engine.LocalData;

namespace RCRU.Engine
{
	public interface IReadOnlyContext
	{
		RCRUGameState GameState { get; }
		Definitions Definitions { get; }
		Language Language { get; }
		PlayerInput[] AllPlayerInputs { get; }
		bool TryGetLocalSettings(out LocalSettings localSettings);
	}
}
