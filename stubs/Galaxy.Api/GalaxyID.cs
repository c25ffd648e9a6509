namespace Galaxy.Api
{
	public class GalaxyID
	{
	}
}
