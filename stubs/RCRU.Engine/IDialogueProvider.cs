namespace RCRU.Engine
{
	public interface IDialogueProvider
	{
	}
}
