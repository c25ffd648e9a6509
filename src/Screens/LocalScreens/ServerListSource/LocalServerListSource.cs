using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RCRU.Configuration;
using RCRU.Engine;
using RCRU.Helpers;
using Common;

namespace RCRU.Screens
{
	/// <summary>
	/// Using a filesystem watcher, tell the UI to update the
	/// list of servers from servers.txt.
	/// </summary>
	class LocalServerListSource : IServerListSource, IDisposable
	{
		LocalServerList list;

		public string Symbol { get; private set; }

		public bool Working
		{
			get { return false; }
		}

		public LocalServerListSource(string symbol)
		{
			this.Symbol = symbol;
		}

		FileSystemWatcher watcher;

		public List<ServerEntry> InitializeServerList(Definitions definitions, Language language)
		{
			list = list ?? new LocalServerList();

			list.Clear();

			list.AddRange(LocalServerList.Load(definitions, language, Symbol, true));

			if (watcher == null)
			{
				watcher = new FileSystemWatcher(Environment.CurrentDirectory);
				watcher.IncludeSubdirectories = false;
				watcher.EnableRaisingEvents = true;
				watcher.Filter = "servers.txt";

				watcher.NotifyFilter = NotifyFilters.LastWrite;

				watcher.Created += (object sender, FileSystemEventArgs args) =>
				{
					InitializeServerList(definitions, language);
				};

				watcher.Changed += (object sender, FileSystemEventArgs args) =>
				{
					InitializeServerList(definitions, language);
				};

				watcher.Deleted += (object sender, FileSystemEventArgs args) =>
				{
					InitializeServerList(definitions, language);
				};
			}

			return list;
		}

		public void UpdateServerList(Definitions definitions, Language language)
		{

		}

		public void Dispose()
		{
			if (watcher != null)
			{
				watcher.Dispose();
				watcher = null;
			}
		}
	}
}
