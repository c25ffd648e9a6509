namespace Galaxy.Api
{
	public enum LobbyType
	{
	}
}
