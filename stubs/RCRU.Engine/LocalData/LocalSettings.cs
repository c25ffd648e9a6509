namespace RCRU.Engine.LocalData
{
	public class LocalSettings
	{
	}
}
