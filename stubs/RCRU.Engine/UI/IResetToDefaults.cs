namespace RCRU.Engine.UI
{
	public interface IResetToDefaults
	{
	}
}
