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
		volatile bool changed;

		public List<ServerEntry> InitializeServerList(Definitions definitions, Language language)
		{
			// The same list instance is reused, so callers holding the returned list see reloads
			// in place.
			list = list ?? new LocalServerList();

			try
			{
				var loaded = LocalServerList.Load(definitions, language, Symbol, true);
				list.Clear();
				list.AddRange(loaded);
			}
			catch (IOException)
			{
				// servers.txt is still being written: keep the servers shown and read it again next frame
				changed = true;
			}

			// The watcher is created only on the first call; later reloads reuse it.
			if (watcher == null)
			{
				watcher = new FileSystemWatcher(Environment.CurrentDirectory);
				watcher.IncludeSubdirectories = false;
				watcher.EnableRaisingEvents = true;
				watcher.Filter = "servers.txt";

				watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;

				// Watcher events arrive on another thread, so the handlers only set the volatile
				// flag.
				watcher.Created += (object sender, FileSystemEventArgs args) =>
				{
					changed = true;
				};

				watcher.Changed += (object sender, FileSystemEventArgs args) =>
				{
					changed = true;
				};

				watcher.Deleted += (object sender, FileSystemEventArgs args) =>
				{
					changed = true;
				};
			}

			return list;
		}

		public void UpdateServerList(Definitions definitions, Language language)
		{
			// the watcher's thread only marks the file changed: the list is read again here, on the thread that shows it
			if (changed)
			{
				// Cleared before reloading so that an IOException during the reload can set it
				// again for a retry.
				changed = false;
				InitializeServerList(definitions, language);
			}
		}

		public void Dispose()
		{
			if (watcher != null)
			{
				// Nulled so that a second Dispose does nothing.
				watcher.Dispose();
				watcher = null;
			}
		}
	}
}
