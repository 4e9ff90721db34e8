/*
 * A struct flagged as a document whose mime_type and extension annotations are read as
 * comma-separated lists. A missing annotation yields one empty piece before
 * SchemaUtils.GetNonEmptyStrings.
 */
using System;
using System.Collections.Generic;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM {
	[Serializable]
	public class BinSchemaDocument : BinSchemaStruct {
		public BinSchemaDocument() {
			IsDocument = true;
		}

		public IEnumerable<string> MimeTypes => SchemaUtils.GetNonEmptyStrings(GetAnnotationValue("mime_type").Split(','));

		public IEnumerable<string> Extensions => SchemaUtils.GetNonEmptyStrings(GetAnnotationValue("extension").Split(','));
	}
}
