using System;

namespace Gartalia.BinaryDOM {
	/// <summary>
	/// Type of a schema item: a built-in type, or a structure referred to by name.
	/// </summary>
	[Serializable]
	public class BinSchemaType {
		public BinSchemaType() {
			Name = string.Empty;
			LineNumber = -1;
		}

		/// <summary>
		/// A structure type that is already resolved.
		/// </summary>
		public BinSchemaType(BinSchemaStruct s) : this() {
			TypeCode = BinTypeCode.ITEM_STRUCT;
			Structure = s;
			Name = s.Name;
		}

		/// <summary>
		/// A type by code. The byte type of data heap pieces gets its schema spelling; a structure
		/// type has no name.
		/// </summary>
		public BinSchemaType(BinTypeCode code) : this() {
			TypeCode = code;
			if (code == BinTypeCode.ITEM_U8)
				Name = "uint8";
		}

		/// <summary>
		/// The structure name, or the built-in type as spelled in the schema.
		/// </summary>
		public string Name { get; set; }
		public BinTypeCode TypeCode { get; set; }
		public bool BigEndian { get; set; }

		/// <summary>
		/// The structure of an ITEM_STRUCT type, found by Name when the schema is read; null for
		/// built-in types.
		/// </summary>
		public BinSchemaStruct Structure { get; internal set; }

		/// <summary>
		/// Schema text line the type was read from, -1 when it does not come from text.
		/// </summary>
		internal int LineNumber { get; set; }

		/// <summary>
		/// The schema spelling, so the item text parses again.
		/// </summary>
		public override string ToString() {
			return Name;
		}
	}
}
