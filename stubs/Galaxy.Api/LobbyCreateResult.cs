namespace Galaxy.Api
{
	public enum LobbyCreateResult
	{
	}
}
