/*
 * Turns the results of a lobby request into server entries for a server list. InitializeServerList
 * creates the list and returns it. UpdateServerList clears and refills that same instance, so a
 * caller holding the returned list sees each refresh. Initialization must come first, because the
 * list does not exist until then.
 */
using System.Collections.Generic;
using Common;
using RCRU.Configuration;
using RCRU.Engine;

namespace RCRU.Screens
{
	internal class SteamGalaxyServerListSource : IServerListSource
	{
		private readonly ISteamGalaxyLobbyRequest request;
		private readonly string symbol;
		private List<ServerEntry> list;

		public string Symbol => this.symbol;

		public bool Working => this.request.Working;

		public SteamGalaxyServerListSource(ISteamGalaxyLobbyRequest request, string symbol)
		{
			this.request = request;
			this.symbol = symbol;
		}

		public List<ServerEntry> InitializeServerList(Definitions definitions, Language language)
		{
			this.list = new List<ServerEntry>();
			return list;
		}

		public void UpdateServerList(Definitions definitions, Language language)
		{
			this.list.Clear();
			ServerEntry serverEntry;
			foreach (SteamGalaxyLobbyInfo result in this.request.Results)
			{
				// A blank or whitespace lobby name is shown as four question marks, while host
				// keeps the raw name.
				serverEntry = new SteamGalaxyServerEntry(definitions, language)
				{
					host = result.name,
					friendlyName = string.IsNullOrWhiteSpace(result.name) ? "????" : result.name,
					lobbyInfo = result,
				};
				list.Add(serverEntry);
			}
		}
	}
}
