/*
 * InitializeServerList returns a list, while UpdateServerList returns nothing and changes state
 * the implementation holds. Working reports whether it is busy.
 */
using System.Collections.Generic;
using Common;
using RCRU.Configuration;
using RCRU.Engine;

namespace RCRU.Screens
{
	internal interface IServerListSource
	{
		string Symbol { get; }
		bool Working { get; }

		List<ServerEntry> InitializeServerList(Definitions definitions, Language language);
		void UpdateServerList(Definitions definitions, Language language);
	}
}
