using System;

namespace Gartalia.BinaryDOM {
	/// <summary>
	/// Schema information attached to a node: the item and type it was read by.
	/// </summary>
	public class BinSchemaInfo : IBinSchemaInfo {
		/// <summary>
		/// Validity starts false; it is raised once the node matched its schema.
		/// </summary>
		public BinSchemaInfo(BinSchemaItem item, BinSchemaType type, bool isArray) {
			SchemaItem = item;
			SchemaType = type;
			IsArray = isArray;
		}

		public BinSchemaItem SchemaItem { get; }
		public BinSchemaType SchemaType { get; }
		public bool IsArray { get; }
		public bool Validity { get; set; }
	}
}
