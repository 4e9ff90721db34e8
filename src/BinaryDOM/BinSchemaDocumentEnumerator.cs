/*
 * Yields the public document types from a struct list, skipping structs that are private or not
 * flagged as documents.
 */
using System.Collections.Generic;

namespace Gartalia.BinaryDOM {
	public class BinSchemaDocumentEnumerator : System.Collections.Generic.IEnumerable<BinSchemaDocument> {
		private readonly List<BinSchemaStruct> types;

		internal BinSchemaDocumentEnumerator(List<BinSchemaStruct> list) {
			// Keeps the caller's list reference, so enumeration sees later changes to it.
			types = list;
		}

		public IEnumerator<BinSchemaDocument> GetEnumerator() {
			foreach (BinSchemaStruct s in types) {
				if (s.IsDocument && !s.IsPrivate) {
					// The cast throws InvalidCastException for a document-flagged struct that is
					// not a BinSchemaDocument.
					yield return (BinSchemaDocument)s;
				}
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
