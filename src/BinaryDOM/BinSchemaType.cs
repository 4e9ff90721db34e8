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
		/// A type by code; built-in types get their schema spelling, a structure type no name.
		/// </summary>
		public BinSchemaType(BinTypeCode code) : this() {
			TypeCode = code;
			switch (code) {
				case BinTypeCode.ITEM_U8:
					Name = "uint8";
					break;
				case BinTypeCode.ITEM_S8:
					Name = "int8";
					break;
				case BinTypeCode.ITEM_U16:
					Name = "uint16";
					break;
				case BinTypeCode.ITEM_S16:
					Name = "int16";
					break;
				case BinTypeCode.ITEM_U32:
					Name = "uint32";
					break;
				case BinTypeCode.ITEM_S32:
					Name = "int32";
					break;
				case BinTypeCode.ITEM_U64:
					Name = "uint64";
					break;
				case BinTypeCode.ITEM_S64:
					Name = "int64";
					break;
				case BinTypeCode.ITEM_CHAR:
					Name = "char";
					break;
				case BinTypeCode.ITEM_WCHAR:
					Name = "wchar";
					break;
				case BinTypeCode.ITEM_FLOAT:
					Name = "float";
					break;
				case BinTypeCode.ITEM_DOUBLE:
					Name = "double";
					break;
			}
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
