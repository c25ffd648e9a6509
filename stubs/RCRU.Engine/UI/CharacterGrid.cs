// Stand-in for the game engine's UI: the letter grids of the name entry screen (rows of letters; below them a command column: ahead, back, erase, end), the kana voicing marks, and the characters typed names may hold.
using System.Linq;

namespace RCRU.Engine.UI
{
	public class CharacterGrid
	{
		private const int CellWidth = 8, CellHeight = 16;
		private const string Punctuation = "!?&:;()/+=*#@%$" + "\"_<>[]{}~^|`\\·°" + "¡¿£¥¢§©®±÷µ¬¦ªº";
		private const string Ahead = "»", Back = "«", Erase = "×", End = "¶";

		public readonly int rows, columns, width, height;
		// The name entry screen places the caret at column * (rows + caretX), -row * (columns - caretY).
		public readonly int caretX, caretY;
		public readonly int commandCol = 15, aheadRow = 2, backRow = 3, eraseRow = 4, endRow = 5;
		public readonly char[] pad;

		// rowTexts: the two full rows, then the first commandCol cells of each command row.
		private CharacterGrid(int columns, params string[] rowTexts)
		{
			this.columns = columns;
			rows = rowTexts.Length;
			width = columns * CellWidth + 24;
			height = rows * CellHeight + 16;
			caretX = CellWidth - rows;
			caretY = columns - CellHeight;
			pad = new string(' ', rows * columns).ToCharArray();
			string[] commands = { null, null, Ahead, Back, Erase, End };
			for (int row = 0; row < rows; row++)
			{
				string text = row > 1 ? rowTexts[row].PadRight(commandCol).Substring(0, commandCol) + commands[row] : rowTexts[row];
				text.CopyTo(0, pad, row * columns, System.Math.Min(text.Length, columns));
			}
		}

		public static CharacterGrid EuroStandard()
		{
			return new CharacterGrid(26, "ABCDEFGHIJKLMNOPQRSTUVWXYZ", "abcdefghijklmnopqrstuvwxy ", "z0123456789.,-'", Punctuation.Substring(0, 15), Punctuation.Substring(15, 15), Punctuation.Substring(30, 15));
		}

		public static CharacterGrid EuroSpecial1()
		{
			return new CharacterGrid(26, "ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖØÙÚ", "àáâãäåæçèéêëìíîïðñòóôõöøù ", "úûüýÿÛÜÝÞßþ.,-'", Punctuation.Substring(0, 15), Punctuation.Substring(15, 15), Punctuation.Substring(30, 15));
		}

		// One column more than the Latin grids; the voicing marks sit in row 0 at columns 22 and 24.
		public static CharacterGrid Hirigana()
		{
			return new CharacterGrid(27, "あいうえおかきくけこさしすせそたちつてとなに\u309Bぬ\u309Cねの", "はひふへほまみむめもやゆよらりるれろわをんぁぃぅぇ ぉ", "っゃゅょー、。！？012345", "6789.,-'!?&:;()", Punctuation.Substring(15, 15), Punctuation.Substring(30, 15));
		}

		// Dakuten (bank one): the k, s, t and h rows take it, and u.
		public static bool CanAddDiacriticBankOne(char letter)
		{
			return letter == 'う' || (letter >= 'か' && letter <= 'ぢ' && (letter - 'か') % 2 == 0) || (letter >= 'つ' && letter <= 'ど' && (letter - 'つ') % 2 == 0) || IsHRow(letter);
		}

		// Handakuten (bank two): the h row.
		public static bool CanAddDiacriticBankTwo(char letter)
		{
			return IsHRow(letter);
		}

		private static bool IsHRow(char letter)
		{
			return letter >= 'は' && letter <= 'ほ' && (letter - 'は') % 3 == 0;
		}

		public static bool TryAddDiacriticBankOne(char letter, out char newLetter)
		{
			newLetter = !CanAddDiacriticBankOne(letter) ? letter : letter == 'う' ? 'ゔ' : (char)(letter + 1);
			return newLetter != letter;
		}

		public static bool TryAddDiacriticBankTwo(char letter, out char newLetter)
		{
			newLetter = CanAddDiacriticBankTwo(letter) ? (char)(letter + 2) : letter;
			return newLetter != letter;
		}
	}

	// Sorted: the printable characters of the game's font (ASCII and Latin-1).
	public static class ValidCharacters
	{
		public static readonly char[] characters = Enumerable.Range(32, 224).Where(c => c < 127 || c >= 160).Select(c => (char)c).ToArray();
	}
}
