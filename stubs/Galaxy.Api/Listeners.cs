// Stand-in for the GOG Galaxy SDK: the listener classes the game derives its callbacks from, called by GalaxyInstance.RunListeners.
namespace Galaxy.Api
{
	public abstract class IGalaxyListener
	{
	}

	public abstract class IAuthListener : IGalaxyListener
	{
		public abstract void OnAuthSuccess();
		public abstract void OnAuthFailure(FailureReason failureReason);
		public abstract void OnAuthLost();
	}

	public abstract class ILobbyLeftListener : IGalaxyListener
	{
		public abstract void OnLobbyLeft(GalaxyID lobbyID, bool ioFailure);
	}

	public abstract class ILobbyCreatedListener : IGalaxyListener
	{
		public abstract void OnLobbyCreated(GalaxyID lobbyID, LobbyCreateResult result);
	}

	public abstract class ILobbyMemberStateListener : IGalaxyListener
	{
		public abstract void OnLobbyMemberStateChanged(GalaxyID lobbyID, GalaxyID memberID, LobbyMemberStateChange memberStateChange);
	}

	public abstract class ILobbyEnteredListener : IGalaxyListener
	{
		public abstract void OnLobbyEntered(GalaxyID lobbyID, LobbyEnterResult result);
	}

	public abstract class ILobbyMessageListener : IGalaxyListener
	{
		public abstract void OnLobbyMessageReceived(GalaxyID lobbyID, GalaxyID senderID, uint messageID, uint messageLength);
	}

	public abstract class ILobbyListListener : IGalaxyListener
	{
		public abstract void OnLobbyList(uint lobbyCount, bool ioFailure);
	}
}
