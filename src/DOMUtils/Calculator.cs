/*
 * Parses an infix formula and reports it to an ICalcHandler in postfix order. Operands are passed
 * on as soon as they are read. Binary operators wait on a priority stack until a weaker operator,
 * a closing delimiter or the end of input flushes them. The compile methods call each other
 * recursively, one level per nested group. Groups, indexes and argument lists push a NOOP or FUNC
 * sentinel so that unwinding stops at their boundary.
 */
namespace Gartalia.DOMUtils
{
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// Pairs an operator symbol with its code and priority; a higher priority value binds tighter.
	/// </summary>
	internal struct Operation
	{
		public string symbol;
		public CalcOP operation;
		public int priority;
		public Operation(string s, CalcOP op, int pri)
		{
			symbol = s;
			operation = op;
			priority = pri;
		}
	}

	internal struct Punctuation
	{
		public string symbol;
		public CalcPunct operation;
		public Punctuation(string s, CalcPunct op)
		{
			symbol = s;
			operation = op;
		}
	}

	/// <summary>
	/// Calculator grammatics exception. CalculateExpression throws it when there is a 
	/// syntax or semantic error in formula
	/// </summary>
	public class CompileException : System.Exception
	{
		public CompileException(string msg) : base(msg) { }

	}


	/// <summary>
	/// The 'calculator'. It parses expression using the LL(1) parser
	/// </summary>
	internal class Calculator
	{
		/// <summary>
		/// The operation semantics handler
		/// </summary>
		ICalcHandler CalcHandler;

		/// <summary>
		/// Lowest priority first. "=" and "==" share OP_EQU, so the search by code in
		/// CompileOperation always finds "=". In a+b*c, * (11) outranks + (10), giving a b c * +.
		/// </summary>
		static readonly Operation[] operations = new Operation[] {
			new Operation("?", CalcOP.OPT_QUEST, 0),
			new Operation(":", CalcOP.OPT_VARIANT, 1),
			new Operation("||", CalcOP.OPL_OR, 2),
			new Operation("&&", CalcOP.OPL_AND, 3),
			new Operation("|", CalcOP.OP_OR, 4),
			new Operation("^", CalcOP.OP_XOR, 5),
			new Operation("&", CalcOP.OP_AND, 6),
			new Operation("=", CalcOP.OP_EQU, 7),
			new Operation("==", CalcOP.OP_EQU, 7),
			new Operation("!=", CalcOP.OP_NE, 7),
			new Operation(">", CalcOP.OP_MORE, 8),
			new Operation("<", CalcOP.OP_LESS, 8),
			new Operation(">=", CalcOP.OP_MORE_EQU, 8),
			new Operation("<=", CalcOP.OP_LESS_EQU, 8),
			new Operation("<<", CalcOP.OP_LSHIFT, 9),
			new Operation(">>", CalcOP.OP_RSHIFT, 9),
			new Operation("+", CalcOP.OP_PLUS, 10),
			new Operation("-", CalcOP.OP_MINUS, 10),
			new Operation("*", CalcOP.OP_MUL, 11),
			new Operation("/", CalcOP.OP_DIV, 11),
			new Operation("%", CalcOP.OP_REM, 11)
		};

		/// <summary>
		/// Registered with the lexer alongside the operators; the compile methods treat any code of
		/// 100 or more as one of these.
		/// </summary>
		static readonly Punctuation[] punctuations = new Punctuation[] {
			new Punctuation("(", CalcPunct.PUNCT_OPEN_BRACE),
			new Punctuation(")", CalcPunct.PUNCT_CLOSE_BRACE),
			new Punctuation("[", CalcPunct.PUNCT_OPEN_BRACKET),
			new Punctuation("]", CalcPunct.PUNCT_CLOSE_BRACKET),
			new Punctuation(".", CalcPunct.PUNCT_PERIOD),
			new Punctuation(",", CalcPunct.PUNCT_COMMA),
			new Punctuation("!", CalcPunct.PUNCT_EXCL),
			new Punctuation("~", CalcPunct.PUNCT_TILDE),
			new Punctuation("::", CalcPunct.PUNCT_COLON),
			new Punctuation("\"", CalcPunct.PUNCT_DQUOTE),
			new Punctuation("'", CalcPunct.PUNCT_SQUOTE)
		};

		/// <summary>
		/// Shared by all compile methods, which read one lexeme ahead and push it back when it
		/// belongs to the caller.
		/// </summary>
		private readonly Lex tokenizer;
		/// <summary>
		/// Pending operators plus sentinels; the bottom entry is the root sentinel pushed by Parse.
		/// </summary>
		private readonly Stack<Operation> opers;

		/// <summary>
		/// Sets up the lexical analyzer and performs some initialization chores.
		/// </summary>
		public Calculator()
		{
			tokenizer = new Lex();
			opers = new Stack<Operation>();
			// Registers every symbol so NextLexema reports it by its code.
			foreach (Operation i in operations)
				tokenizer.Add(i.symbol, (int)i.operation);
			foreach (Punctuation i in punctuations)
				tokenizer.Add(i.symbol, (int)i.operation);
		}

		/// <summary>
		/// Parses donating formula
		/// </summary>
		/// <param name="trd">formula reader</param>
		/// <param name="han">callback handler</param>
		public void Parse(TextReader trd, ICalcHandler han)
		{
			// Handler and stack are reset on each call, so an instance can parse successive
			// formulas.
			CalcHandler = han;
			tokenizer.Init(trd);
			opers.Clear();
			// Root sentinel: UnwindOperStack treats reaching it while closing a group as an
			// unmatched ')'.
			opers.Push(new Operation(string.Empty, CalcOP.OP_NOOP, 4));
			CompileFormula(null);
			while (opers.Peek().operation != CalcOP.OP_NOOP)
				CalcHandler.AddOperator(opers.Pop().operation);
			// More than the root sentinel left means a group was opened but never closed.
			if (opers.Count > 1)
				Panic();
		}

		/// <summary>
		/// Reads a full formula (stack's being unwinded at the end)
		/// </summary>
		/// <param name="breaks">empty if none, otherwise an array of breaking lexemas</param>
		/// <exception cref="CompileException">throws if any syntax or semantic error</exception>
		private void CompileFormula(int[] breaks)
		{
			// Operand, then optionally an operator and the rest, recursing once per binary
			// operator.
			CompileOperand();
			string lp;
			// End of input ends the formula; a break lexeme such as ')' or ',' is pushed back for
			// the caller to consume.
			int lx = tokenizer.NextLexema(out lp);
			if (lx == -1)
				return;
			tokenizer.PushLexema(lx, lp);
			if (breaks != null)
				foreach (int i in breaks)
					if (lx == i)
						return;
			CompileOperation();
			lx = tokenizer.NextLexema(out lp);
			// Input ending right after an operator, as in a+, is an incomplete formula.
			if (lx == -1)
			{
				Panic();
				return;
			}
			tokenizer.PushLexema(lx, lp);
			CompileFormula(breaks);
		}

		/// <summary>
		/// Reads next operand (unary or binary)
		/// </summary>
		private void CompileOperand()
		{
			int lx;
			string text = string.Empty;
			string space = string.Empty;
			bool next = true;
			string lp;
			// Process unary minus
			lx = tokenizer.NextLexema(out lp);
			// Unary minus applies only to the next operand, so -a*b yields uminus(a), then b and
			// *.
			if (lx == (int)CalcOP.OP_MINUS)
			{
				CompileSpecFunction("uminus");
				return;
			}

			if (lx >= 100)
			{
				switch ((CalcPunct)lx)
				{
					case CalcPunct.PUNCT_OPEN_BRACE:
						// The NOOP sentinel lets operators inside the parentheses flush at ')'
						// without touching those outside.
						opers.Push(new Operation(string.Empty, CalcOP.OP_NOOP, 4));
						CompileFormula(new int[] { (int)CalcPunct.PUNCT_CLOSE_BRACE });
						lx = tokenizer.NextLexema(out lp);
						if (lx == (int)CalcPunct.PUNCT_CLOSE_BRACE)
						{
							UnwindOperStack(true);
							return;
						}
						Panic(lp);
						return;
					case CalcPunct.PUNCT_EXCL:
						CompileSpecFunction("not");
						return;
					case CalcPunct.PUNCT_TILDE:
						CompileSpecFunction("bitnot");
						return;
					case CalcPunct.PUNCT_DQUOTE:
						text = tokenizer.NextString('\"');
						CalcHandler.AddOperand(text, OperandFlags.OP_STRING);
						return;
					case CalcPunct.PUNCT_SQUOTE:
						text = tokenizer.NextString('\'');
						CalcHandler.AddOperand(text, OperandFlags.OP_CHAR);
						return;
					// Other punctuation, such as ')' or ',', cannot start an operand.
					default:
						Panic(lp);
						return;
				}
			}
			else if (lx == 0)
				text = lp;
			else if (lx == -1)
			{
				// Pushed back so CompileFormula sees the end and stops; no operand is emitted.
				tokenizer.PushLexema(lx, lp);
				return;
			}
			else
				Panic(lp);
			// Builds a chain: '::' stores the word as namespace, '(' compiles a call, '[' an
			// index, '.' emits the word with OP_PERIOD. Example: ns::f(x).y gives
			// BeginFunction(ns, f), x, EndFunction(OP_PERIOD), then operand y.
			do
			{
				lx = tokenizer.NextLexema(out lp);
				if (lx >= 100)
					switch ((CalcPunct)lx)
					{
						case CalcPunct.PUNCT_OPEN_BRACE:
							CompileFunction(space, text);
							space = string.Empty;
							text = string.Empty;
							break;
						case CalcPunct.PUNCT_OPEN_BRACKET:
							CompileIndex(text);
							text = string.Empty;
							break;
						case CalcPunct.PUNCT_PERIOD:
							if (text.Length > 0)
								CalcHandler.AddOperand(text, OperandFlags.OP_PERIOD);
							else
								Panic(lp);
							text = string.Empty;
							break;
						case CalcPunct.PUNCT_COLON:
							// A second '::' in one chain is an error.
							if (space.Length > 0)
								Panic(lp);
							space = text;
							text = string.Empty;
							break;
						default:
							next = false;
							tokenizer.PushLexema(lx, lp);
							break;
					}
				else if (lx == 0)
				{
					// A word is taken only when none is pending, e.g. after '.' or '::'; an
					// adjacent second word ends the operand and CompileOperation then rejects it.
					if (text.Length == 0)
						text = lp;
					else
					{
						next = false;
						tokenizer.PushLexema(lx, lp);
					}
				}
				else
				{
					next = false;
					tokenizer.PushLexema(lx, lp);
				}
			}
			while (next);
			// Empty when the chain ended with a call or index.
			if (text.Length > 0)
				CalcHandler.AddOperand(text, OperandFlags.OP_NOTHING);
		}

		/// <summary>
		/// Unwinds operator stack
		/// </summary>
		/// <param name="clear_root"/>
		private void UnwindOperStack(bool clear_root)
		{
			while ((opers.Peek().operation != CalcOP.OP_NOOP) &&
				(opers.Peek().operation != CalcOP.OP_FUNC))
				CalcHandler.AddOperator(opers.Pop().operation);
			// Only the root sentinel left means there was no group to close.
			if (opers.Count == 1)
				Panic(")");
			// A comma between arguments keeps the sentinel for the next argument.
			if (clear_root)
				_ = opers.Pop();
		}

		/// <summary>
		/// Processes unary special functions
		/// </summary>
		/// <param name="name"></param>
		private void CompileSpecFunction(string name)
		{
			// Without '(' only the next operand is the argument, so !a&&b negates a alone.
			CalcHandler.BeginFunction(string.Empty, name);
			string text;
			int lx = tokenizer.NextLexema(out text);
			if (lx == (int)CalcPunct.PUNCT_OPEN_BRACE)
			{
				opers.Push(new Operation(string.Empty, CalcOP.OP_FUNC, 4));
				CompileFormula(new int[] { (int)CalcPunct.PUNCT_CLOSE_BRACE });
				lx = tokenizer.NextLexema(out text);
				if (lx == (int)CalcPunct.PUNCT_CLOSE_BRACE)
				{
					UnwindOperStack(true);
					CalcHandler.EndFunction(OperandFlags.OP_NOTHING);
				}
				else if (lx == -1)
					Panic();
				else
					Panic(text);
			}
			else if (lx != -1)
			{
				tokenizer.PushLexema(lx, text);
				CompileOperand();
				CalcHandler.EndFunction(OperandFlags.OP_NOTHING);
			}
		}

		/// <summary>
		/// Functions, i.e., expression beginning with punctuation "(" 
		/// </summary>
		/// <param name="nspace">namespace id, as passed here</param>
		/// <param name="name">function spec as passed here</param>
		private void CompileFunction(string nspace, string name)
		{
			// Sentinel is pushed before BeginFunction and removed at ')'.
			opers.Push(new Operation(string.Empty, CalcOP.OP_FUNC, 4));
			CalcHandler.BeginFunction(nspace, name);
			int lx = tokenizer.NextLexema(out string text);
			if (lx == (int)CalcPunct.PUNCT_CLOSE_BRACE)
			{
				OperandFlags period = OperandFlags.OP_NOTHING;
				lx = tokenizer.NextLexema(out text);
				// A '.' right after ')' is consumed and reported as OP_PERIOD, continuing the
				// chain.
				if (lx == (int)CalcPunct.PUNCT_PERIOD)
					period = OperandFlags.OP_PERIOD;
				else
					tokenizer.PushLexema(lx, text);
				UnwindOperStack(true);
				CalcHandler.EndFunction(period);
				return;
			}

			tokenizer.PushLexema(lx, text);
			do
			{
				CompileFormula(new int[] { (int)CalcPunct.PUNCT_COMMA, (int)CalcPunct.PUNCT_CLOSE_BRACE });
				lx = tokenizer.NextLexema(out text);
				if (lx == (int)CalcPunct.PUNCT_COMMA)
				{
					// Flush the finished argument but keep the FUNC sentinel.
					UnwindOperStack(false);
					CalcHandler.Argument();
				}
				else if (lx == (int)CalcPunct.PUNCT_CLOSE_BRACE)
				{
					OperandFlags period = OperandFlags.OP_NOTHING;
					lx = tokenizer.NextLexema(out text);
					if (lx == (int)CalcPunct.PUNCT_PERIOD)
						period = OperandFlags.OP_PERIOD;
					else
						tokenizer.PushLexema(lx, text);
					UnwindOperStack(true);
					CalcHandler.EndFunction(period);
					return;
				}
				else
					if (lx == -1)
					Panic();
				else
					Panic(text);
			}
			while (true);
		}

		/// <summary>
		///	Indexing, i.e., expression beginning with a square bracket 
		/// </summary>
		/// <param name="name">operand before the bracket (may be empty)</param>
		private void CompileIndex(string name)
		{
			// Empty when indexing follows a call or another index, as in a[i][j].
			if (name.Length > 0)
				CalcHandler.AddOperand(name, OperandFlags.OP_NOTHING);
			opers.Push(new Operation(string.Empty, CalcOP.OP_NOOP, 4));
			CalcHandler.BeginIndex();
			CompileFormula(new int[] { (int)CalcPunct.PUNCT_CLOSE_BRACKET });
			int lx = tokenizer.NextLexema(out string text);
			if (lx == (int)CalcPunct.PUNCT_CLOSE_BRACKET)
			{
				OperandFlags period = OperandFlags.OP_NOTHING;
				lx = tokenizer.NextLexema(out text);
				if (lx == (int)CalcPunct.PUNCT_PERIOD)
					period = OperandFlags.OP_PERIOD;
				else
					tokenizer.PushLexema(lx, text);
				UnwindOperStack(true);
				CalcHandler.EndIndex(period);
			}
			else
				if (lx == -1)
				Panic();
			else
				Panic(text);
		}

		/// <summary>
		/// An operation between two expressions on operator stack
		/// </summary>
		private void CompileOperation()
		{
			int lx = tokenizer.NextLexema(out string text);
			// Codes 2 to 99 are operators; the table is searched by code for the priority.
			if (lx < 100 && lx > 1)
			{
				int i;
				int size = operations.Length;
				for (i = 0; i < size; i++)
					if ((int)operations[i].operation == lx)
						break;
				if ((opers.Peek().operation == CalcOP.OP_NOOP) ||
					(opers.Peek().operation == CalcOP.OP_FUNC))
					opers.Push(operations[i]);
				else
				{
					// Popping equal priorities first makes operators left-associative: a-b+c gives
					// a b - c +.
					while ((opers.Peek().operation != CalcOP.OP_NOOP) && (opers.Peek().operation != CalcOP.OP_FUNC) && (opers.Peek().priority >= operations[i].priority))
						CalcHandler.AddOperator(opers.Pop().operation);
					opers.Push(operations[i]);
				}
			}
			else
				if (lx != -1)
				Panic(text);
		}

		/// <summary>
		/// raises syntax or semantic error exception with additional info
		/// (line number, offending lexema etc.)
		/// </summary>
		/// <param name="text">offending lexema</param>
		/// <exception cref="CompileException"></exception>
		private void Panic(string text) => throw new CompileException($"Line {tokenizer.Line}: Misplaced '{text}'");

		/// <summary>
		/// Raises the incomplete formula error
		/// </summary>
		/// <exception cref="CompileException"></exception>
		private static void Panic() => throw new CompileException("Formula is not completed");
	}
}
