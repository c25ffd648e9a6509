// Stand-in for the game engine's cue names: the sound and music cues the code asks for.
namespace RCRU.Engine
{
	public static class CueName
	{
		public const string Achievement = "achievement";
		public const string CalriniaMusic = "calrinia_music";
		public const string CardFlipSound = "card_flip";
		public const string CardSelectSound = "card_select";
		public const string CharacterSelectMusic = "character_select_music";
		public const string NavNegativeSound = "nav_negative";
		public const string NavPositiveSound = "nav_positive";
		public const string NavSelectSound = "nav_select";
		public const string Rain = "rain";
		public const string TextBlipSound = "text_blip";
		public const string TitleScreenFireLoop = "title_screen_fire_loop";
		public const string TitlesMusic = "titles_music";
	}
}
