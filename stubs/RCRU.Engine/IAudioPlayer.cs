namespace RCRU.Engine
{
	public interface IAudioPlayer
	{
	}
}
