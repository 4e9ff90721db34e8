/*
 * Schema error recording the schema object it concerns and, when given, a line number. Every
 * constructor without the ln parameter sets LineNumber to -1.
 */
using System;

namespace Gartalia.BinaryDOM {
	public class BinSchemaException : SystemException {
		public BinSchemaException(BinSchemaObject o) : base() {
			SourceSchemaObject = o;
			LineNumber = -1;
		}

		public BinSchemaException(BinSchemaObject o, string message) : base(message) {
			SourceSchemaObject = o;
			LineNumber = -1;
		}

		public BinSchemaException(BinSchemaObject o, string message, int ln) : base(message) {
			SourceSchemaObject = o;
			LineNumber = ln;
		}

		public BinSchemaException(BinSchemaObject o, string message, Exception e) : base(message, e) {
			SourceSchemaObject = o;
			LineNumber = -1;
		}

		public int LineNumber { get; }

		public BinSchemaObject SourceSchemaObject { get; }
	}
}
