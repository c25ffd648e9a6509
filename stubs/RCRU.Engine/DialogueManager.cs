namespace RCRU.Engine
{
	public class DialogueManager
	{
	}
}
