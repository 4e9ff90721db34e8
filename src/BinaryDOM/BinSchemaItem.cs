/*
 * Describes one member of a schema struct: its name, one or more allowed types, optional array
 * dimensions and restriction text. Its boolean options are packed into a single ItemFlags value.
 * Each flag property sets or clears only its own bit. ToString renders the member as one schema
 * line after its annotation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM {
	[Serializable]
	public class BinSchemaItem : BinSchemaAnnotated {
		internal ExprEl rep;

		internal ExprEl restrictions;

		/// <summary>
		/// Bit set behind Implicit, Optional, AllowEmpty and the internal member-scope properties.
		/// It starts at 0, with every bit clear.
		/// </summary>
		private ItemFlags flags;

		public BinSchemaItem() {
			Name = string.Empty;
			ArrayDimensions = string.Empty;
			Restrictions = string.Empty;
			flags = 0;
			Types = new List<BinSchemaType>();
		}

		/// <summary>
		/// Copies Name, ArrayDimensions, Restrictions and the whole flag set. Types and Annotation
		/// are taken through SchemaUtils.CloneEx. Parent and the rep and restrictions expressions
		/// are not set here.
		/// </summary>
		internal BinSchemaItem(BinSchemaItem itm) {
			Name = itm.Name;
			ArrayDimensions = itm.ArrayDimensions;
			Restrictions = itm.Restrictions;
			Types = (List<BinSchemaType>)SchemaUtils.CloneEx(itm.Types);
			Annotation = (BinSchemaAnnotation)SchemaUtils.CloneEx(itm.Annotation);
			flags = itm.flags;
		}

		public List<BinSchemaType> Types { get; }
		public string Name { get; set; }

		public bool Implicit {
			// The setter ORs the bit in for true and ANDs with its complement for false, leaving
			// other bits unchanged.
			get { return (flags & ItemFlags.ITM_IMPLICIT) != 0; }
			set {
				if (value) {
					flags |= ItemFlags.ITM_IMPLICIT;
				} else {
					flags &= ~ItemFlags.ITM_IMPLICIT;
				}
			}
		}

		public bool Optional {
			get { return (flags & ItemFlags.ITM_OPTIONAL) != 0; }
			set {
				if (value) {
					flags |= ItemFlags.ITM_OPTIONAL;
				} else {
					flags &= ~ItemFlags.ITM_OPTIONAL;
				}
			}
		}

		public bool AllowEmpty {
			get { return (flags & ItemFlags.ITM_ALLOWEMPTY) != 0; }
			set {
				if (value) {
					flags |= ItemFlags.ITM_ALLOWEMPTY;
				} else {
					flags &= ~ItemFlags.ITM_ALLOWEMPTY;
				}
			}
		}

		internal bool IsMemberGlobal {
			get { return (flags & ItemFlags.ITM_MEMBER_GLOBAL) != 0; }
			set {
				if (value) {
					flags |= ItemFlags.ITM_MEMBER_GLOBAL;
				} else {
					flags &= ~ItemFlags.ITM_MEMBER_GLOBAL;
				}
			}
		}

		internal bool IsMemberLocal {
			get { return (flags & ItemFlags.ITM_MEMBER_LOCAL) != 0; }
			set {
				if (value) {
					flags |= ItemFlags.ITM_MEMBER_LOCAL;
				} else {
					flags &= ~ItemFlags.ITM_MEMBER_LOCAL;
				}
			}
		}

		internal bool IsMemberLast {
			get { return (flags & ItemFlags.ITM_MEMBER_LAST) != 0; }
			set {
				if (value) {
					flags |= ItemFlags.ITM_MEMBER_LAST;
				} else {
					flags &= ~ItemFlags.ITM_MEMBER_LAST;
				}
			}
		}

		public string ArrayDimensions { get; set; }

		public string Restrictions { get; set; }

		public override string ToString() {
			StringBuilder buff = new StringBuilder(base.ToString());

			// A single type prints alone. Otherwise the types are joined with '|' inside
			// parentheses, so an empty list prints "()". For example, types A and B, dimensions 4,
			// name x and Optional give "(A|B)[4] x optional;".
			if (Types.Count == 1) {
				buff.Append(Types[0]);
			} else {
				buff.Append('(');
				for (int i = 0; i < Types.Count; i++) {
					if (i > 0) {
						buff.Append('|');
					}

					buff.Append(Types[i]);
				}
				buff.Append(')');
			}

			if (!string.IsNullOrEmpty(ArrayDimensions)) {
				buff.AppendFormat("[{0}]", ArrayDimensions);
			}

			buff.AppendFormat(" {0}", Name);

			if (Optional) {
				buff.Append(" optional");
			}

			if (Implicit) {
				buff.Append(" implicit");
			}

			if (AllowEmpty) {
				buff.Append(" allowempty");
			}

			// Restrictions are wrapped in literal braces, e.g. " restrictions {x>0}".
			if (!string.IsNullOrEmpty(Restrictions)) {
				buff.AppendFormat(" restrictions {{{0}}}", Restrictions);
			}

			buff.Append(';');

			return buff.ToString();
		}
	}
}
