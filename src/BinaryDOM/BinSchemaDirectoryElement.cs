/*
 * Describes a named directory entry with a type, optional array dimensions, and pointer and accept
 * rule texts. ToString turns these back into a directory block.
 */
using System;
using System.Text;

namespace Gartalia.BinaryDOM {
	[Serializable]
	public class BinSchemaDirectoryElement : BinSchemaObject {
		internal ExprEl pointer;
		internal ExprEl rep;
		internal ExprEl rule;
		public BinSchemaDirectoryElement() {
			Name = string.Empty;
			PointerRule = string.Empty;
			ArrayDimensions = string.Empty;
			AcceptRule = string.Empty;
		}

		public string Name { get; set; }
		public string PointerRule { get; set; }
		public string ArrayDimensions { get; set; }
		public string AcceptRule { get; set; }

		public BinSchemaType Type { get; set; }

		/// <summary>
		/// The type line is always written. It is "type T[4];" when ArrayDimensions is "4", and
		/// "type T;" when ArrayDimensions is empty. A null Type prints as nothing. PointerRule and
		/// AcceptRule lines appear only when non-empty.
		/// </summary>
		public override string ToString() {
			StringBuilder buff = new StringBuilder();

			buff.AppendFormat("directory {0} {{{1}", Name, Environment.NewLine);
			if (!string.IsNullOrEmpty(PointerRule)) {
				buff.AppendFormat("PointerRule {0};{1}", PointerRule, Environment.NewLine);
			}
			buff.AppendFormat("type {0}", Type);
			if (!string.IsNullOrEmpty(ArrayDimensions)) {
				buff.AppendFormat("[{0}];{1}", ArrayDimensions, Environment.NewLine);
			}else {
				buff.AppendFormat(";{0}", Environment.NewLine);
			}
			if (!string.IsNullOrEmpty(AcceptRule)) {
				buff.AppendFormat("AcceptRule {0};{1}", AcceptRule, Environment.NewLine);
			}
			buff.AppendFormat("}}{0}", Environment.NewLine);

			return buff.ToString();
		}

	}
}
