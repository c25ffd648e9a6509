namespace RCRU.Engine
{
	public interface ILocalizationProvider
	{
	}
}
