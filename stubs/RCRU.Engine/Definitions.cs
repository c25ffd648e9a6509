// Stand-in for the game engine's definitions: the game's data, here the strings table read from Content/strings.txt.
using System;
using System.Collections.Generic;
using System.IO;
using Common;

namespace RCRU.Engine
{
	public class Definitions
	{
		public const string StringsFilePath = "Content/strings.txt";

		private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

		internal Definitions()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringsFilePath);
			if (!File.Exists(path))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(path))
			{
				int tab = line.IndexOf('\t');
				if (tab > 0)
				{
					strings[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
				}
			}
		}

		public string GetSingleString(string symbol, Language language)
		{
			return symbol != null && strings.TryGetValue(symbol, out string text) ? text : symbol;
		}
	}
}
