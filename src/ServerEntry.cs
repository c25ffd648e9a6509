using Common;
using RCRU.Engine;

namespace RCRU.Configuration
{
	/// <summary>
	/// A server of the lobby's list: one line of servers.txt, "host&lt;TAB&gt;friendlyName".
	/// </summary>
	public class ServerEntry
	{
		private readonly Definitions definitions;
		private readonly Language language;

		public string host;
		public string friendlyName;

		public ServerEntry(Definitions definitions, Language language)
		{
			this.definitions = definitions;
			this.language = language;
		}

		public string DisplayName => host + "\t" + (friendlyName ?? definitions.GetSingleString(Symbols.HasNoName, language));
	}
}
