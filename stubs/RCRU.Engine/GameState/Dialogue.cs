// Stand-in for the RCRU engine: one line of dialogue (with an optional second line under it).
namespace RCRU.Engine
{
	public class Dialogue
	{
		public static readonly Dialogue None = null;

		public Actor actor;
		public string name, line, suffix;
		public bool addPeriod, addQuotes, expires, ignoreIfLineLastSpoken, nameIsInLine, centred;
		public Dialogue sub;

		public int Length
		{
			get
			{
				int length = (line ?? "").Length + (addPeriod ? 1 : 0) + (addQuotes ? 2 : 0);
				length += string.IsNullOrWhiteSpace(name) ? 0 : name.Length + (nameIsInLine ? 1 : 2);
				length += string.IsNullOrWhiteSpace(suffix) ? 0 : suffix.Length + 1;
				return sub != null && sub.Length > length ? sub.Length : length;
			}
		}
	}
}
