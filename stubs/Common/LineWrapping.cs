// Stand-in for the maker's Common library: wrapping text to a width in a sprite font.
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace Common
{
	public static class LineWrapping
	{
		public static void Wrap(string source, StringBuilder output, int width, SpriteFont font, StringBuilder working, bool breakWithinWords)
		{
			output.Clear();
			if (source == null)
			{
				return;
			}
			string[] paragraphs = source.Split('\n');
			for (int p = 0; p < paragraphs.Length; p++)
			{
				if (p > 0)
				{
					output.Append('\n');
				}
				working.Clear();
				string[] words = breakWithinWords ? ToCharacters(paragraphs[p]) : paragraphs[p].Split(' ');
				foreach (string word in words)
				{
					int mark = working.Length;
					if (mark > 0 && !breakWithinWords)
					{
						working.Append(' ');
					}
					working.Append(word);
					if (mark > 0 && font.MeasureString(working).X > width)
					{
						working.Length = mark;
						output.Append(working).Append('\n');
						working.Clear().Append(word);
					}
				}
				output.Append(working);
			}
		}

		private static string[] ToCharacters(string text)
		{
			string[] characters = new string[text.Length];
			for (int i = 0; i < text.Length; i++)
			{
				characters[i] = text[i].ToString();
			}
			return characters;
		}

		public static int GetMatchingStringIndexIgnoreWhitespace(StringBuilder source, StringBuilder wrapped, int sourceIndex)
		{
			int count = 0;
			for (int i = 0; i < sourceIndex && i < source.Length; i++)
			{
				if (!char.IsWhiteSpace(source[i]))
				{
					count++;
				}
			}
			int index = 0;
			while (count > 0 && index < wrapped.Length)
			{
				if (!char.IsWhiteSpace(wrapped[index]))
				{
					count--;
				}
				index++;
			}
			return index;
		}
	}
}
