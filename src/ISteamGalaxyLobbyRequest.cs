using System;
using System.Diagnostics.CodeAnalysis;
using Common;

namespace RCRU
{
	/// <summary>
	/// Lets a screen scan for game lobbies without knowing whether Steam or Galaxy is behind it.
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	internal interface ISteamGalaxyLobbyRequest : IDisposable
	{
		/// <summary>
		/// Working and Results are the only ways to follow a request, since Start returns nothing.
		/// </summary>
		bool Working { get; }
		void Start();
		ReadOnlyList<SteamGalaxyLobbyInfo> Results { get; }
	}
}
