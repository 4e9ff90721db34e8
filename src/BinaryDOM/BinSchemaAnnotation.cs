/*
 * Holds annotation key/value pairs and prints them in brackets. For example, helpstring "Info" and
 * flag "true" print as [helpstring="Info",flag] followed by a newline.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Gartalia.BinaryDOM {
	[Serializable]
	public class BinSchemaAnnotation {
		public BinSchemaAnnotation() {
			Items = new Dictionary<string, string>();
		}

		public Dictionary<string, string> Items { get; private set; }

		public override string ToString() {
			StringBuilder buff = new StringBuilder();

			buff.Append('[');
			int i = 0;
			foreach (string key in Items.Keys) {
				if (i > 0) {
					buff.Append(',');
				}

				buff.Append(key);

				// A value of exactly "true" prints as a bare key.
				if (Items[key] != "true") {
					buff.AppendFormat("=\"{0}\"", Items[key]);
				}

				i++;
			}

			buff.AppendFormat("]{0}", Environment.NewLine);

			return buff.ToString();
		}
	}
}
