/*
 * Base of schema nodes that only subclasses can construct. It holds the owning struct in Parent.
 */
using System;

namespace Gartalia.BinaryDOM {
	[Serializable]
	public class BinSchemaObject {
		protected BinSchemaObject() {
		}

		public BinSchemaStruct Parent { get; set; }
	}
}
