namespace RCRU.Engine.Audio
{
	public class AmbientSoundManager
	{
	}
}
