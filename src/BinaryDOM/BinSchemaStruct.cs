/*
 * Describes a schema struct: an ordered item list, an accept rule and type flags packed into one
 * TypeFlags value. IsDocument and IsOptimized can be set only inside the assembly, while IsPrivate
 * is public. BinSchemaDocument sets IsDocument in its constructor. The document enumerator yields
 * only structs with IsDocument set and IsPrivate clear. ToString prints the annotation, then a
 * document or struct block.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Gartalia.BinaryDOM {
	[Serializable]
	public class BinSchemaStruct : BinSchemaAnnotated {
		internal ExprEl rule;
		/// <summary>
		/// Starts as TYPE_NONE. Each flag property sets or clears only its own bit.
		/// </summary>
		private TypeFlags flags;

		public BinSchemaStruct() {
			Name = string.Empty;
			AcceptRule = string.Empty;
			flags = TypeFlags.TYPE_NONE;
			Items = new List<BinSchemaItem>();
		}

		public List<BinSchemaItem> Items { get; }
		public string Name { get; set; }
		public string AcceptRule { get; set; }

		public bool IsDocument {
			get { return (flags & TypeFlags.TYPE_ROOT) != 0; }
			internal set {
				if (value) {
					flags |= TypeFlags.TYPE_ROOT;
				} else {
					flags &= ~TypeFlags.TYPE_ROOT;
				}
			}
		}

		public bool IsPrivate {
			get { return (flags & TypeFlags.TYPE_PRIVATE) != 0; }
			set {
				if (value) {
					flags |= TypeFlags.TYPE_PRIVATE;
				} else {
					flags &= ~TypeFlags.TYPE_PRIVATE;
				}
			}
		}

		public bool IsOptimized {
			get { return (flags & TypeFlags.TYPE_OPTIMIZED) != 0; }
			internal set {
				if (value) {
					flags |= TypeFlags.TYPE_OPTIMIZED;
				} else {
					flags &= ~TypeFlags.TYPE_OPTIMIZED;
				}
			}
		}

		internal bool IsHaventImplicits {
			get { return (flags & TypeFlags.TYPE_HAVENT_IMPLICITS) != 0; }
			set {
				if (value) {
					flags |= TypeFlags.TYPE_HAVENT_IMPLICITS;
				} else {
					flags &= ~TypeFlags.TYPE_HAVENT_IMPLICITS;
				}
			}
		}

		internal bool IsSelfDependent {
			get { return (flags & TypeFlags.TYPE_SELF_DEPENDENT) != 0; }
			set {
				if (value) {
					flags |= TypeFlags.TYPE_SELF_DEPENDENT;
				} else {
					flags &= ~TypeFlags.TYPE_SELF_DEPENDENT;
				}
			}
		}
		/// <summary>
		/// Example: a non-document struct P with one item and AcceptRule r prints "struct P {", the
		/// item's text, "AcceptRule r;" and "}", each on its own line, after any annotation.
		/// </summary>
		public override string ToString() {
			StringBuilder buff = new StringBuilder(base.ToString());
			if (IsDocument) {
				buff.Append("document");
			} else {
				buff.Append("struct");
			}

			buff.AppendFormat(" {0} {{{1}", Name, Environment.NewLine);

			// Items print in list order, each followed by a newline. An item's annotation text
			// ends in its own newline, so it sits on the line above that item.
			foreach (BinSchemaItem itm in Items) {
				buff.Append(itm);
				buff.Append(Environment.NewLine);
			}

			if (!string.IsNullOrEmpty(AcceptRule)) {
				buff.AppendFormat("AcceptRule {0};{1}", AcceptRule, Environment.NewLine);
			}

			buff.AppendFormat("}}{0}", Environment.NewLine);

			return buff.ToString();
		}
	}
}
