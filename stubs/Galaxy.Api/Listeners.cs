// Stand-in for the Galaxy SDK: the listener classes the game derives its callbacks from. Nothing calls them here: Galaxy is never signed in.
namespace Galaxy.Api
{
	public abstract class IAuthListener
	{
		public abstract void OnAuthSuccess();
		public abstract void OnAuthFailure(FailureReason failureReason);
		public abstract void OnAuthLost();
	}

	public abstract class ILobbyLeftListener
	{
		public abstract void OnLobbyLeft(GalaxyID lobbyID, bool ioFailure);
	}

	public abstract class ILobbyCreatedListener
	{
		public abstract void OnLobbyCreated(GalaxyID lobbyID, LobbyCreateResult result);
	}

	public abstract class ILobbyMemberStateListener
	{
		public abstract void OnLobbyMemberStateChanged(GalaxyID lobbyID, GalaxyID memberID, LobbyMemberStateChange memberStateChange);
	}

	public abstract class ILobbyEnteredListener
	{
		public abstract void OnLobbyEntered(GalaxyID lobbyID, LobbyEnterResult result);
	}

	public abstract class ILobbyMessageListener
	{
		public abstract void OnLobbyMessageReceived(GalaxyID lobbyID, GalaxyID senderID, uint messageID, uint messageLength);
	}
}
