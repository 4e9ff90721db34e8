/*
 * Base for schema nodes with an optional annotation. Its lookups return an empty string or false
 * when either the annotation or the key is missing, and the annotation text is printed as the
 * node's prefix.
 */
using System;

namespace Gartalia.BinaryDOM {
	[Serializable]
	public class BinSchemaAnnotated : BinSchemaObject {
		public BinSchemaAnnotated() {
		}

		public BinSchemaAnnotation Annotation { get; set; }

		public string GetAnnotationValue(string key) {
			string result = string.Empty;
			// When TryGetValue fails it sets result to null, so the value is set back to empty.
			// With no Annotation, result keeps its initial empty value.
			if (Annotation != null && !Annotation.Items.TryGetValue(key, out result)) {
				result = string.Empty;
			}
			return result;
		}

		public bool AnnotationValueExists(string key) {
			return Annotation != null && Annotation.Items.ContainsKey(key);
		}

		public string HelpString {
			get { return GetAnnotationValue("helpstring"); }
		}

		public override string ToString() {
			if (Annotation == null) {
				return string.Empty;
			}

			return Annotation.ToString();
		}
	}
}
