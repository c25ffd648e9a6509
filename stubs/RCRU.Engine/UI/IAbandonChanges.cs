namespace RCRU.Engine.UI
{
	public interface IAbandonChanges
	{
	}
}
