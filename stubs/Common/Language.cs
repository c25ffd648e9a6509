// Stand-in for the maker's Common library: the game's languages.
namespace Common
{
	public enum Language
	{
		EnUs,
		JaJp,
		ZhCn,
		en = EnUs,
	}
}
