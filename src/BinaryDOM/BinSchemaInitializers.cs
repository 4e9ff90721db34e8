namespace Gartalia.BinaryDOM
{
	/// <summary>
	/// Reserved word table entry of the schema parser
	/// </summary>
	internal struct BinSchemaRWordInitializer
	{
		public string word;
		public BinSchemaRWord code;
		public BinSchemaRWordInitializer(string w, BinSchemaRWord c)
		{
			word = w;
			code = c;
		}
	}

	/// <summary>
	/// Built-in type spelling table entry of the schema parser
	/// </summary>
	internal struct BinSchemaRTypeInitializer
	{
		public string word;
		public BinSchemaRType code;
		public BinSchemaRTypeInitializer(string w, BinSchemaRType c)
		{
			word = w;
			code = c;
		}
	}

	/// <summary>
	/// Punctuation table entry of the schema parser
	/// </summary>
	internal struct BinSchemaPunctuation
	{
		public string symbol;
		public BinSchemaPunct code;
		public BinSchemaPunctuation(string s, BinSchemaPunct c)
		{
			symbol = s;
			code = c;
		}
	}
}
