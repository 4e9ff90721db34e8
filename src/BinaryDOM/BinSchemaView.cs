/*
 * Describes a named view of a source struct, with a type, array dimensions, a conversion rule and
 * an encoding handler. The handler is stored as a namespace part and a function part. ToString
 * writes these back as a view block.
 */
using System;
using System.Text;

namespace Gartalia.BinaryDOM {
	[Serializable]
	public class BinSchemaView : BinSchemaObject {
		private const string NamespaceDelimiter = "::";
		internal ExprEl rule;
		internal BinSchemaNamespace nspace;
		internal ExprEl rep;
		public BinSchemaView() {
			Name = string.Empty;
			SourceStruct = string.Empty;
			ConversionRule = string.Empty;
			ArrayDimensions = string.Empty;
			NameSpace = string.Empty;
			Function = string.Empty;
		}

		public string Name { get; set; }
		public string SourceStruct { get; set; }
		public string ConversionRule { get; set; }
		public string ArrayDimensions { get; set; }

		/// <summary>
		/// Joins the two parts as NameSpace::Function, or returns NameSpace alone when Function is
		/// empty. For example, NameSpace "Codec" and Function "Read" give "Codec::Read".
		/// </summary>
		public string EncodingHandler {
			get {
				string tmp = NameSpace;
				if (Function.Length > 0) {
					tmp += NamespaceDelimiter;
					tmp += Function;
				}
				return tmp;
			}
			set {
				// "Codec::Read" splits into NameSpace "Codec" and Function "Read". With more than
				// one delimiter, as in "a::b::c", tokens after the second are dropped. Without a
				// delimiter the whole value becomes NameSpace and Function is cleared.
				if (value.IndexOf(NamespaceDelimiter) != -1) {
					string[] tokens = value.Split(new string[] { NamespaceDelimiter }, StringSplitOptions.None);
					NameSpace = tokens[0];
					Function = tokens[1];
				} else {
					NameSpace = value;
					Function = string.Empty;
				}
			}
		}

		public string NameSpace { get; private set; }
		public string Function { get; private set; }

		public BinSchemaType Type { get; set; }

		public override string ToString() {
			StringBuilder buff = new StringBuilder();

			buff.AppendFormat("view {0} {{{1}", Name, Environment.NewLine);

			if (!string.IsNullOrEmpty(SourceStruct)) {
				buff.AppendFormat("source {0};{1}", SourceStruct, Environment.NewLine);
			}
			// Same type line as a directory block: "type T[dims];" or "type T;".
			buff.AppendFormat("type {0}", Type);
			if (!string.IsNullOrEmpty(ArrayDimensions)) {
				buff.AppendFormat("[{0}];{1}", ArrayDimensions, Environment.NewLine);
			}else {
				buff.AppendFormat(";{0}", Environment.NewLine);
			}

			// The ContentEncoding line depends on NameSpace only, so a handler like "::f" with an
			// empty namespace is not printed.
			if (!string.IsNullOrEmpty(NameSpace)) {
				buff.AppendFormat("ContentEncoding {0};{1}", EncodingHandler, Environment.NewLine);
			}

			if (!string.IsNullOrEmpty(ConversionRule)) {
				buff.AppendFormat("ConversionRule {0};{1}", ConversionRule, Environment.NewLine);
			}
			buff.AppendFormat("}}{0}", Environment.NewLine);

			return buff.ToString();
		}
	}
}
