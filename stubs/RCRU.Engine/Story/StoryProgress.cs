namespace RCRU.Engine.Story
{
	public class StoryProgress
	{
	}
}
