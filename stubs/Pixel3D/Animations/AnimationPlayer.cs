namespace Pixel3D.Animations
{
	public class AnimationPlayer
	{
	}
}
