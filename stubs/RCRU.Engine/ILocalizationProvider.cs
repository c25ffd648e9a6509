// Stand-in for the game engine's localisation: strings by symbol in the current language, read through Definitions.
using Pixel3D;
using RCRU.Engine.LocalData;

namespace RCRU.Engine
{
	public interface ILocalizationProvider
	{
		string GetSingleString(string symbol);
		string GetSingleString(TagSet tags);
		string GetSingleStringUppercase(string symbol);
		string GetRandomString(string symbol);
	}

	public class LocalLocalizationProvider : ILocalizationProvider
	{
		private readonly Definitions definitions;
		private readonly LocalSettings localSettings;

		public LocalLocalizationProvider(Definitions definitions, LocalSettings localSettings)
		{
			this.definitions = definitions;
			this.localSettings = localSettings;
		}

		public string GetSingleString(string symbol)
		{
			return definitions.GetSingleString(symbol, localSettings.language);
		}

		public string GetSingleString(TagSet tags)
		{
			return definitions.GetSingleString(tags, localSettings.language);
		}

		public string GetSingleStringUppercase(string symbol)
		{
			return definitions.GetSingleStringUppercase(symbol, localSettings.language);
		}

		public string GetRandomString(string symbol)
		{
			return definitions.GetRandomString(symbol, localSettings.language);
		}
	}
}
