/*
 * Parses a text schema language into a BinSchema object model by recursive descent. Parse resets
 * the shared state and calls IntParse, which builds a keyword-aware Lex tokenizer, requires a
 * header block in the top-level file, and hands each top-level keyword to a ParseXxx method that
 * appends namespaces, views, directory elements, structures or dictionaries to the schema. Parsing
 * state lives in instance fields: the current tokenizer, struct, item, pending annotation and
 * include depth. So the methods must run in the order the grammar drives them, and one instance
 * cannot parse two inputs at the same time. Include directives recurse into IntParse with a new
 * tokenizer and a higher file_level, which marks included structures private and ignores their
 * header values. Errors go through Panic, which either reports to the validation handler and lets
 * parsing go on, or throws BinSchemaException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
	/// <summary>
	/// Binary schema definition parsing class
	/// </summary>
	public class BinSchemaParser: IBinSchemaReader
	{
		#region Fields

		/// <summary>
		/// Active tokenizer. IntParse replaces it for each included file and puts the outer one
		/// back afterwards.
		/// </summary>
		private Lex tokenizer;
		private BinSchema schema;
		/// <summary>
		/// Struct or document being filled. It stays set after the struct ends and tags every error
		/// raised later, so an error can name the last struct begun rather than the construct that
		/// failed.
		/// </summary>
		private BinSchemaStruct curtype;
		private BinSchemaItem curitem;
		/// <summary>
		/// Annotation read but not yet attached. The next namespace, struct or item takes it and
		/// clears it, and IntParse clears it after every top-level construct.
		/// </summary>
		private BinSchemaAnnotation curannotation;
		/// <summary>
		/// When null, Panic throws. Otherwise errors are reported through it and parsing continues.
		/// </summary>
		private BinValidationEventHandler handler;
		private readonly List<string> includes;
		/// <summary>
		/// Include depth; 0 means the file passed to Parse.
		/// </summary>
		private int file_level;

		#endregion

		/// <summary>
		/// Initializes a new instance of the BinSchemaParser class.
		/// </summary>
		public BinSchemaParser()
		{
			SchemaUtils.CheckLicense();
			includes = new List<string>();
		}

		/// <summary>
		/// Adds a schema include folder
		/// </summary>
		/// <param name="fld">folder to add</param>
		public void AddIncludeFolder(string fld)
		{
			// The folder is compared in normalized form, so two spellings of one folder are stored
			// only once. Folders are searched later in the order they were added.
			if(!string.IsNullOrEmpty(fld) && !includes.Contains(FileManager.NormalizeFolder(fld)))
				includes.Add(FileManager.NormalizeFolder(fld));
		}
		/// <summary>
		/// Parses a binary schema definitions from the stream and extends
		/// the schema instance with new structures.
		/// </summary>
		/// <param name="trd">TextReader</param>
		/// <param name="sch">BinSchema instance</param>
		/// <param name="han">BinValidationEventHandler instance. If null, no validation</param>
		/// <exception cref="BinSchemaException"></exception>
		public void Parse(TextReader trd, BinSchema sch, BinValidationEventHandler han)
		{
			// Per-parse state is reset so an instance can be reused. The include folder list is
			// kept across calls.
			schema = sch;
			tokenizer = null;
			curannotation = null;
			handler = han;
			file_level = 0;
			// End of file always throws, even when a handler is set. With a handler, that
			// exception and any other BinSchemaException were already reported, so they are
			// swallowed here; without one they reach the caller.
			try
			{
				IntParse(trd);
			}
			catch (BinSchemaException)
			{
				if (han == null)
					throw;
			}

		}

		/// <summary>
		/// Finds and opens an include file. Rooted paths are tried exactly as given. A relative
		/// name is tried first in the FileManager includes location and then in each added folder
		/// in order, and the first file that opens wins. Open failures are swallowed, so the caller
		/// sees null and reports "Cannot include file".
		/// </summary>
		private StreamReader GetIncludeFile(string file)
		{
			StreamReader str = null;
			if (Path.IsPathRooted(file))
			{
				if (File.Exists(file))
				{
					try
					{
						str = new StreamReader(file);
					}
					catch (Exception)
					{ }
				}
			}
			else
			{
				string fn = FileManager.GetFileName(FileLocation.LOC_INCLUDES, file);
				if (File.Exists(fn))
				{
					try
					{
						str = new StreamReader(fn);
					}
					catch (Exception)
					{ }
				}
				if (str == null)
				{// Try additional folders
					foreach (string fld in includes)
					{
						// The name is appended to the stored folder string as is, so the folder's
						// normalized form decides whether a separator lies between them.
						fn = fld + file;
						if (File.Exists(fn))
						{
							try
							{
								str = new StreamReader(fn);
								break;
							}
							catch (Exception)
							{ }
						}
					}
				}
			}
			return str;
		}

		/// <summary>
		/// Parses one file. It is re-entered for each include and shares every field with the outer
		/// call.
		/// </summary>
		private void IntParse(TextReader trd)
		{
			int code;
			// A non-null tokenizer means this is an include. The new Lex is built from the outer
			// one instead of reloading the word, type and punctuation tables.
			Lex save_tokenizer = tokenizer;
			if (save_tokenizer != null)
				tokenizer = new Lex(save_tokenizer);
			else
			{
				tokenizer = new Lex();
			
				foreach (BinSchemaRWordInitializer init in words)
					tokenizer.Add(init.word, (int) init.code);

				foreach (BinSchemaRTypeInitializer init in types)
					tokenizer.Add(init.word, (int) init.code);

				foreach (BinSchemaPunctuation init in puncts)		
					tokenizer.Add(init.symbol, (int) init.code);
			}
			
			// Binds the tokenizer to this file's reader. The outer tokenizer keeps its own
			// position so the outer file can resume after the include.
			tokenizer.Init(trd);
			// Only the top-level file must have a header; included files may omit it. With a
			// handler the error is reported and this file is abandoned.
			if (!ParseFileHeader() && file_level == 0)
			{
				Panic("Missing file header", null);
				return;
			}
			
			while (true)
			{
				// An optional bracketed annotation may come before each top-level construct and is
				// kept in curannotation for it.
				ParseAnnotation();
				code = tokenizer.NextLexema(out string str);
				// -1 is the tokenizer's end-of-input code, the only normal way out of this loop.
				if (code == -1)
					break;
				// Only codes in the reserved-word range can start a construct. With a handler the
				// bad token is skipped and the loop tries the next one.
				if (code < RWORD_BEGIN || code > RWORD_END)
					Panic(str);
				else switch ((BinSchemaRWord)code)
				{
					case BinSchemaRWord.RW_DOCUMENT:
						ParseDocument();
						break;
					case BinSchemaRWord.RW_INCLUDE:
					{
						// The include name is either quoted text or a single bare word token.
						code = NextLexemaChecked(out  str); // Include file
						if (code == (int)BinSchemaPunct.RP_QUOTE)
							str = NextTextChecked('"');
						else if (code != (int)BinSchemaRType.RT_UNKNOWN)
							Panic(str);
						StreamReader str_incl = GetIncludeFile(str);
						if (str_incl != null)
						{
							// Clears the pending annotation so an annotation written before
							// include does not attach to the first construct of the included file.
							curannotation = null;
							file_level++;
							// The finally block restores the depth and closes the stream even if
							// the nested parse throws, for example at an early end of file.
							try
							{
								IntParse(str_incl);
							}
							finally
							{
								file_level--;
								str_incl.Dispose();
							}
						}
						else 
							Panic("Cannot include file", str);
					}
						break;
					case BinSchemaRWord.RW_NAMESPACE:
						ParseNamespace();
						break;
					case BinSchemaRWord.RW_STRUCT:
						ParseType();
						break;
					case BinSchemaRWord.RW_VIEW:
						ParseView();
						break;
					case BinSchemaRWord.RW_DIRECTORY:
						ParseDirectory();
						break;
					case BinSchemaRWord.RW_DICTIONARY:
						ParseDictionary();
						break;
					default:
						Panic(str);
						break;
				}
				// Drops any annotation the construct did not use, so it cannot attach to a later
				// construct.
				curannotation = null;
				continue;
			} 
			// Restores the outer tokenizer so the including file continues just after its include
			// directive.
			tokenizer = save_tokenizer;
		}

		/// <summary>
		/// Reads the optional header: the header keyword, then a brace block of version, credits,
		/// comments and license entries, each ending with a semicolon, in any order until the
		/// closing brace. Returns true once the opening brace has been seen.
		/// </summary>
		private bool ParseFileHeader()
		{
			int code;
			bool was_file_header = false;
			string str;

			code = tokenizer.NextLexema(out str);
			if (code == (int)BinSchemaRWord.RW_BDDINFO)
			{
				code = NextLexemaChecked(out  str); // Open brace 
				if (code == (int)BinSchemaPunct.RP_OPEN_CBRACE)
				{
					was_file_header = true;
					while (true)
					{
						code = NextLexemaChecked(out str); // Word identificator
						if (code != (int)BinSchemaRWord.RW_VERSION)
						{
							if (code == (int)BinSchemaRWord.RW_CREDITS)
							{
								code = NextLexemaChecked(out str); // Credits
								if (code == (int)BinSchemaPunct.RP_QUOTE)
									str = NextTextChecked('"');
								else if (code != (int)BinSchemaRType.RT_UNKNOWN)
									Panic(str);
								// Header values are stored only from the top-level file, so
								// included files cannot overwrite them. The same rule holds for
								// comments, license and version below.
								if (file_level == 0)
									schema.Credits = str;

								code = NextLexemaChecked(out str);
								if (code != (int)BinSchemaPunct.RP_SEMICOLON)
									Panic(str);
							}
							else 
							{
								if (code == (int)BinSchemaRWord.RW_COMMENTS)
								{
									code = NextLexemaChecked(out str); // Comments
									if (code == (int)BinSchemaPunct.RP_QUOTE)
										str = NextTextChecked('"');
									else if (code != (int)BinSchemaRType.RT_UNKNOWN)
										Panic(str);
									if (file_level == 0)
										schema.Comments = str;
									
									code = NextLexemaChecked(out str);
									if(code != (int)BinSchemaPunct.RP_SEMICOLON)
										Panic(str);
								}
								else 
								{
									if (code == (int)BinSchemaRWord.RW_LICENSE)
									{
										code = NextLexemaChecked(out str); // License
										if (code == (int)BinSchemaPunct.RP_QUOTE)
											str = NextTextChecked('"');
										else if (code != (int)BinSchemaRType.RT_UNKNOWN)
											Panic(str);
										if (file_level == 0)
											schema.License = str;
									
										code = NextLexemaChecked(out str);
										if(code != (int)BinSchemaPunct.RP_SEMICOLON)
											Panic(str);
									}
									else 
									{
										if (code == (int)BinSchemaPunct.RP_CLOSE_CBRACE)
											break;
										Panic(str);
									}
								}
							}
							continue;
						}
						// The version must be a bare token that parses to 2. A value such as "2a"
						// makes int.Parse throw, and its message is reported. Without a handler,
						// the "Unknown schema version" exception thrown inside the try is caught
						// here and thrown again with the same text.
						code = NextLexemaChecked(out str); // Value
						if (code == (int)BinSchemaRType.RT_UNKNOWN)
						{ 
							try
							{
								if (int.Parse(str) != 2)
									Panic("Unknown schema version", null);
								else 
									if (file_level == 0)
										schema.Version = int.Parse(str);
							}
							catch (Exception e)
							{
								Panic(e.Message, null);
							}
						}
						else
							Panic(str);
						code = NextLexemaChecked(out str); // Semicolon
						if (code != (int)BinSchemaPunct.RP_SEMICOLON)
							Panic(str);
						continue;
					}
				}
			}
			else 
				tokenizer.PushLexema(code, str);
			return was_file_header;
		}

		/// <summary>
		/// Parses "namespace Name { type DotNet|COM|DLL; location text; }". Entries may come in any
		/// order, and a later one overrides an earlier one.
		/// </summary>
		private void ParseNamespace()
		{
			int code;
			BinSchemaNamespace ns = new BinSchemaNamespace();
			string str;

			code = NextLexemaChecked(out str);
			if (code != (int)BinSchemaRType.RT_UNKNOWN)
				Panic(str);
			ns.Name = str;
			
			code = NextLexemaChecked(out str);
			if (code == (int)BinSchemaPunct.RP_OPEN_CBRACE)
			{
				while (true)
				{
					code = NextLexemaChecked(out str);
					if (code == (int)BinSchemaRWord.RW_TYPE)
					{
						code = NextLexemaChecked(out str);
						if (code == (int)BinSchemaRWord.RW_DOTNET)
							ns.Type = NameSpaceType.NAMESPACE_DOTNET;
						else if (code == (int)BinSchemaRWord.RW_COM)
							ns.Type = NameSpaceType.NAMESPACE_COM;
						else if (code == (int)BinSchemaRWord.RW_DLL)
							ns.Type = NameSpaceType.NAMESPACE_DLL;
						else 
							Panic(str);

						// COM and DLL are accepted but raise a warning, which is silent when no
						// handler is set.
						if (ns.Type != NameSpaceType.NAMESPACE_DOTNET)
						{
							Warning(ns, "Namespace type DOTNET is only currently supported");
						}

						code =  NextLexemaChecked(out str);
						if (code != (int)BinSchemaPunct.RP_SEMICOLON)
							Panic(str);
					}
					else if (code == (int)BinSchemaRWord.RW_LOCATION)
					{
						code = NextLexemaChecked(out str);
						if (code == (int)BinSchemaPunct.RP_QUOTE)
							str = NextTextChecked('"');
						else if (code != (int)BinSchemaRType.RT_UNKNOWN)
							Panic(str);
						ns.Location = str;
						code =  NextLexemaChecked(out str);
						if (code != (int)BinSchemaPunct.RP_SEMICOLON)
							Panic(str);
					}
					else if (code == (int)BinSchemaPunct.RP_CLOSE_CBRACE)
						break;
					else 
						Panic(str);
				}
			}
			else 
				Panic(str);

			// The annotation is attached after the body has been parsed; the body itself never
			// reads annotations.
			if(curannotation != null)
			{
				ns.Annotation = curannotation;
				curannotation = null;
			}
			schema.Namespaces.Add(ns);
		}
		
		/// <summary>
		/// Parses "view Name { ... }" with entries type (optionally with array dimensions),
		/// ContentEncoding, ConversionRule and source, in any order.
		/// </summary>
		private void ParseView()
		{
			int code;
			BinSchemaView view = new BinSchemaView();

			string str;

			code = NextLexemaChecked(out str);
			if (code != (int)BinSchemaRType.RT_UNKNOWN)
				Panic(str);
			view.Name = str;
			
			code = NextLexemaChecked(out str);
			if (code == (int)BinSchemaPunct.RP_OPEN_CBRACE)
			{
				while (true)
				{
					code = NextLexemaChecked(out str);
					if (code == (int)BinSchemaRWord.RW_TYPE)
					{
						// After the type, an opening bracket starts array dimensions. The bracket
						// token has already been consumed, which GetExpressionWithBrackets
						// expects.
						view.Type = ParseSchemaType();
						code = NextLexemaChecked(out str);
						if (code == (int)BinSchemaPunct.RP_OPEN_BRACKET)
						{
							view.ArrayDimensions = GetExpressionWithBrackets();
							code = NextLexemaChecked(out str);
						}
						if (code != (int)BinSchemaPunct.RP_SEMICOLON)
							Panic(str);
					}
					else if (code == (int)BinSchemaRWord.RW_CONTENT)
					{
						code = NextLexemaChecked(out str);
						if (code == (int)BinSchemaPunct.RP_QUOTE)
							str = NextTextChecked('"');
						else if (code != (int)BinSchemaRType.RT_UNKNOWN)
							Panic(str);
						view.EncodingHandler = str;
						code =  NextLexemaChecked(out str);
						if (code != (int)BinSchemaPunct.RP_SEMICOLON)
							Panic(str);
					}
					else if (code == (int)BinSchemaRWord.RW_CONVRULE)
					{
						// The rule is read as raw characters up to the semicolon, bypassing the
						// tokenizer, so it may contain any operators.
						view.ConversionRule = GetExpression(';');
					}
					else if (code == (int)BinSchemaRWord.RW_SOURCE)
					{
						code = NextLexemaChecked(out str);
						if (code != (int)BinSchemaRType.RT_UNKNOWN)
							Panic(str);
						else 
							view.SourceStruct = str;
						code =  NextLexemaChecked(out str);
						if (code != (int)BinSchemaPunct.RP_SEMICOLON)
							Panic(str);
					}
					else if (code == (int)BinSchemaPunct.RP_CLOSE_CBRACE)
						break;
					else 
						Panic(str);
				}
			}
			else 
				Panic(str);
			schema.Views.Add(view);
		}
		
		/// <summary>
		/// Parses "directory Name { type ...; PointerRule expr; AcceptRule expr; }" into one
		/// directory element; the two rules are raw text ending at a semicolon.
		/// </summary>
		private void ParseDirectory()
		{
			int code;
			BinSchemaDirectoryElement el = new BinSchemaDirectoryElement();

			string str;

			code = NextLexemaChecked(out str);
			if (code != (int)BinSchemaRType.RT_UNKNOWN)
				Panic(str);
			el.Name = str;
			
			code = NextLexemaChecked(out str);
			if (code == (int)BinSchemaPunct.RP_OPEN_CBRACE)
			{
				while (true)
				{
					code = NextLexemaChecked(out str);
					if (code == (int)BinSchemaRWord.RW_TYPE)
					{
						el.Type = ParseSchemaType();
						code = NextLexemaChecked(out str);
						if (code == (int)BinSchemaPunct.RP_OPEN_BRACKET)
						{
							el.ArrayDimensions = GetExpressionWithBrackets();
							code = NextLexemaChecked(out str);
						}
						if (code != (int)BinSchemaPunct.RP_SEMICOLON)
							Panic(str);
					}
					else if (code == (int)BinSchemaRWord.RW_POINTER)
					{
						el.PointerRule = GetExpression(';');
					}
					else if (code == (int)BinSchemaRWord.RW_ACCEPTRULE)
					{
						el.AcceptRule = GetExpression(';');
					}
					else if (code == (int)BinSchemaPunct.RP_CLOSE_CBRACE)
						break;
					else 
						Panic(str);
				}
			}
			else 
				Panic(str);
			schema.Directory.Add(el);
		}

		/// <summary>
		/// Marks a structure as a document. Like ParseType, it flags structures from included files
		/// as private and adds the structure only after its body has been fully parsed.
		/// </summary>
		private void ParseDocument()
		{
			curtype = new BinSchemaDocument();
			if (file_level > 0)
				curtype.IsPrivate = true;
			ParseStruct();
			schema.Structures.Add(curtype);
		}

		private void ParseType()
		{
			curtype = new BinSchemaStruct();
			if (file_level > 0)
				curtype.IsPrivate = true;
			ParseStruct();
			schema.Structures.Add(curtype);
		}

		/// <summary>
		/// Parses "Name { item... }". The pending annotation is taken before the first ParseItem,
		/// because ParseItem reads and clears annotations of its own.
		/// </summary>
		private void ParseStruct()
		{
			if (curannotation != null)
			{
				curtype.Annotation = curannotation;
				curannotation = null;
			}

			int code;
			string str;

			code = NextLexemaChecked(out str);
			if (code != (int)BinSchemaRType.RT_UNKNOWN)
				Panic(str);
			curtype.Name = str;
			
			code = NextLexemaChecked(out str);
			if (code == (int)BinSchemaPunct.RP_OPEN_CBRACE)
			{
				while (true)
				{
					// Each pass reads one item, then checks for the closing brace. So an empty
					// body "{}" is reported as an error: ParseItem pushes the brace back and
					// ParseSchemaType rejects it.
					ParseItem();
					code = NextLexemaChecked(out str);
					if (code == (int)BinSchemaPunct.RP_CLOSE_CBRACE)
						break;
					else 
						tokenizer.PushLexema(code, str);
				}
			}
			else 
				Panic(str);
		}

		/// <summary>
		/// Parses one member: a type or a parenthesized union "(A | B)", an optional "[dims]", a
		/// name, any of optional, allowempty, implicit, restrictions { expr }, and a semicolon. The
		/// statement "AcceptRule expr;" instead sets the enclosing struct's rule and adds no item.
		/// </summary>
		private void ParseItem()
		{
			
			curitem = new BinSchemaItem();
			ParseAnnotation();
			int code = NextLexemaChecked(out string str); // Type or open brace
			if (code == (int)BinSchemaPunct.RP_OPEN_BRACE)
			{
				while (true)
				{
					curitem.Types.Add(ParseSchemaType());
					code = NextLexemaChecked(out str);
					if (code == (int)BinSchemaPunct.RP_CLOSE_BRACE)
						break;
					if (code != (int)BinSchemaPunct.RP_OR)
						Panic(str);
				}
			}
			else if (code == (int)BinSchemaRWord.RW_ACCEPTRULE)
			{
				// Any annotation read just before this statement stays pending and is taken by the
				// next item.
				curtype.AcceptRule = GetExpression(';');
				return;
			}
			else
			{
				// Pushes the token back so ParseSchemaType reads it as the type name.
				tokenizer.PushLexema(code, str);
				curitem.Types.Add(ParseSchemaType());
			}
			
			code = NextLexemaChecked(out str); // Item name or array
			if (code == (int)BinSchemaPunct.RP_OPEN_BRACKET) //Array
			{
				curitem.ArrayDimensions = GetExpressionWithBrackets();
				code = NextLexemaChecked(out str); //Name
			}
			if (code != (int)BinSchemaRType.RT_UNKNOWN)
				Panic(str);
			curitem.Name = str;
			while (true)
			{
				code = NextLexemaChecked(out str);
				// Punctuation codes fall outside the reserved-word cases and reach the default
				// case, which accepts only the semicolon.
				switch ((BinSchemaRWord)code)
				{
					case BinSchemaRWord.RW_OPTIONAL:
						curitem.Optional = true;
						break;
					case BinSchemaRWord.RW_ALLOWEMPTY:
						curitem.AllowEmpty = true;
						break;
					case BinSchemaRWord.RW_IMPLICIT:
						curitem.Implicit = true;
						break;
					case BinSchemaRWord.RW_RESTRICTIONS:
						code = NextLexemaChecked(out str);
						if (code != (int)BinSchemaPunct.RP_OPEN_CBRACE)
							Panic(str);
						// The opening brace was consumed as a token. The expression runs to the
						// first closing brace outside quotes; nested braces are not counted.
						curitem.Restrictions = GetExpression('}');
						break;
					default:
						if (code == (int)BinSchemaPunct.RP_SEMICOLON)
						{
							// The item joins the struct only at its semicolon, so a failed item is
							// never added.
							if (curannotation != null)
							{
								curitem.Annotation = curannotation;
								curannotation = null;
							}
							curitem.Parent = curtype;
							curtype.Items.Add(curitem);
							return;
						}
						else
							Panic(str);
						break;
				}
			}
		}
		
		/// <summary>
		/// Maps a type token to a BinSchemaType. Any bare word not in the tables is taken as a
		/// reference to a user structure by name. For example "uint32be" gives ITEM_U32 with
		/// BigEndian set, and "Header" gives ITEM_STRUCT named "Header".
		/// </summary>
		private BinSchemaType ParseSchemaType()
		{
			int code;
			BinSchemaType type = new BinSchemaType();
			string str;
			code = NextLexemaChecked(out str);
			// Records the line on which the type name was read, for later errors about this type.
			type.LineNumber = tokenizer.Line;
			if (code == (int)BinSchemaRType.RT_UNKNOWN)
			{
				type.Name = str;
				type.TypeCode = BinTypeCode.ITEM_STRUCT;
			}
			else if (code >= RTYPE_BEGIN && code <= RTYPE_END)
			{
				type.Name = str;
				switch ((BinSchemaRType)code)
				{
					case BinSchemaRType.RT_CHAR:
						type.TypeCode = BinTypeCode.ITEM_CHAR;
						break;
					case BinSchemaRType.RT_DOUBLE:
						type.TypeCode = BinTypeCode.ITEM_DOUBLE;
						break;
					case BinSchemaRType.RT_FLOAT:
						type.TypeCode = BinTypeCode.ITEM_FLOAT;
						break;
					case BinSchemaRType.RT_U16:
						type.TypeCode = BinTypeCode.ITEM_U16;
						break;
					case BinSchemaRType.RT_U16BE:
						type.TypeCode = BinTypeCode.ITEM_U16;
						type.BigEndian = true;
						break;
					case BinSchemaRType.RT_S16:
						type.TypeCode = BinTypeCode.ITEM_S16;
						break;
					case BinSchemaRType.RT_S16BE:
						type.TypeCode = BinTypeCode.ITEM_S16;
						type.BigEndian = true;
						break;
					case BinSchemaRType.RT_U32:
						type.TypeCode = BinTypeCode.ITEM_U32;
						break;
					case BinSchemaRType.RT_U32BE:
						type.TypeCode = BinTypeCode.ITEM_U32;
						type.BigEndian = true;
						break;
					case BinSchemaRType.RT_S32:
						type.TypeCode = BinTypeCode.ITEM_S32;
						break;
					case BinSchemaRType.RT_S32BE:
						type.TypeCode = BinTypeCode.ITEM_S32;
						type.BigEndian = true;
						break;
					case BinSchemaRType.RT_U64:
						type.TypeCode = BinTypeCode.ITEM_U64;
						break;
					case BinSchemaRType.RT_U64BE:
						type.TypeCode = BinTypeCode.ITEM_U64;
						type.BigEndian = true;
						break;
					case BinSchemaRType.RT_S64:
						type.TypeCode = BinTypeCode.ITEM_S64;
						break;
					case BinSchemaRType.RT_S64BE:
						type.TypeCode = BinTypeCode.ITEM_S64;
						type.BigEndian = true;
						break;
					case BinSchemaRType.RT_U8:
						type.TypeCode = BinTypeCode.ITEM_U8;
						break;
					case BinSchemaRType.RT_S8:
						type.TypeCode = BinTypeCode.ITEM_S8;
						break;
					case BinSchemaRType.RT_WCHAR:
						type.TypeCode = BinTypeCode.ITEM_WCHAR;
						break;
				}
			}
			else 
				Panic(str);
			return type;
		}

		/// <summary>
		/// Reads an optional "[key, key=value, key="text"]" list into curannotation. It uses the
		/// unchecked NextLexema so that end of input at the top level is not an error; any other
		/// first token is pushed back.
		/// </summary>
		private void ParseAnnotation()
		{
			int code;
			string item;
			string value;
			string str;

			code = tokenizer.NextLexema(out str);
			if (code == (int)BinSchemaPunct.RP_OPEN_BRACKET)
			{
				while (true)
				{
					code = NextLexemaChecked(out  str); // Item
					if (code == (int)BinSchemaPunct.RP_CLOSE_BRACKET)
						break;
					if (code != (int)BinSchemaRType.RT_UNKNOWN)
						Panic(str);
					item = str;
					code = NextLexemaChecked(out str);
					if (code == (int)BinSchemaPunct.RP_EQU)
					{
						code = NextLexemaChecked(out str);
						if (code == (int)BinSchemaPunct.RP_QUOTE)
							value = NextTextChecked('"');
						else if (code != (int)BinSchemaRType.RT_UNKNOWN)
						{
							Panic(str);
							// A key given without "=" gets the value "true". The value is also set
							// after a bad token, since Panic may return when a handler is set.
							value = "true";
						}
						else
							value = str;
						// After a value the next token must be a comma or the closing bracket.
						code = NextLexemaChecked(out str);
					}
					else 
						value = "true";

					if(curannotation == null)
						curannotation = new BinSchemaAnnotation();
					curannotation.Items.Add(item, value);
					// The closing bracket is pushed back so the check at the top of the loop sees
					// it and ends the loop.
					if (code == (int)BinSchemaPunct.RP_CLOSE_BRACKET)
						tokenizer.PushLexema(code, str);
					else if (code != (int)BinSchemaPunct.RP_COMMA)
						Panic(str);
				}
			}
			else 
				tokenizer.PushLexema(code, str);
		}
		
		/// <summary>
		/// Parses "dictionary Name { key = value, ... }". The body may be empty, and a trailing
		/// comma before the brace is accepted because the loop checks for the brace first.
		/// </summary>
		private void ParseDictionary()
		{
			int code;
			string key = string.Empty;
			string value = string.Empty;

			BinSchemaDictionary dict = new BinSchemaDictionary();

			code = NextLexemaChecked(out string str); // Type name
			if (code != (int)BinSchemaRType.RT_UNKNOWN)
				Panic(str);
			dict.Name = str;
			
			code = NextLexemaChecked(out  str); // Open brace 
			if (code == (int)BinSchemaPunct.RP_OPEN_CBRACE)
			{
				while(true)
				{
					code = NextLexemaChecked(out  str); // Close brace
					if (code == (int)BinSchemaPunct.RP_CLOSE_CBRACE) break;
					if (code == (int)BinSchemaPunct.RP_QUOTE)
						{
							key = NextTextChecked('"');
							// Quoted keys and values keep their quotes, so a literal stays
							// distinct from a bare word. For example "a b" = x stores the key with
							// its quotes and the value x.
							key = "\"" + key + "\"";
						}
					else 
						if (code != (int)BinSchemaRType.RT_UNKNOWN)
							Panic(str);
						else 
							key = str;

					code = NextLexemaChecked(out str);
					if (code != (int)BinSchemaPunct.RP_EQU)
						Panic(str);

					code = NextLexemaChecked(out  str);
					if (code == (int)BinSchemaPunct.RP_QUOTE)
						{
							value = NextTextChecked('"');
							value = "\"" + value + "\"";
						}
					else 
						if (code != (int)BinSchemaRType.RT_UNKNOWN)
							Panic(str);
						else 
							value = str;

					dict.Add(key, value);

					code = NextLexemaChecked(out str);
					// The closing brace is pushed back so the check at the top of the loop ends
					// it.
					if (code == (int)BinSchemaPunct.RP_CLOSE_CBRACE)
						tokenizer.PushLexema(code, str);
					else if (code != (int)BinSchemaPunct.RP_COMMA)
						Panic(str);
				}
			}
			else 
				Panic(str);
			schema.Dictionaries.Add(dict);
		}

		/// <summary>
		/// Raises an error for the current struct and line. A non-null text is quoted after the
		/// message, e.g. Misplaced or incorrect '}'. With a handler the error is only reported and
		/// the caller continues with the next tokens.
		/// </summary>
		private void Panic(string msg, string text)
		{
			BinSchemaException schemaex;
			if (text != null)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("{0} '{1}'", msg, text);
				schemaex = new BinSchemaException(curtype, sb.ToString(), tokenizer.Line);
			}
			else 
				schemaex = new BinSchemaException(curtype, msg, tokenizer.Line);
			if (handler != null)
				handler(this, new BinValidationEventArgs(schemaex, SeverityType.Error));
			else 
				throw schemaex;
		}
		
		/// <summary>
		/// Standard message for a token the grammar does not allow at this point.
		/// </summary>
		private void Panic(string text)
		{
			Panic("Misplaced or incorrect", text);
		}

		/// <summary>
		/// Unexpected end of file. Unlike the other overload it always throws, after reporting to
		/// any handler, because no parse can continue past the end. Parse swallows it when a
		/// handler is set.
		/// </summary>
		private void Panic()
		{
			BinSchemaException exc = new BinSchemaException(curtype, "Unexpected end of file");
			handler?.Invoke(this, new BinValidationEventArgs(exc, SeverityType.Error));
			throw exc;
		}
		/// <summary>
		/// Warnings go only to the handler and never stop parsing.
		/// </summary>
		private void Warning(BinSchemaObject obj, string text)
		{
			handler?.Invoke(this, new BinValidationEventArgs(new BinSchemaException(obj, text, tokenizer.Line), SeverityType.Warning));
		}
		
		/// <summary>
		/// Every read where the grammar requires more input uses this, so an early end of file
		/// always throws.
		/// </summary>
		private int NextLexemaChecked(out string str)
		{
			int code = tokenizer.NextLexema(out str);
			if (code == -1)
				Panic();
			return code;
		}

		/// <summary>
		/// Reads raw text up to the closing character after an opening quote token. The result is
		/// trimmed, so whitespace-only text also counts as empty.
		/// </summary>
		private string NextTextChecked(char end)
		{
			string str = tokenizer.NextText(end).Trim(); 
			if (string.IsNullOrEmpty(str))
				Panic("Empty string value", null);
			return str;
		}

		/// <summary>
		/// Reads raw characters up to the end character, which is consumed and not kept. Quoted
		/// parts are copied as they stand, so the end character inside quotes does not stop
		/// reading: a == ";" followed by ; gives a == ";". The result is trimmed and may be empty.
		/// </summary>
		private string GetExpression(char end)
		{
			StringBuilder sb = new StringBuilder();
			int code = tokenizer.Read();
			while (code != end)
			{
				if (code == -1)
				{
					Panic();
					break;
				}
				sb.Append((char)code);
				if (code == '\'' || code == '"')
				{
					sb.Append(tokenizer.NextStringNotConverted((char)code));	// Read up to closing quote
					sb.Append((char)code);	// Add closing quote
				}
				code = tokenizer.Read();
			}
			return sb.ToString().Trim();
		}

		/// <summary>
		/// Called after the opening bracket has been consumed, so depth starts at 1. Inner brackets
		/// are counted and kept, and only the outer closing bracket is dropped: n[2]+1] gives
		/// n[2]+1. Brackets inside quotes are skipped.
		/// </summary>
		private string GetExpressionWithBrackets()
		{
			StringBuilder sb = new StringBuilder();
			int code;
			int BrackCount = 1;
			while (true) 
			{
				code = tokenizer.Read();
				if (code == -1)
				{
					Panic();
					break;
				}
				if (code == ']')
				{
					if(--BrackCount == 0)
						break;
				}
				else if (code == '[')
					BrackCount++;
				sb.Append((char)code);
				if (code == '\'' || code == '"')
				{
					sb.Append(tokenizer.NextStringNotConverted((char)code));	// Read up to closing quote
					sb.Append((char)code);	// Add closing quote
				}
			}
			string str = sb.ToString().Trim();
			if (str.Length == 0)
				Panic("Empty array dimension", null);
			return str;
		}
		#region Constants 
		
		/// <summary>
		/// IntParse accepts codes in this range as reserved words that start a construct.
		/// </summary>
		private const int RWORD_BEGIN = 1;
		private const int RWORD_END   = 26;
		
		/// <summary>
		/// ParseSchemaType treats codes in this range as built-in types.
		/// </summary>
		private const int RTYPE_BEGIN = 100;
		private const int RTYPE_END   = 117;

		private const int RPUNCT_BEGIN = 200;
		private const int RPUNCT_END   = 210;
		
		#endregion 

		#region Static fields
		
		/// <summary>
		/// Reserved words loaded into each top-level tokenizer. Include tokenizers are built from
		/// the outer one instead of reloading this table.
		/// </summary>
		private static readonly BinSchemaRWordInitializer[] words = new BinSchemaRWordInitializer[]
		{
			new BinSchemaRWordInitializer("namespace", BinSchemaRWord.RW_NAMESPACE),
			new BinSchemaRWordInitializer("include",  BinSchemaRWord.RW_INCLUDE),
			new BinSchemaRWordInitializer("document",  BinSchemaRWord.RW_DOCUMENT),
			new BinSchemaRWordInitializer("struct",     BinSchemaRWord.RW_STRUCT),
			new BinSchemaRWordInitializer("type",      BinSchemaRWord.RW_TYPE),
			new BinSchemaRWordInitializer("source",     BinSchemaRWord.RW_SOURCE),
			new BinSchemaRWordInitializer("dictionary", BinSchemaRWord.RW_DICTIONARY),
			new BinSchemaRWordInitializer("directory", BinSchemaRWord.RW_DIRECTORY),
			new BinSchemaRWordInitializer("view",      BinSchemaRWord.RW_VIEW),
			new BinSchemaRWordInitializer("implicit",       BinSchemaRWord.RW_IMPLICIT),
			new BinSchemaRWordInitializer("optional",       BinSchemaRWord.RW_OPTIONAL),
			new BinSchemaRWordInitializer("allowempty",       BinSchemaRWord.RW_ALLOWEMPTY),
			new BinSchemaRWordInitializer("restrictions",       BinSchemaRWord.RW_RESTRICTIONS),
			new BinSchemaRWordInitializer("AcceptRule",    BinSchemaRWord.RW_ACCEPTRULE),
			new BinSchemaRWordInitializer("ConversionRule",  BinSchemaRWord.RW_CONVRULE),
			new BinSchemaRWordInitializer("PointerRule",  BinSchemaRWord.RW_POINTER),
			new BinSchemaRWordInitializer("ContentEncoding",  BinSchemaRWord.RW_CONTENT),
			new BinSchemaRWordInitializer("location",  BinSchemaRWord.RW_LOCATION),
			new BinSchemaRWordInitializer("DotNet",  BinSchemaRWord.RW_DOTNET),
			new BinSchemaRWordInitializer("COM",  BinSchemaRWord.RW_COM),
			new BinSchemaRWordInitializer("DLL",  BinSchemaRWord.RW_DLL),
			new BinSchemaRWordInitializer("GartaliaBinaryDataDefinitionFileInfo",  BinSchemaRWord.RW_BDDINFO),
			new BinSchemaRWordInitializer("credits",  BinSchemaRWord.RW_CREDITS),
			new BinSchemaRWordInitializer("comments",  BinSchemaRWord.RW_COMMENTS),
			new BinSchemaRWordInitializer("version",  BinSchemaRWord.RW_VERSION),
			new BinSchemaRWordInitializer("license",  BinSchemaRWord.RW_LICENSE)
		};

		/// <summary>
		/// Several spellings map to the same code, e.g. uint8 and Byte both give RT_U8. Names
		/// ending in be select big-endian variants.
		/// </summary>
		private static readonly BinSchemaRTypeInitializer[] types = new BinSchemaRTypeInitializer[]
		{
			new BinSchemaRTypeInitializer("uint8", BinSchemaRType.RT_U8),
			new BinSchemaRTypeInitializer("Byte", BinSchemaRType.RT_U8),
			new BinSchemaRTypeInitializer("int8", BinSchemaRType.RT_S8),
			new BinSchemaRTypeInitializer("SByte", BinSchemaRType.RT_S8),
			new BinSchemaRTypeInitializer("uint16",  BinSchemaRType.RT_U16),
			new BinSchemaRTypeInitializer("UInt16",  BinSchemaRType.RT_U16),
			new BinSchemaRTypeInitializer("int16",  BinSchemaRType.RT_S16),
			new BinSchemaRTypeInitializer("Int16",  BinSchemaRType.RT_S16),
			new BinSchemaRTypeInitializer("uint16be",  BinSchemaRType.RT_U16BE),
			new BinSchemaRTypeInitializer("UInt16BE",  BinSchemaRType.RT_U16BE),
			new BinSchemaRTypeInitializer("int16be",  BinSchemaRType.RT_S16BE),
			new BinSchemaRTypeInitializer("Int16BE",  BinSchemaRType.RT_S16BE),
			new BinSchemaRTypeInitializer("uint32",  BinSchemaRType.RT_U32),
			new BinSchemaRTypeInitializer("UInt32",  BinSchemaRType.RT_U32),
			new BinSchemaRTypeInitializer("uint32be",  BinSchemaRType.RT_U32BE),
			new BinSchemaRTypeInitializer("UInt32BE",  BinSchemaRType.RT_U32BE),
			new BinSchemaRTypeInitializer("int32",  BinSchemaRType.RT_S32),
			new BinSchemaRTypeInitializer("Int32",  BinSchemaRType.RT_S32),
			new BinSchemaRTypeInitializer("int32be",  BinSchemaRType.RT_S32BE),
			new BinSchemaRTypeInitializer("Int32BE",  BinSchemaRType.RT_S32BE),
			new BinSchemaRTypeInitializer("uint64",  BinSchemaRType.RT_U64),
			new BinSchemaRTypeInitializer("UInt64",  BinSchemaRType.RT_U64),
			new BinSchemaRTypeInitializer("uint64be",  BinSchemaRType.RT_U64BE),
			new BinSchemaRTypeInitializer("UInt64BE",  BinSchemaRType.RT_U64BE),
			new BinSchemaRTypeInitializer("int64",  BinSchemaRType.RT_S64),
			new BinSchemaRTypeInitializer("Int64",  BinSchemaRType.RT_S64),
			new BinSchemaRTypeInitializer("int64be",  BinSchemaRType.RT_S64BE),
			new BinSchemaRTypeInitializer("Int64BE",  BinSchemaRType.RT_S64BE),
			new BinSchemaRTypeInitializer("char",  BinSchemaRType.RT_CHAR),
			new BinSchemaRTypeInitializer("Char",  BinSchemaRType.RT_CHAR),
			new BinSchemaRTypeInitializer("wchar",  BinSchemaRType.RT_WCHAR),
			new BinSchemaRTypeInitializer("UChar",  BinSchemaRType.RT_WCHAR),
			new BinSchemaRTypeInitializer("float",  BinSchemaRType.RT_FLOAT),
			new BinSchemaRTypeInitializer("Float",  BinSchemaRType.RT_FLOAT),
			new BinSchemaRTypeInitializer("double",  BinSchemaRType.RT_DOUBLE),
			new BinSchemaRTypeInitializer("Double",  BinSchemaRType.RT_DOUBLE)
		};

		/// <summary>
		/// The quote is a token of its own, which is how parsers know to read the following raw
		/// text with NextTextChecked.
		/// </summary>
		private static readonly BinSchemaPunctuation[] puncts= new BinSchemaPunctuation[]
		{
			new BinSchemaPunctuation("(",  BinSchemaPunct.RP_OPEN_BRACE),
			new BinSchemaPunctuation(")",  BinSchemaPunct.RP_CLOSE_BRACE),
			new BinSchemaPunctuation("[",  BinSchemaPunct.RP_OPEN_BRACKET),
			new BinSchemaPunctuation("]", BinSchemaPunct.RP_CLOSE_BRACKET),
			new BinSchemaPunctuation("{",   BinSchemaPunct.RP_OPEN_CBRACE),
			new BinSchemaPunctuation("}",  BinSchemaPunct.RP_CLOSE_CBRACE),
			new BinSchemaPunctuation("|",     BinSchemaPunct.RP_OR),
			new BinSchemaPunctuation(";", BinSchemaPunct.RP_SEMICOLON),
			new BinSchemaPunctuation("\"",    BinSchemaPunct.RP_QUOTE),
			new BinSchemaPunctuation("=",     BinSchemaPunct.RP_EQU),
			new BinSchemaPunctuation(",",     BinSchemaPunct.RP_COMMA)
		};
		#endregion
	}
	
	/// <summary>
	/// A container for validation information.
	/// </summary>
	public class BinSchemaValidationEntry : List<BinValidationEventArgs>
	{
		/// <summary>
		/// Initializes a new instance for a file.
		/// </summary>
		/// <param name="fn">Filepath</param>
		public BinSchemaValidationEntry(string fn)
		{
			File = fn;
		}
		/// <summary>
		/// Gets the filename
		/// </summary>
		public string File { get; }
	}

	/// <summary>
	/// A container for document validation information.
	/// </summary>
	public class BinDocumentValidationEntry : List<BinEventArgs>
	{
		/// <summary>
		/// Initializes a new instance for the document.
		/// </summary>
		/// <param name="bdoc">Document</param>
		public BinDocumentValidationEntry(BinSchemaDocument bdoc) => Document = bdoc;

		/// <summary>
		/// Gets document being validated
		/// </summary>
		public BinSchemaDocument Document { get; }
	}

	// Streams the binary document from a Stream
	public sealed class BinStreamDocument : BinDocument, IDisposable
	{
		/// <summary>
		/// Owned stream: Close and Dispose dispose it, and Detach only drops the reference.
		/// </summary>
		private Stream binfile;
		public BinStreamDocument(Stream str)
		{
			binfile = str;
		}

		public void Dispose()
		{
			Close();
			GC.SuppressFinalize(this);
		}

		public void Detach()
		{
			// Releases the stream without disposing it, so it stays open for the caller after this
			// document is disposed.
			binfile = null;
		}

		// Invokes a read pass
		public void Read(BinEventHandler handler) => ReadFrom(binfile, handler);

		// Closes the binary file
		public void Close()
		{
			// Sets the field to null after disposal, so repeated calls do nothing.
			if (binfile != null)
			{
				binfile.Dispose();
				binfile = null;
			}
		}
	}
}
