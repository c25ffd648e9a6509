/*
 * Reads and writes a tab-separated server file whose "# name" lines begin sections, and holds the
 * entries of one section. Load keeps rows under the filterOnHeader section; rows before any header
 * count as Symbols.Local. For editable lists, Load appends an add-server placeholder. Save writes
 * this list's rows first, then copies every other section's lines after them, skipping the
 * placeholder.
 */
using System.Collections.Generic;
using System.IO;
using Common;
using RCRU.Engine;
namespace RCRU.Configuration
{
	public class LocalServerList : List<ServerEntry>
	{
		public const string ServerListFilePath = "servers.txt";
		/// <summary>
		/// Save reuses the header set by Load. The Local section gets no header line, because
		/// headerless rows already read as Local.
		/// </summary>
		private string header = Symbols.Local;

		internal void Save(Definitions definitions, Language language)
		{
			var output = new List<string>();
			if (header != Symbols.Local)
				output.Add("# " + header);
			
			foreach (ServerEntry entry in this) {
				// A row whose name matches the localized add-server text is treated as the
				// placeholder and is not written.
				if(entry.friendlyName == definitions.GetSingleString(Symbols.AddServer, language)) {
					continue;
				}
				output.Add(entry.DisplayName);
			}
			if (File.Exists(ServerListFilePath))
			{
				// the other headers' sections stay as they are, after this list's
				if (header != Symbols.Local)
					output.Add("# " + Symbols.Local);
				string currentHeader = Symbols.Local;
				foreach (string line in File.ReadAllLines(ServerListFilePath))
				{
					string[] cells = line.Split(new[] { '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
					if (cells.Length == 1 && cells[0].StartsWith("#"))
					{
						currentHeader = cells[0].Trim('#').Trim();
					}
					// Example: saving the "LAN" list from "a\tA", "# LAN", "b\tB" writes "# LAN",
					// this list's rows, "# Local", then "a\tA". The old LAN lines are dropped.
					if (currentHeader != header)
					{
						output.Add(line);
					}
				}
				File.Delete(ServerListFilePath);
			}
			File.WriteAllLines(ServerListFilePath, output);
		}

		internal static LocalServerList Load(Definitions definitions, Language language, string filterOnHeader, bool isReadOnly)
		{
			LocalServerList list = new LocalServerList { header = filterOnHeader };
			// The using disposes the writer immediately, leaving an empty file for ReadAllLines.
			if (!File.Exists(ServerListFilePath))
			{
				using (File.CreateText(ServerListFilePath))
				{
				}
			}
			try
			{
				string[] lines = File.ReadAllLines(ServerListFilePath);
				string currentHeader = Symbols.Local;
				foreach (string line in lines)
				{
					string[] cells = line.Split(new[] { '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
					if (cells.Length == 1 && cells[0].StartsWith("#"))
					{
						currentHeader = cells[0].Trim('#').Trim();
					}
					if (currentHeader != filterOnHeader)
					{
						continue;
					}
					// Header lines, blank lines and a host with no name are skipped.
					// RemoveEmptyEntries lets "h\t\tn" still give two cells.
					if (cells.Length <= 1)
					{
						continue;
					}
					ServerEntry serverEntry = new ServerEntry(definitions, language);
					serverEntry.host = cells[0];
					if (cells.Length > 1)
					{
						serverEntry.friendlyName = cells[1];
					}
					list.Add(serverEntry);
				}
			}
			catch (IOException) when (!isReadOnly)
			{
				// a read-only list's caller keeps the servers it shows and reads the file again
			}
			if (!isReadOnly)
			{
				// The placeholder has an empty host and is always the last entry.
				list.Add(new ServerEntry(definitions, language) { friendlyName = definitions.GetSingleString(Symbols.AddServer, language), host = string.Empty });
			}
			return list;
		}
	}
}
