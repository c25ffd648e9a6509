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
		LOBBY_ENTER_RESULT_LOBBY_DOES_NOT_EXIST,
	}

	[System.Flags]
	public enum LobbyMemberStateChange
	{
		LOBBY_MEMBER_STATE_CHANGED_ENTERED = 0x0001,
		LOBBY_MEMBER_STATE_CHANGED_LEFT = 0x0002,
	}

	public enum LobbyComparisonType
	{
		LOBBY_COMPARISON_TYPE_EQUAL,
		LOBBY_COMPARISON_TYPE_NOT_EQUAL,
	}

	public enum FailureReason
	{
	}
}
