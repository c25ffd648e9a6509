/*
 * Checks that LocalServerList keeps saved entries through its file. A writable load puts an
 * add-server entry at the end, with an empty host and the localized AddServer label. A read-only
 * load leaves that entry out.
 */
using System.IO;
using Common;
using RCRU.Configuration;
using RCRU.Engine;
using Xunit;

namespace RCRU.Tests
{
	[Collection("Game")]
	public class ServerListTests
	{
		[Fact]
		public void SavedServersLoadBackWithTheAddServerEntryOnlyWhenWritable()
		{
			var definitions = new Definitions();
			// Deleting the file first keeps entries from earlier runs out of the loads below.
			File.Delete(LocalServerList.ServerListFilePath);
			var list = LocalServerList.Load(definitions, Language.EnUs, Symbols.Local, false);
			// Inserting at Count - 1 keeps each new entry ahead of the last one, which is the
			// add-server entry.
			list.Insert(list.Count - 1, new ServerEntry(definitions, Language.EnUs) { host = "127.0.0.1", friendlyName = "Home" });
			list.Insert(list.Count - 1, new ServerEntry(definitions, Language.EnUs) { host = "127.0.0.2", friendlyName = "Second" });
			list.Save(definitions, Language.EnUs);

			var loaded = LocalServerList.Load(definitions, Language.EnUs, Symbols.Local, false);
			Assert.Equal(new[] { "127.0.0.1", "127.0.0.2", string.Empty }, loaded.ConvertAll(e => e.host));
			Assert.Equal(new[] { "Home", "Second", definitions.GetSingleString(Symbols.AddServer, Language.EnUs) }, loaded.ConvertAll(e => e.friendlyName));

			var readOnly = LocalServerList.Load(definitions, Language.EnUs, Symbols.Local, true);
			Assert.Equal(new[] { "Home", "Second" }, readOnly.ConvertAll(e => e.friendlyName));
		}
	}
}
