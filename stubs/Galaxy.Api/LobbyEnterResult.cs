namespace Galaxy.Api
{
	public enum LobbyEnterResult
	{
	}
}
