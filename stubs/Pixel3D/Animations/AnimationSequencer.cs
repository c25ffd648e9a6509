namespace Pixel3D.Animations
{
	public class AnimationSequencer
	{
	}
}
