// Stand-in for the Pixel3D engine: a set of animations found by tags; with no art, each tag set gets its own blank animation.
namespace Pixel3D.Animations
{
	public class AnimationSet
	{
		public readonly TagLookup<Animation> animations = new TagLookup<Animation>(Animation.CreateBlank);
		public Animation DefaultAnimation = Animation.CreateBlank();

		public Animation this[TagSet tags] => animations[tags];
		public Animation this[string tag] => animations[tag];

		public AnimationPlayer ToAnimationPlayer(params string[] tags) => new AnimationPlayer(this[new TagSet(tags)]);
		public AnimationPlayer ToAnimationPlayerSingleTag(string tag) => new AnimationPlayer(this[tag]);
	}
}
