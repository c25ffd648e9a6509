// Stand-in for the GOG Galaxy SDK: the lobby enums the game's lobby code uses.
namespace Galaxy.Api
{
	public enum LobbyType
	{
		LOBBY_TYPE_PRIVATE,
		LOBBY_TYPE_FRIENDS_ONLY,
		LOBBY_TYPE_PUBLIC,
	}

	public enum LobbyTopologyType
	{
		LOBBY_TOPOLOGY_TYPE_FCM_OWNERSHIP_TRANSITION,
	}

	public enum LobbyCreateResult
	{
		LOBBY_CREATE_RESULT_SUCCESS,
		LOBBY_CREATE_RESULT_ERROR,
	}

	public enum LobbyEnterResult
	{
		LOBBY_ENTER_RESULT_SUCCESS,
	}

	[System.Flags]
	public enum LobbyMemberStateChange
	{
		LOBBY_MEMBER_STATE_CHANGED_LEFT = 0x0002,
	}

	public enum FailureReason
	{
	}
}
