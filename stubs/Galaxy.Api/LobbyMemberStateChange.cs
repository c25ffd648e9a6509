namespace Galaxy.Api
{
	public enum LobbyMemberStateChange
	{
	}
}
