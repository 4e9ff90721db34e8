/*
 * Maps Variant keys to Variant values for a named schema dictionary. Entries can be added as
 * Variants, which are stored via Clone, or as source text parsed into quoted strings or numbers.
 * ToString writes the entries back as a dictionary block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM {
	[Serializable]
	public class BinSchemaDictionary : BinSchemaObject {
		private readonly Dictionary<Variant, Variant> items;

		public BinSchemaDictionary() {
			items = new Dictionary<Variant, Variant>();
			Name = string.Empty;
		}
		/// <summary>
		/// Text in double quotes becomes a string Variant without the quotes, so "\"abc\"" gives
		/// abc. Any other non-empty text goes to Variant.ToNumber. Empty text, an unclosed quote or
		/// a parse that throws leaves tVal null, and SchemaUtils.Panic is then called.
		/// </summary>
		private static Variant ConvertFromString(string val) {
			Variant tVal = null;
			int iLen = val.Length;
			if (iLen > 0) {
				if (val[0] == '"') {
					// A lone quote has length 1 and would give Substring a negative length, so it
					// is rejected here.
					if (iLen >= 2 && val[iLen - 1] == '"') {
						tVal = new Variant(TypeCode.String);
						tVal.Assign(val.Substring(1, iLen - 2));
					}
				} else {
					tVal = new Variant();
					try {
						tVal.ToNumber(val, 0);
					} catch (Exception) {
						tVal = null;
					}
				}
			}

			if (tVal == null) {
				SchemaUtils.Panic("Incorrect parameter format" + val);
			}

			return tVal;
		}
		/// <summary>
		/// Adding a key equal to one already present, by Variant's own equality, makes
		/// Dictionary.Add throw.
		/// </summary>
		public void Add(string key, string value) {
			Variant cKey = ConvertFromString(key);
			Variant cValue = ConvertFromString(value);

			items.Add(cKey, cValue);
		}

		public void Add(Variant key, Variant value) {
			items.Add((Variant)key.Clone(), (Variant)value.Clone());
		}

		/// <summary>
		/// A missing key returns null, because TryGetValue sets the out value to its default.
		/// </summary>
		public Variant Get(Variant key) {
			items.TryGetValue(key, out Variant value);
			return value;
		}

		public string Name { get; set; }
		public int Count => items.Count;

		public override string ToString() {
			var buff = new StringBuilder();

			// Doubled braces are literal, so this writes "dictionary Name {" and a newline.
			// Entries follow as key=value, separated by a comma and a newline.
			buff.AppendFormat("dictionary {0} {{{1}", Name, Environment.NewLine);

			int i = 0;
			foreach (Variant key in items.Keys) {
				if (i > 0) {
					buff.AppendFormat(",{0}", Environment.NewLine);
				}

				buff.AppendFormat("{0}={1}", key.StringValue, items[key].StringValue);

				i++;
			}

			buff.AppendFormat("{0}}}{0}", Environment.NewLine);

			return buff.ToString();
		}
	}
}
