using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Gartalia.DOMUtils
{
	/// <summary>
	/// Lexical analyser. Every instance has its own tables of reserved words and symbols, filled
	/// by Add. NextLexema returns -1 at the end of input, the registered code of a reserved word
	/// or symbol, or 0 for any other word (identifier, number). A word runs up to white space or
	/// up to a registered symbol; symbols are matched longest first. The raw reading methods
	/// (Read, NextText, NextString...) continue right after the last lexema taken.
	/// </summary>
	internal class Lex
	{
		private readonly Dictionary<string, int> words;
		private readonly Dictionary<string, int> symbols;
		private readonly HashSet<char> symbol_starts;
		private int max_symbol;

		private TextReader reader;
		private readonly Stack<int> chars;
		private readonly Stack<(int code, string text)> lexemas;

		/// <summary>
		/// Creates a tokenizer with empty tables.
		/// </summary>
		public Lex()
		{
			words = new Dictionary<string, int>();
			symbols = new Dictionary<string, int>();
			symbol_starts = new HashSet<char>();
			chars = new Stack<int>();
			lexemas = new Stack<(int, string)>();
		}

		/// <summary>
		/// Creates a tokenizer with the tables of another one and a state of its own (no reader,
		/// nothing pushed back), so the other one can go on where it was.
		/// </summary>
		public Lex(Lex other)
		{
			words = new Dictionary<string, int>(other.words);
			symbols = new Dictionary<string, int>(other.symbols);
			symbol_starts = new HashSet<char>(other.symbol_starts);
			max_symbol = other.max_symbol;
			chars = new Stack<int>();
			lexemas = new Stack<(int, string)>();
		}

		/// <summary>
		/// Current line (1-based) of the input: the line of the last character taken.
		/// </summary>
		public int Line { get; private set; }

		/// <summary>
		/// Registers a reserved word (text starting with a letter, digit or '_') or a symbol (any
		/// other text) with its code. Matching is case-sensitive.
		/// </summary>
		public void Add(string text, int code)
		{
			if (string.IsNullOrEmpty(text))
				return;
			if (IsWordChar(text[0]))
				words[text] = code;
			else
			{
				symbols[text] = code;
				symbol_starts.Add(text[0]);
				max_symbol = Math.Max(max_symbol, text.Length);
			}
		}

		/// <summary>
		/// Binds the input, restarts the line count at 1 and drops anything pushed back.
		/// </summary>
		public void Init(TextReader r)
		{
			reader = r;
			Line = 1;
			chars.Clear();
			lexemas.Clear();
		}

		/// <summary>
		/// Reads the next lexema: -1 (text empty) at the end of input, 0 for a word that is not
		/// registered, otherwise the registered code.
		/// </summary>
		public int NextLexema(out string text)
		{
			if (lexemas.Count > 0)
			{
				(int code, string txt) = lexemas.Pop();
				text = txt;
				return code;
			}

			int c;
			do
				c = Read();
			while (c != -1 && char.IsWhiteSpace((char)c));
			if (c == -1)
			{
				text = string.Empty;
				return -1;
			}
			Unread(c);

			if (MatchSymbol(true, out text, out int sym))
				return sym;

			// A word: its first character is taken whatever it is, since no symbol starts there.
			StringBuilder sb = new StringBuilder();
			sb.Append((char)Read());
			bool number = char.IsDigit(sb[0]);
			while (true)
			{
				c = Read();
				if (c == -1)
					break;
				if (char.IsWhiteSpace((char)c))
				{
					Unread(c);
					break;
				}
				if (number && c == '.')
				{
					// A decimal point between digits stays inside the number.
					int d = Read();
					Unread(d);
					if (d != -1 && char.IsDigit((char)d))
					{
						sb.Append('.');
						continue;
					}
				}
				Unread(c);
				if (MatchSymbol(false, out _, out _))
					break;
				sb.Append((char)Read());
			}
			text = sb.ToString();
			return words.TryGetValue(text, out int code_word) ? code_word : 0;
		}

		/// <summary>
		/// Pushes a lexema back; the next NextLexema returns it (the last pushed first).
		/// </summary>
		public void PushLexema(int code, string text)
		{
			lexemas.Push((code, text));
		}

		/// <summary>
		/// Reads one raw character, -1 at the end of input.
		/// </summary>
		public int Read()
		{
			int c = chars.Count > 0 ? chars.Pop() : reader.Read();
			if (c == '\n')
				Line++;
			return c;
		}

		/// <summary>
		/// Reads raw text up to the end character, which is consumed but not returned.
		/// </summary>
		public string NextText(char end)
		{
			StringBuilder sb = new StringBuilder();
			int c;
			while ((c = Read()) != -1 && c != end)
				sb.Append((char)c);
			return sb.ToString();
		}

		/// <summary>
		/// Reads the body of a quoted literal up to the closing end character (consumed, not
		/// returned) and converts the escapes \n, \r, \t, \0; a backslash before any other
		/// character stands for that character, so \" does not end the literal.
		/// </summary>
		public string NextString(char end)
		{
			StringBuilder sb = new StringBuilder();
			int c;
			while ((c = Read()) != -1 && c != end)
			{
				if (c == '\\')
				{
					c = Read();
					if (c == -1)
						break;
					switch (c)
					{
						case 'n':
							c = '\n';
							break;
						case 'r':
							c = '\r';
							break;
						case 't':
							c = '\t';
							break;
						case '0':
							c = '\0';
							break;
					}
				}
				sb.Append((char)c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Same scan as NextString, but the text comes back as written, backslashes included.
		/// </summary>
		public string NextStringNotConverted(char end)
		{
			StringBuilder sb = new StringBuilder();
			int c;
			while ((c = Read()) != -1 && c != end)
			{
				sb.Append((char)c);
				if (c == '\\')
				{
					c = Read();
					if (c == -1)
						break;
					sb.Append((char)c);
				}
			}
			return sb.ToString();
		}

		private void Unread(int c)
		{
			if (c == -1)
				return;
			if (c == '\n')
				Line--;
			chars.Push(c);
		}

		/// <summary>
		/// Looks for the longest registered symbol at the current position. It is consumed only
		/// when take is true; otherwise the input is left as it was.
		/// </summary>
		private bool MatchSymbol(bool take, out string text, out int code)
		{
			text = string.Empty;
			code = 0;
			int first = Read();
			Unread(first);
			if (first == -1 || !symbol_starts.Contains((char)first))
				return false;

			List<int> read = new List<int>();
			StringBuilder sb = new StringBuilder();
			int best = 0;
			for (int n = 0; n < max_symbol; n++)
			{
				int c = Read();
				if (c == -1)
					break;
				read.Add(c);
				sb.Append((char)c);
				if (symbols.TryGetValue(sb.ToString(), out int found))
				{
					best = n + 1;
					code = found;
				}
			}
			int keep = take ? best : 0;
			for (int i = read.Count - 1; i >= keep; i--)
				Unread(read[i]);
			text = sb.ToString(0, best);
			return best > 0;
		}

		private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
	}
}
